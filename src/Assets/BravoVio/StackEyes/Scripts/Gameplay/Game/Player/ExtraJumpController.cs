/*
 * Subscribes to multiplier updates from the score controller while enabled, and each time the
 * maximum multiplier is reached it tells the jump controller to allow an extra jump.
 */
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;

namespace Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Player
{
    public class ExtraJumpController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField]
        private JumpController jumpController;
        [SerializeField]
        private ScoreController scoreController;

        private void OnEnable()
        {
            scoreController.OnMultiplierUpdated += ProcessMultiplierUpdated;
        }

        private void OnDisable()
        {
            if (scoreController != null)
            {
                scoreController.OnMultiplierUpdated -= ProcessMultiplierUpdated;
            }
        }

        private void ProcessMultiplierUpdated()
        {
            // This runs on every multiplier update, so MakeExtraJumpable is called again for each
            // update while the maximum stays reached.
            if(scoreController.MaxMultiplierReached)
            {
                jumpController.MakeExtraJumpable();
            }
        }
    }
}
