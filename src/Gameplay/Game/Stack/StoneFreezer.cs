/*
 * Abstract component whose subclasses implement Freeze, each stopping a stone in its own way.
 */
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public abstract class StoneFreezer : MonoBehaviour
    {
        public void Start()
        {
        }

        public abstract void Freeze(Stone stone);
    }
}
