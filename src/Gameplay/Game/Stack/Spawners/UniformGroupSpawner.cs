/*
 * A group spawner that hands each spawn to one of its child group spawners, chosen at random with
 * weight equal to each child's spawn probability at the index; forced standard spawns go to the
 * first child.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    [System.Serializable]
    public class UniformGroupSpawner : GroupSpawner
    {
        [SerializeField] private GroupSpawner[] spawners;

        /// <summary>
        /// Sum of the children's probabilities, used as the total weight so they need not add up to
        /// 1.
        /// </summary>
        public float GetUniformProbability(int index)
        {
            var uniformP = 0f;
            
            foreach (var spawner in spawners)
            {
                uniformP += spawner.GetSpawnProbability(index);
            }

            return uniformP;
        }

        protected override Obstacle SpawnInternal(float leftBound, float rightBound, float height, int index, bool forceStandard)
        {
            if (!forceStandard)
            {
                var uniformP = GetUniformProbability(index);
            
                // Example: weights 1 and 3 give a total of 4; a draw of 2.5 passes the first child
                // (running total 1) and selects the second (running total 4).
                var random = Random.value * uniformP;
                var currentP = 0f;

                foreach (var spawner in spawners)
                {
                    currentP += spawner.GetSpawnProbability(index);

                    if (random <= currentP)
                    {
                        return spawner.Spawn(leftBound, rightBound, height, index, false);
                    }
                }
            }
            else
            {
                if (spawners.Length > 0)
                {
                    return spawners[0].Spawn(leftBound, rightBound, height, index, true);
                }
            }

            // Reached when the children array is empty, in either branch.
            throw new UnityException("BUG: Invalid probability.");
        }
    }
}
