/*
 * Extends list-based creation by wiring each new stone to the shared sprite provider and shine
 * target.
 */
using BravoVio.StackEyes.Gameplay.Game.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Containers
{
    public class ListStoneContainer : ListObjectContainer
    {
        [SerializeField]
        private SpriteCollectionProvider provider;
        [SerializeField]
        private Transform shineTarget;
        /// <summary>
        /// Templates must carry RandomSpriteCollectionInitializer and StoneShine components,
        /// otherwise these assignments fail on a null lookup.
        /// </summary>
        public override GameObject Create(int index)
        {
            var stone = base.Create(index);
            var randomSpriteCollectionInitializer = stone.GetComponent<RandomSpriteCollectionInitializer>();
            randomSpriteCollectionInitializer.Provider = provider;

            var stoneShine = stone.GetComponent<StoneShine>();
            stoneShine.Target = shineTarget;

            return stone;
        }
    }
}
