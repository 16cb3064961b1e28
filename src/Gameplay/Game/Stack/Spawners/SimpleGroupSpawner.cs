/*
 * A group spawner that spawns through a single SpawnerConfig, with the base class handling gap and
 * probability checks.
 */
using System;
using UnityEngine;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
	[Serializable]
	public class SimpleGroupSpawner : GroupSpawner
    {
        [SerializeField]
        private SpawnerConfig spawner;

        public override void Reset()
        {
            // The base Reset clears the spawn-gap bookkeeping before the config itself is cleared.
            base.Reset();
            spawner.Clear();
        }

        protected override Obstacle SpawnInternal(float leftBound, float rightBound, float height, int index, bool forceStandard)
        {
			return spawner.Spawn(leftBound, rightBound, height, index, forceStandard);
        }
    }
}
