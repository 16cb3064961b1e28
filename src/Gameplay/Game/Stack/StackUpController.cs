/*
 * Decides the outcome each time the player reports that a stone has landed on the stack. A fragile
 * stone hit during a strong fall is crashed. Any other stone is checked against the previous stone
 * and against a fixed centre line, with the allowed margins looked up by stack index. A stone that
 * passes is stacked up, and added to the stack if it is an extra. A stone that fails is killed.
 * One of three events is raised so other components can react.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Common.Math;
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StackUpController : MonoBehaviour
    {
        [Header(@"Settings")]
        [SerializeField] private float centerX;

        [SerializeField] private ValueController stackUpMarginController;

        [SerializeField] private ValueController prevStackUpMarginController;

        [Header(@"Dependencies")]
        [SerializeField] private BravoVio.StackEyes.Gameplay.Game.Player.PlayerController playerController;

        [SerializeField] private StackController stackController;

        /// <summary>
        /// Raised after a stone passes the placement check and has been stacked up.
        /// </summary>
        public UnityAction<Stone> OnStackedUpCorrectly;

        public UnityAction<Stone> OnStackedUpWrongly;

        public UnityAction<Stone, FragileStone> OnCrashed;

        private void Start()
        {
            stackUpMarginController.Init();
        }

        private void OnEnable()
        {
            playerController.OnStackedUp += ProcessPlayerStackedUp;
        }

        private void OnDisable()
        {
            if (playerController != null)
            {
                playerController.OnStackedUp -= ProcessPlayerStackedUp;
            }
        }

        private void ProcessPlayerStackedUp(Stone stone)
        {
            var fragileStone = stone.GetComponent<FragileStone>();
            // The crash branch needs both a FragileStone component and a strong fall. A fragile
            // stone in a normal fall goes through the ordinary placement check.
            if (fragileStone != null && playerController.StrongFalling)
            {
                stone.Die(0);
                fragileStone.Crash();

                OnCrashed?.Invoke(stone, fragileStone);
            }
            else
            {
                var index = stackController.CurrentIndex;
                var previous = stackController.GetPreviousStone();

                if (IsStackedUpCorrectly(stone, previous, index))
                {
                    stone.StackUp();

                    // Only stones marked Extra are added to the stack controller here.
                    if (stone.Extra)
                    {
                        stackController.AddStone(stone);
                    }

                    OnStackedUpCorrectly?.Invoke(stone);
                }
                else
                {
                    stone.Die(0);

                    OnStackedUpWrongly?.Invoke(stone);
                }
            }
        }

        /// <summary>
        /// Returns true when the stone's x is within half the previous stone's width plus a margin
        /// of that stone's x, and within half its own width plus another margin of centerX. The
        /// previous-stone test is skipped when there is no previous stone or it is inactive or
        /// dead.
        /// </summary>
        private bool IsStackedUpCorrectly(Stone stone, Stone prev, int index)
        {
            var stoneBody = stone.GetComponent<Rigidbody2D>();
            if (prev != null && prev.gameObject.activeSelf && !prev.Dead)
            {
                var prevBody = prev.GetComponent<Rigidbody2D>();
                var offset = Mathf.Abs(stoneBody.position.x - prevBody.position.x);
                var width = Gameplay.Common.Utils.BoxColliderUtils.GetWidth(prev);
                var margin = prevStackUpMarginController.GetValue(index);

                // Example: previous width 2 and margin 0.25 allow offsets up to 1.25; an offset of
                // 1.3 fails.
                if (offset > width / 2 + margin)
                {
                    return false;
                }
            }

            var centerOffset = Mathf.Abs(stoneBody.position.x - centerX);
            var stoneWidth = Gameplay.Common.Utils.BoxColliderUtils.GetWidth(stone);
            var centerMargin = stackUpMarginController.GetValue(index);

            // Example: stone width 1, centre margin 0.1 and centerX 0 accept x from -0.6 to 0.6.
            return centerOffset <= (stoneWidth / 2 + centerMargin);
        }
    }
}
