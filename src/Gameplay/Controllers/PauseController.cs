/*
 * Freezes time by setting Time.timeScale to 0 and later restores the scale saved at pause. The
 * paused flag makes a repeated Pause or Unpause do nothing, so a second pause cannot overwrite the
 * saved scale with 0.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Controllers
{
    public class PauseController : MonoBehaviour 
    {
        float prevTimeScale;
        bool paused;

        private void Start() 
        {
            Time.timeScale = 1;
        }

        public void Pause()
        {
            if (paused)
            {
                return;
            }

            prevTimeScale = Time.timeScale;
            Time.timeScale = 0;

            paused = true;
        }

        public void Unpause()
        {
            if (!paused)
            {
                return;
            }

            Time.timeScale = prevTimeScale;

            paused = false;
        }
    }
}
