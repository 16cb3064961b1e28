using Assets.BravoVio.StackEyes.Scripts.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Common
{
    /// <summary>
    /// Gives the object a random look from its Provider when it starts and each time the pooled object is reset.
    /// </summary>
    public class RandomSpriteCollectionInitializer : MonoBehaviour, IResettable
    {
        public SpriteCollectionProvider Provider { get; set; }

        private void Start()
        {
            Reset();
        }

        public void Reset()
        {
            GetComponent<ISpriteCollectionAware>().SetSpriteCollection(Provider.GetRandomCollection());
        }
    }
}
