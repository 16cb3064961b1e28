/*
 * Base for spawners whose chance at a stack index comes from a probability curve, held back until
 * a minimum gap since their last spawn has passed. GetSpawnProbability records the index and
 * returns 0 inside that gap. Spawn then marks the recorded index as the last spawn and hands off
 * to SpawnInternal. Callers are expected to query the probability before spawning.
 */
using System;
using UnityEngine;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using Math = BravoVio.StackEyes.Gameplay.Common.Math;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
	public abstract class GroupSpawner : Spawner
	{
		[SerializeField]
		private Gameplay.Common.Math.ExtendedValueController spawnInterval;
		[SerializeField]
		private Gameplay.Common.Math.ExtendedValueController spawnProbability;

		/// <summary>
		/// Index of the most recent spawn. The index field holds the latest index seen.
		/// </summary>
		private int lastSpawnIndex;
		private int index;

		public override void Reset()
		{
			lastSpawnIndex = -1;
			index = 0;
		}
		
		/// <summary>
		/// Setting the last spawn to newIndex - 1 makes the gap exactly 1 at newIndex.
		/// </summary>
		public void SetIndex(int newIndex)
		{
			index = newIndex;
			lastSpawnIndex = index - 1;
		}

		protected abstract Obstacle SpawnInternal(float leftBound, float rightBound, float height, int index, bool forceStandard);

		public float GetSpawnProbability(int extIndex)
		{
			index = extIndex;
			// Example: last spawn at 5 and an interval of 2 at index 7. The gap is 7 - 5 = 2,
			// which is at most 2, so the result is 0. At index 8 the gap is 3, and the curve's
			// probability is returned.
			return IsWithinSpawnInterval(extIndex) ? 0 : spawnProbability.GetValue(extIndex);
		}

		private bool IsWithinSpawnInterval(int extIndex)
		{
			if (extIndex > index)
			{
				index = extIndex;
				lastSpawnIndex = index - 1;
			}

			return (extIndex - lastSpawnIndex) <= spawnInterval.GetValue(extIndex);
		}

		public override Obstacle Spawn(float leftBound, float rightBound, float height, int index, bool forceStandard)
		{
			SpawnUpdate();

			return SpawnInternal(leftBound, rightBound, height, index, forceStandard);
		}

		private void SpawnUpdate()
		{
			// This uses the index field set by GetSpawnProbability or SetIndex, not the index
			// argument passed to Spawn.
			lastSpawnIndex = index;
		}

        public void ModifySpawnProbability(float multiplier, FloatRange range, int fromIndex)
        {
            spawnProbability.ModifyValues(multiplier, range, fromIndex);
        }

        public void ModifySpawnInterval(float multiplier, FloatRange range, int fromIndex)
        {
            spawnInterval.ModifyValues(multiplier, range, fromIndex);
        }

        public override void MoveAllIndices(int fromIndex, int toIndex)
        {
            // The probability and interval curves are shifted along with the base spawner's
            // indices, so all three stay aligned.
            base.MoveAllIndices(fromIndex, toIndex);
            spawnProbability.MoveIndices(fromIndex, toIndex);
            spawnInterval.MoveIndices(fromIndex, toIndex);
        }
	}
}
