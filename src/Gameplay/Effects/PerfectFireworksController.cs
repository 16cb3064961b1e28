/*
 * Fires every configured fireworks launcher at the player after a perfect or an extra stack-up
 * reported by the gameplay controller.
 */
using BravoVio.StackEyes.Gameplay.Controllers;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class PerfectFireworksController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private Transform player;
        [SerializeField] private GameplayController gameplayController;
        [SerializeField] private FireworksLauncher[] fireworksLaunchers;

        private void Start()
        {

        }

        private void OnEnable()
        {
            // Both events share one handler, so an extra stack-up gets the same fireworks as a
            // perfect one; OnDisable must remove both subscriptions so the handler stops running
            // after disable.
            gameplayController.OnExtraStackUp += ProcessPerfectStackUp;
            gameplayController.OnPerfectStackUp += ProcessPerfectStackUp;
        }

        private void OnDisable()
        {
            if (gameplayController != null)
            {
                gameplayController.OnExtraStackUp -= ProcessPerfectStackUp;
                gameplayController.OnPerfectStackUp -= ProcessPerfectStackUp;
            }
        }

        private void ProcessPerfectStackUp()
        {
            // Each launcher starts its own coroutine, so all of them fire together.
            foreach (FireworksLauncher fireworksLauncher in fireworksLaunchers)
            {
                fireworksLauncher.LaunchFireworks(player);
            }
        }
    }
}
