// Stand-in for the Unity engine (UnityEngine): Object.Instantiate's copy of serialized state; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies an object tree: new game objects and components (constructors and field initialisers
    /// run), then every serialized field (public or [SerializeField], not [NonSerialized], not
    /// readonly, not a delegate). References into the copied tree are remapped, others shared;
    /// [Serializable] classes, arrays and lists are deep-copied.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Instantiate(Object original, Transform parent, bool keepLocal)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = (original as GameObject) ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            Transform t = root.transform;
            if (keepLocal)
            {
                t.SetParent(parent, false);
            }
            else
            {
                // When keepLocal is false, parent is not used at all and the clone stays at the
                // root, unlike Unity's Instantiate(original, parent, true), which puts it under
                // parent and keeps its world pose.
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            Engine.Activate(root.Tree());
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform) { layer = src.layer };
            g.SetActive(src.activeSelf);
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(g.transform, false);
            }
            return g;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                // A null field stays null in the copy, whereas Unity's serializer fills a null
                // field of a [Serializable] class type with a new instance when it copies it.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, depth + 1));
                    }
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType || depth > 10)
            {
                return value;
            }
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(flags).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType)));
                }
                fieldCache[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static bool Serializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract);
        }
    }
}
