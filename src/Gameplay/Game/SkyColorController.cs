/*
 * Tints the camera background each frame according to camera height, using color bands read from
 * the game config in Start. Sky bands stack upward from zero, and above them the space bands
 * repeat cyclically without end. Inside a band, the color blends from the previous band's color
 * toward this band's color by how far the camera is through it.
 */
using System;
using HFramework.API;
using BravoVio.StackEyes.Gameconfig;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game
{
    public class SkyColorController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private Camera theCamera;

        private SkyColorData[] skyColors;
        private SkyColorData[] spaceColors;

        private void Start()
        {
            StackEyesCustomConfig config = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            this.skyColors = config.SkyColors;
            this.spaceColors = config.SpaceColors;
        }

        private void Update()
        {
            UpdateSkyColor();
        }

        private void UpdateSkyColor()
        {
            float height = .0f;

            // Example: with sky heights of 10 and 20 and the camera at y 15, the first band (top
            // 10) is passed and the second is hit, giving a rate of (15 − 10) / 20 = 0.25 toward
            // the second color.
            for(int i = 0; i < skyColors.Length; ++i)
            {
                var skyColor = skyColors[i];
                if (theCamera.transform.position.y < (height + skyColor.Height))
                {
                    if (i > 0)
                    {
                        var prevSkyColor = skyColors[i - 1];
                        SetBackgroundColor(prevSkyColor, skyColor, height);
                    }
                    else
                    {
                        // Below the top of the first band, including negative heights, the first
                        // color is used unblended.
                        theCamera.backgroundColor = skyColor.SkyColor;
                    }
                    return;
                }
                
                height += skyColor.Height;
            }

            int index = 0;
            while (true)
            {
                var spaceColor = spaceColors[index % spaceColors.Length];
                if (theCamera.transform.position.y < (height + spaceColor.Height))
                {
                    // The first space band blends from the last sky color, so there is no jump in
                    // color at the border between sky and space.
                    SkyColorData prevSkyColor = index > 0
                        ? spaceColors[(index - 1) % spaceColors.Length]
                        : skyColors[skyColors.Length - 1];
                    SetBackgroundColor(prevSkyColor, spaceColor, height);
                    return;
                }
                height += spaceColor.Height;
                index++;
            }
        }

        private void SetBackgroundColor(SkyColorData prev, SkyColorData current, float height)
        {
            float rate = (theCamera.transform.position.y - height) / current.Height;
            theCamera.backgroundColor = Color.Lerp(prev.SkyColor, current.SkyColor, rate);
        }
    }

    /// <summary>
    /// Height is the thickness of a band, not an absolute altitude; band bounds are running sums of
    /// these values.
    /// </summary>
    [Serializable]
    public class SkyColorData
    {
        public float Height;
        public Color SkyColor;
    }
}
