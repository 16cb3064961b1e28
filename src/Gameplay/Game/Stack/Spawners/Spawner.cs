/*
 * Abstract base for spawners: it calls its own Reset in Start, requires subclasses to supply Reset
 * and Spawn, and gives ModifySpeed and MoveAllIndices empty defaults that subclasses may override.
 */
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    public abstract class Spawner : MonoBehaviour, IResettable
    {
        private void Start()
        {
            Reset();
        }
        
        public abstract void Reset();

        public abstract Obstacle Spawn(float leftBound, float rightBound, float height, int index, bool forceStandard);

        public virtual void ModifySpeed(float multiplier, FloatRange allowedSpeed, int fromIndex)
        {
        }

        public virtual void MoveAllIndices(int fromIndex, int toIndex)
        {
        }
    }
}
