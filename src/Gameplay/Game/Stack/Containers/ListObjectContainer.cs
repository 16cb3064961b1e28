/*
 * A growable container that instantiates a random template on every Create, keeps the instances in
 * a list, and destroys them all on Reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Containers
{
    public class ListObjectContainer : ObjectContainer
    {
        private List<GameObject> items;

        public override int GetSize()
        {
            return items.Count;
        }

        protected override void Init()
        {
            items = new List<GameObject>();
        }

        public override void Reset()
        {
            foreach (var item in items)
            {
                Destroy(item);
            }

            items.Clear();
        }

        /// <summary>
        /// The index is ignored. Each call appends a new inactive instance, so Get indices follow
        /// creation order.
        /// </summary>
        public override GameObject Create(int index)
        {
            GameObject item = Instantiate(GetTemplate(), transform);

            item.SetActive(false);
            items.Add(item);

            return item;
        }

        /// <summary>
        /// Negative indices return null, and indices at or past the count throw.
        /// </summary>
        public override GameObject Get(int index)
        {
            return index >= 0 ? items[index] : null;
        }
    }
}
