/*
 * Ramps Time.timeScale down to a floor and back up again, one step per frame, through coroutines.
 * Each public call stops the running ramp before starting its own, so only one direction runs at a
 * time.
 */
using System.Collections;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Controllers.Misc
{
    public class TimeController : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private float minTimeScale;
        [SerializeField] private float slowDownStep;
        [SerializeField] private float speedUpStep;

        private float defaultTimeScale;

        public void SlowDown()
        {
            StopAllCoroutines();
            StartCoroutine(SlowDownCoroutine());
        }
        
        private IEnumerator SlowDownCoroutine()
        {
            // The highest scale a slow-down starts from is saved as the target SpeedUp returns
            // to, so one started while already slowed keeps it; it stays 0 until a first SlowDown.
            defaultTimeScale = Mathf.Max(defaultTimeScale, Time.timeScale);
            
            while (Time.timeScale > minTimeScale)
            {
                Time.timeScale -= slowDownStep;
                // Keeping fixedDeltaTime at 0.02 times the scale keeps the number of physics steps
                // per unscaled second the same; at scale 0.5 it becomes 0.01.
                Time.fixedDeltaTime = 0.02f * Time.timeScale;

                // The last step is clamped: with a minimum of 0.3 and a step of 0.2, the scale
                // goes 1, 0.8, 0.6, 0.4, then 0.2 clamped to 0.3.
                if (Time.timeScale < minTimeScale)
                {
                    Time.timeScale = minTimeScale;
                    Time.fixedDeltaTime = 0.02f * Time.timeScale;
                }
                
                yield return null;
            }
        }
        
        public void SpeedUp()
        {
            StopAllCoroutines();
            StartCoroutine(SpeedUpCoroutine());
        }

        private IEnumerator SpeedUpCoroutine()
        {
            while (Time.timeScale < defaultTimeScale)
            {
                // A pause holds the ramp until the paused scale is restored.
                if (Time.timeScale == 0)
                {
                    yield return null;
                    continue;
                }

                Time.timeScale += speedUpStep;
                Time.fixedDeltaTime = 0.02f * Time.timeScale;

                // The last step up is clamped in the same way, so the scale lands exactly on the
                // saved value.
                if (Time.timeScale > defaultTimeScale)
                {
                    Time.timeScale = defaultTimeScale;
                    Time.fixedDeltaTime = 0.02f * Time.timeScale;
                }
                
                yield return null;
            }
        }
    }
}
