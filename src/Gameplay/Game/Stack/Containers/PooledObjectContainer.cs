/*
 * A fixed-size ring of objects instantiated in Awake and reused instead of destroyed. Create and
 * Get return the same slot for a given index, and Reset restores every item through its
 * IResettable components.
 */
using BravoVio.StackEyes.Gameplay.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Containers
{
    public class PooledObjectContainer : ObjectContainer
    {
        [SerializeField]
        private int poolSize = 20;
        [SerializeField]
        private bool activateOnStart;

        private GameObject[] items;

        public override int GetSize()
        {
            return poolSize;
        }

        protected override void Init()
        {
            InitItems();
        }

        private void InitItems()
        {
            items = new GameObject[poolSize];

            for (int i = 0; i < items.Length; i++)
            {
                GameObject item = Instantiate(GetTemplate(), transform);

                item.SetActive(activateOnStart);
                items[i] = item;
            }
        }

        /// <summary>
        /// Items are never destroyed. Each one is reset and returned to its start-up active state.
        /// </summary>
        public override void Reset()
        {
            foreach (var item in items)
            {
                Reset(item);
                item.SetActive(activateOnStart);
            }
        }

        private void Reset(GameObject item)
        {
            foreach (var component in item.GetComponents<IResettable>())
            {
                component.Reset();
            }
        }

        /// <summary>
        /// Wraps any index into the ring. With poolSize 20, index 23 maps to 3 and -1 maps to 19,
        /// so indices i and i+20 share one object. poolSize must be positive.
        /// </summary>
        public override GameObject Create(int index)
        {
            while (index < 0) index += items.Length;
            return items[index % items.Length];
        }

        public override GameObject Get(int index)
        {
            while (index < 0) index += items.Length;
            return items[index % items.Length];
        }
    }
}
