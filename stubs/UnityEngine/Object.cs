// Stand-in for the Unity engine (UnityEngine): objects, game objects and components; plain code, not Unity's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [SerializeField] private string m_Name = "";

        internal bool destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        internal static bool Alive(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object obj) => ReferenceEquals(this, obj) || (obj is null && destroyed);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>Destroys a game object, a component or an asset at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);


        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false);

        /// <summary>Copies original under parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefabRoot;
        private bool active = true;

        public GameObject(string name = "New Game Object")
            : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Transform tr = rect ? new RectTransform() : new Transform();
            tr.gameObject = this;
            components.Add(tr);
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => prefabRoot || (transform.parent is not null && transform.parent.gameObject.IsPrefab);

        public void SetActive(bool value)
        {
            if (value != active)
            {
                Engine.ChangeHierarchy(this, () => active = value);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            if (type == typeof(RectTransform))
            {
                return transform as RectTransform ?? ReplaceTransform();
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        private RectTransform ReplaceTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { gameObject = this };
            rt.CopyFrom(old);
            components[0] = rt;
            return rt;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>Components on this object and its descendants, depth first; inactive objects are skipped unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>This object and all its descendants, depth first.</summary>
        internal List<GameObject> Tree()
        {
            var list = new List<GameObject>();
            void Walk(GameObject g)
            {
                list.Add(g);
                foreach (Transform child in g.transform.children)
                {
                    Walk(child.gameObject);
                }
            }
            Walk(this);
            return list;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    Engine.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class ScriptableObject : Object
    {
    }

    public class UnityException : Exception
    {
        public UnityException(string message)
            : base(message)
        {
        }
    }
}
