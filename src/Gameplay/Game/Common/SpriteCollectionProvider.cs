using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Common
{
    /// <summary>
    /// Holds the stone looks and hands out one at random.
    /// </summary>
    public class SpriteCollectionProvider : MonoBehaviour
    {
        [SerializeField] private SpriteCollection[] collections;

        public SpriteCollection GetRandomCollection()
        {
            return collections[Random.Range(0, collections.Length)];
        }
    }
}
