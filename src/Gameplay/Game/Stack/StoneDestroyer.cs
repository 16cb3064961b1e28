/*
 * Damages stones in the stack after the player lands during a strong fall. It listens to the three
 * stack-up outcomes and to the player's landing. Each handler does nothing unless the player is
 * strong falling. It then checks stack indices from 0 upward: damageStonesLimit indices for a
 * stack-up or crash, one more for a landing.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StoneDestroyer : MonoBehaviour
    {
        [Header(@"Settings")]
        [SerializeField] private int damageStonesLimit;

        [Header(@"Dependencies")]
        [SerializeField] private PlayerController playerController;

        [SerializeField] private StackUpController stackUpController;

        [SerializeField] private StackController stackController;

        private void OnEnable()
        {
            stackUpController.OnStackedUpCorrectly += ProcessStackedUp;
            stackUpController.OnStackedUpWrongly += ProcessStackedUp;
            stackUpController.OnCrashed += ProcessCrashed;
            playerController.OnLanded += ProcessLanded;
        }

        private void OnDisable()
        {
            if (stackUpController != null)
            {
                stackUpController.OnStackedUpCorrectly -= ProcessStackedUp;
                stackUpController.OnStackedUpWrongly -= ProcessStackedUp;
                stackUpController.OnCrashed -= ProcessCrashed;
            }

            if (playerController != null)
            {
                playerController.OnLanded -= ProcessLanded;
            }
        }

        private void ProcessStackedUp(Stone stone)
        {
            if (playerController.StrongFalling)
            {
                DamageStones(damageStonesLimit);
            }
        }

        private void ProcessCrashed(Stone stone, FragileStone fragileStone)
        {
            if (playerController.StrongFalling)
            {
                DamageStones(damageStonesLimit);
            }
        }

        private void ProcessLanded(Component component)
        {
            if (playerController.StrongFalling)
            {
                // A landing reaches one index further: with a limit of 3, indices 0 to 3 are
                // checked.
                DamageStones(damageStonesLimit + 1);
            }
        }

        /// <summary>
        /// Walks indices 0 to size - 1 and skips null stones and those that cannot be damaged, so
        /// size is an upper bound, not the number damaged.
        /// </summary>
        private void DamageStones(int size)
        {
            for (var i = 0; i < size; i++)
            {
                var stone = stackController.GetStone(i);
                if (stone != null && stone.CanDamage())
                {
                    stone.Damage();
                }
            }
        }
    }
}
