/*
 * Shows shrouds alternately on the left and right as the stack grows. Start loads the settings
 * from the custom config, and every jump state change then triggers a check. A shroud is shown
 * only when the stack height lies within the configured range and exceeds the height at the last
 * shown shroud by a randomly drawn interval. If the chosen side's shroud is already displayed,
 * nothing changes, so the same side is tried again on the next check.
 */
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using HFramework.API;
using UnityEngine;
namespace BravoVio.StackEyes.Gameplay.Game.Level
{
    public class ShroudController : MonoBehaviour
    {
        [SerializeField]
        private Shroud left;
        [SerializeField]
        private Shroud right;
        [Header("Dependencies")]
        [SerializeField]
        private Camera target;
        [SerializeField]
        private JumpController jumpController;
        [SerializeField]
        private StackHeightController stackHeight;
        [SerializeField]
        private GameplayController gameplay;
        private StackEyes.Common.FloatRange spawningRange;
        private StackEyes.Common.FloatRange spawnInterval;
        private StackEyes.Common.FloatRange randomLevel;
        private bool lastDisplayedRight;
        private float currentInterval;
        private float lastShroudHeight;
        private void Start()
        {
            LoadConfig();
            InitShrouds();
            // The subscription is made after the config is loaded and the shrouds are initialised,
            // so the first state change already sees valid ranges; the state argument itself is
            // never read.
            jumpController.OnStateChanged += TryDisplayShrouds;
        }
        private void TryDisplayShrouds(JumpController.StateEnum state)
        {
            if (IsInSpawningRange() && SpawnIntervalIsPreserved())
            {
                TryDisplayShroud();
            }
        }
        private void LoadConfig()
        {
            StackEyesCustomConfig config = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            spawningRange = config.ShroudsHeight;
            spawnInterval = config.ShroudsSpawningInterval;
            // A randomness level r gives a factor range from 1−r to 1+r; for example, r = 0.2
            // yields 0.8 to 1.2, and a random value from it is passed to Show.
            randomLevel = new StackEyes.Common.FloatRange()
            {
                Min = 1f - config.ShroudsRandomnessLevel,
                Max = 1f + config.ShroudsRandomnessLevel
            };
        }
        private void InitShrouds()
        {
            currentInterval = spawnInterval.GetRandom();
            left.Init(jumpController, gameplay, true);
            right.Init(jumpController, gameplay, false);
        }
        private void TryDisplayShroud()
        {
            if (lastDisplayedRight)
            {
                if (DisplayShroud(left))
                {
                    lastDisplayedRight = false;
                }
            }
            else if (DisplayShroud(right))
            {
                lastDisplayedRight = true;
            }
        }
        private bool DisplayShroud(Shroud shroud)
        {
            if (!shroud.IsDisplayed())
            {
                shroud.Show(target, randomLevel.GetRandom());
                shroud.StandardMove();
                // A new interval is drawn only after a successful show, and the height recorded
                // here becomes the base for the next check.
                currentInterval = spawnInterval.GetRandom();
                lastShroudHeight = stackHeight.Height;
                return true;
            }
            return false;
        }
        private bool IsInSpawningRange()
        {
            return spawningRange.Contains(stackHeight.Height);
        }
        
        private bool SpawnIntervalIsPreserved()
        {
            // For example, a last shroud at height 10 with an interval of 3 blocks new shrouds
            // until the height passes 13; before any shroud has been shown, the base is 0.
            return stackHeight.Height>lastShroudHeight + currentInterval;
        }
    }
}
