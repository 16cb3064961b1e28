/*
 * Launches fireworks around the player when the jump controller switches to ExtraJumping, by
 * handing the player transform to every configured launcher.
 */
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Effects
{
    public class ExtraFireworksController : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private Transform player;
        [SerializeField] private JumpController jumpController;
        [SerializeField] private FireworksLauncher[] fireworksLaunchers;

        private void Start()
        {
            
        }

        private void OnEnable()
        {
            jumpController.OnStateChanged += ProcessJumpStateChanged;
        }

        private void OnDisable()
        {
            if (jumpController != null)
            {
                jumpController.OnStateChanged -= ProcessJumpStateChanged;
            }
        }

        private void ProcessJumpStateChanged(JumpController.StateEnum state)
        {
            // Every other jump state is ignored, so fireworks start only on entering ExtraJumping.
            if (state == JumpController.StateEnum.ExtraJumping)
            {
                foreach (FireworksLauncher fireworksLauncher in fireworksLaunchers)
                {
                    // Each launcher runs its own coroutine, so all launchers fire together, each
                    // with its own delay and interval.
                    fireworksLauncher.LaunchFireworks(player);
                }
            }
        }
    }
}
