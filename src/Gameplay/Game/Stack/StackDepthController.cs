/*
 * Gives out z depths that step by dDepth and wrap between minDepth and maxDepth, so successive
 * obstacles sit at different depths.
 */
using BravoVio.StackEyes.Extensions;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StackDepthController : MonoBehaviour
    {
        [SerializeField] private float minDepth;
        [SerializeField] private float maxDepth;
        [SerializeField] private float dDepth;

        private float depth;

        public float GetNextDepth()
        {
            // Example with min 0, max 1, step 0.4 from 0: 0.4, 0.8, then 1.2 wraps to 0; a
            // negative step wraps below min to max.
            depth += dDepth;

            if (depth > maxDepth)
            {
                depth = minDepth;
            }

            if (depth < minDepth)
            {
                depth = maxDepth;
            }

            return depth;
        }
    }
}
