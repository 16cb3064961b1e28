/*
 * Tracks the height at which the next obstacle is placed. Reset sets it to this object's y plus
 * the margin, and each correctly stacked stone, or a direct IncreaseHeight call, first catches up
 * to the top of the newest settled stone below the front of the list and then adds that stone's
 * height.
 */
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StackHeightController : MonoBehaviour, IResettable
    {
        [Header("Settings")]
        [SerializeField] private float heightMargin;
        
        [Header("Dependencies")]
        [SerializeField] private StackController stackController;
        [SerializeField] private StackUpController stackUpController;

        private float height;
        
        public float HeightMargin => heightMargin;
        
        public float Height => height;

        private void Start()
        {
        }

        public void Reset()
        {
            height = transform.position.y + heightMargin;
        }

        private void OnEnable()
        {
            stackUpController.OnStackedUpCorrectly += ProcessStackedUpCorrectly;
        }

        private void OnDisable()
        {
            if (stackUpController != null)
            {
                stackUpController.OnStackedUpCorrectly -= ProcessStackedUpCorrectly;
            }
        }

        private void ProcessStackedUpCorrectly(Stone stone)
        {
            IncreaseHeight(stone);
        }

        /// <summary>
        /// Example: height 5, margin 0.2, the stone at index 1 has y 5.5 and height 1, so the
        /// actual height is 6.2; height becomes 6.2 and then 7.2 after adding a new stone of height
        /// 1. This method never lowers the height.
        /// </summary>
        public void IncreaseHeight(Component obstacle)
        {
            var obstacleHeight = obstacle.GetHeight();

            var actualHeight = GetActualHeight(1);
            if (actualHeight > height)
            {
                height = actualHeight;
            }

            height += obstacleHeight;
        }

        /// <summary>
        /// Unlike IncreaseHeight this also checks the newest stone and can lower the height.
        /// </summary>
        public void UpdateToActualHeight()
        {
            height = GetActualHeight(0);
        }

        /// <summary>
        /// Returns the stored height without scanning the stones.
        /// </summary>
        public float GetActualHeight()
        {
            return height;
        }
        
        /// <summary>
        /// Scans newest first and returns the top of the first stone that is stacked up and alive,
        /// its centre y plus half its height plus the margin, or the stored height when none
        /// qualifies.
        /// </summary>
        private float GetActualHeight(int startIndex)
        {
            for (var index = startIndex; index < stackController.StonesCount; index++)
            {
                var stone = stackController.GetStone(index);

                if (stone.StackedUp && !stone.Dead)
                {
                    return stone.transform.position.y + stone.GetHeight() * 0.5f + heightMargin;
                }
            }

            return height;
        }
    }
}
