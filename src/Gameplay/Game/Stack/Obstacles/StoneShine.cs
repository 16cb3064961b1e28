/*
 * Flashes a Star at a random preset local position, again and again, while the stone is vertically
 * close to Target. The loop starts in Start and never ends. Each pass waits a random interval, and
 * passes are skipped while the star is not Hidden or the vertical gap is at least offset.
 */
using System.Collections;
using System.Collections.Generic;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Extensions;
using BravoVio.StackEyes.Gameplay.Game.Level;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles
{
    public class StoneShine : MonoBehaviour
    {
        [SerializeField]
        private FloatRange interval;
        [SerializeField]
        private FloatRange duration;
        [SerializeField]
        private float offset;
        [SerializeField]
        private Star shine;
        [SerializeField]
        private Vector3[] positions;

        public Transform Target;

        private void Start()
        {
            StartCoroutine(Shine());
        }

        private IEnumerator Shine()
        {
            while (true)
            {
                if (CanShine())
                {
                    // Random.Range with integer bounds excludes the upper one, so any entry of
                    // positions can be chosen.
                    var shinePosition = positions[Random.Range(0, positions.Length)];
                    shine.transform.localPosition = shinePosition;
                    shine.Show(duration.GetRandom());
                }
                
                yield return new WaitForSeconds(interval.GetRandom());
            }
        }

        private bool CanShine()
        {
            if (shine.State != Star.StateEnum.Hidden)
            {
                return false;
            }

            // With offset 4, a Target at y 10 and a stone at y 7 give a gap of 3 < 4, so the star
            // shines.
            var deltaY = Mathf.Abs(Target.transform.position.y - transform.position.y);
            return deltaY < offset;
        }
    }
}
