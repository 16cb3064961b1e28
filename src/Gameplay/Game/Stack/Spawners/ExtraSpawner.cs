/*
 * Alternates spawns between two configs. One covers the left half, from leftBound to 0, and the
 * other covers the right half, from 0 to rightBound.
 */
using System.Collections.Generic;
using UnityEngine;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    public class ExtraSpawner : Spawner
    {
        [SerializeField]
        private SpawnerConfig leftSpawnerConfig;
        [SerializeField]
        private SpawnerConfig rightSpawnerConfig;

        private int index;

        public override void Reset()
        {
            leftSpawnerConfig.Clear();
            rightSpawnerConfig.Clear();
            index = -1;
        }

        public override Obstacle Spawn(float leftBound, float rightBound,float stackHeight, int index, bool forceStandard)
        {
            // This increments the parameter, which hides the field of the same name. The side
            // therefore comes from the caller's index plus one: index 4 becomes 5, which is odd,
            // so the stone spawns on the right.
            index++;
            if (index % 2 == 0)
                return leftSpawnerConfig.Spawn(leftBound, 0, stackHeight, index, forceStandard);
            else
                return rightSpawnerConfig.Spawn(0, rightBound, stackHeight, index, forceStandard);
        }
    }
}
