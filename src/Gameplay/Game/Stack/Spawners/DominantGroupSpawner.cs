/*
 * A group spawner that first offers each optional group spawner a chance, by cumulative
 * probability at the current index, and falls back to the main spawner. When forceStandard is set,
 * it goes straight to the main spawner.
 */
using System;
using UnityEngine;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    [Serializable]
    public class DominantGroupSpawner : GroupSpawner
    {
        [SerializeField]
        private Spawner mainSpawner;
		[SerializeField]
        private GroupSpawner[] optionalSpawners;

        protected override Obstacle SpawnInternal(float leftBound, float rightBound, float height, int index, bool forceStandard)
        {
            if (!forceStandard)
            {
                // Roulette pick. If the optional probabilities are 0.2 and 0.3, then random 0.35
                // picks the second spawner and random 0.6 falls through to the main spawner.
                // GetSpawnProbability also updates each optional spawner's index bookkeeping.
                float random = UnityEngine.Random.value;
                float sum = 0f;
                foreach (GroupSpawner spawner in optionalSpawners)
                {
                    sum += spawner.GetSpawnProbability(index);
                    if (random <= sum)
                        return spawner.Spawn(leftBound, rightBound, height, index, false);
                }
            }                

            return mainSpawner.Spawn(leftBound, rightBound, height, index, forceStandard);
        }
    }
}
