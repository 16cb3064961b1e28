/*
 * Abstract base for components that set an item's scale. CompoundScaler picks among instances of
 * it.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Scalers
{
    public abstract class ItemScaler : MonoBehaviour
    {
        public abstract void Scale(Component item);
    }
}
