/*
 * Fires every configured fireworks launcher at the player when the score controller reports a high
 * score.
 */
using BravoVio.StackEyes.Gameplay.Controllers;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class HighScoreFireworksController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private Transform player;
        [SerializeField] private ScoreController scoreController;
        [SerializeField] private FireworksLauncher[] fireworksLaunchers;

        private void Start()
        {

        }

        private void OnEnable()
        {
            scoreController.OnHighScoreReached += ProcessHighScoreReached;
        }

        private void OnDisable()
        {
            // Skips unsubscribing when the score controller has already been destroyed, which can
            // happen during teardown.
            if (scoreController != null)
            {
                scoreController.OnHighScoreReached -= ProcessHighScoreReached;
            }
        }

        private void ProcessHighScoreReached()
        {
            // Each launcher starts its own coroutine, so all of them fire together rather than one
            // after another.
            foreach (FireworksLauncher fireworksLauncher in fireworksLaunchers)
            {
                fireworksLauncher.LaunchFireworks(player);
            }
        }
    }
}
