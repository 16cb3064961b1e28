/*
 * Abstract base for object containers. Subclasses supply storage and lookup, while this base picks
 * a random template and calls Init from Awake, so storage exists before any Start runs.
 */
using BravoVio.StackEyes.Gameplay.Common;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Containers
{
    public abstract class ObjectContainer : MonoBehaviour, IResettable
    {
        [SerializeField]
        private GameObject[] templates;

        public abstract int GetSize();
        public abstract void Reset();

        public abstract GameObject Create(int index);
        public abstract GameObject Get(int index);

        private void Awake()
        {
            Init();
        }

        private void Start()
        {
        }

        protected virtual void Init()
        {
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so every template can be picked. At least
        /// one template is required.
        /// </summary>
        protected GameObject GetTemplate()
        {
            return templates[Random.Range(0, templates.Length)];
        }
    }
}
