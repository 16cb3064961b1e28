/*
 * A plain spawner that passes spawning, clearing, speed changes and index moves straight to one
 * SpawnerConfig.
 */
using System;
using UnityEngine;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using Math = BravoVio.StackEyes.Gameplay.Common.Math;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
	[Serializable]
	public class SimpleSpawner : Spawner
    {
		[SerializeField]
		private SpawnerConfig spawner;
		
		public override void Reset()
		{
			spawner.Clear();
		}

		public override Obstacle Spawn(float leftBound, float rightBound, float height, int index, bool forceStandard)
		{
			return spawner.Spawn(leftBound, rightBound, height, index, forceStandard);
		}

		/// <summary>
		/// Speed multipliers and index shifts apply to the wrapped config. The allowed speed range
		/// and fromIndex are passed through as given.
		/// </summary>
		public override void ModifySpeed(float multiplier, FloatRange allowedSpeed, int fromIndex)
		{
			spawner.ModifySpeed(multiplier, allowedSpeed, fromIndex);
		}

		public override void MoveAllIndices(int fromIndex, int toIndex)
		{
			spawner.MoveAllIndices(fromIndex, toIndex);
		}
    }
}
