// Stand-in for the Unity engine (UnityEngine): the host's frame loop, lifecycle and simulated time; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The host side of the engine: builds and activates scenes, steps frames, feeds input.</summary>
    public static class Engine
    {
        /// <summary>
        /// Every simulated frame advances unscaled time by exactly this amount, whatever the wall
        /// clock does, while Unity's frame times vary from frame to frame.
        /// </summary>
        public const float FrameDuration = 1f / 60f;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static bool building = true;

        public static int FrameCount { get; private set; }

        public static event Action OnReset;
        public static event Action OnFrameEnd;

        /// <summary>Forgets everything without callbacks, resets time, gravity and Random, then enters building mode.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                MarkDestroyed(g);
            }
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            keys.Clear();
            FrameCount = 0;
            Time.Reset();
            Physics2D.gravity = new Vector2(0f, -9.81f);
            Random.InitState(0);
            RenderTexture.active = null;
            OnReset?.Invoke();
            building = true;
        }

        /// <summary>Objects and components created from now on get no Awake/OnEnable until ActivateScene.</summary>
        public static void BeginScene() => building = true;

        /// <summary>Awake on every component of every active scene object, then OnEnable on every enabled one.</summary>
        public static void ActivateScene()
        {
            building = false;
            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour mb in all)
            {
                if (Live(mb.gameObject) && !mb.destroyed)
                {
                    Awake(mb);
                }
            }
            // Here every Awake runs before any OnEnable, whereas during a scene load Unity runs
            // Awake and then OnEnable for each script in turn, so one script's OnEnable can come
            // before another script's Awake.
            foreach (MonoBehaviour mb in all)
            {
                Enable(mb);
            }
        }

        /// <summary>Destroys every scene object now, with OnDisable and OnDestroy.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent is null && !g.IsPrefab).ToArray())
            {
                DestroyNow(g, true);
            }
        }

        /// <summary>Marks a tree as an asset: no lifecycle, no simulation, not in scene queries.</summary>
        public static void MakePrefab(GameObject root) => ChangeHierarchy(root, () => root.prefabRoot = true);

        public static void PressKey(KeyCode key) => keys.Add(key);

        /// <summary>Unity delivers pointer events in a frame's update phase, so pending Starts run first.</summary>
        public static void PointerDown()
        {
            StartPending();
            // The event goes to every enabled handler in the scene, wherever the pointer is,
            // unlike Unity's EventSystem, which raycasts and sends it only to the object under the
            // pointer.
            foreach (IPointerDownHandler h in SceneComponents<IPointerDownHandler>().Where(Receives))
            {
                Guard(() => h.OnPointerDown(new PointerEventData(null)));
            }
        }

        public static void PointerUp()
        {
            StartPending();
            foreach (IPointerUpHandler h in SceneComponents<IPointerUpHandler>().Where(Receives))
            {
                Guard(() => h.OnPointerUp(new PointerEventData(null)));
            }
        }

        private static bool Receives(object handler) => handler is not Behaviour b || (b.enabled && Alive(b));

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        private static void Frame()
        {
            FrameCount++;
            Time.BeginFrame(FrameDuration);
            StartPending();
            while (Time.fixedDeltaTime > 0f && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
            {
                Time.BeginFixed();
                foreach (MonoBehaviour mb in Behaviours())
                {
                    Run(mb, "FixedUpdate");
                }
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time.inFixed = false;
            }
            // No LateUpdate pass follows Update in this stub, unlike Unity, which calls LateUpdate
            // on every enabled script after Update and after the yield-null coroutines.
            foreach (MonoBehaviour mb in Behaviours())
            {
                Run(mb, "Update");
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Ready)
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
            OnFrameEnd?.Invoke();
            foreach (var entry in pendingDestroys.ToArray())
            {
                if (entry.at <= Time.now + 1e-9)
                {
                    pendingDestroys.Remove(entry);
                    DestroyNow(entry.obj, true);
                }
            }
            keys.Clear();
        }

        private static void Run(MonoBehaviour mb, string method)
        {
            if (mb.live && mb.enabled && !mb.destroyed && Find(mb.GetType(), method, 0) != null)
            {
                EnsureStarted(mb);
                if (mb.live && mb.enabled && !mb.destroyed)
                {
                    Call(mb, method);
                }
            }
        }

        private static void StartPending()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                EnsureStarted(mb);
            }
        }

        private static void EnsureStarted(MonoBehaviour mb)
        {
            if (!mb.started && mb.live && mb.enabled && !mb.destroyed)
            {
                mb.started = true;
                Call(mb, "Start");
            }
        }

        // ---- scene queries, for the physics stand-in ----

        /// <summary>Components of type T on live, non-prefab, active scene objects; a snapshot.</summary>
        internal static IEnumerable<T> SceneComponents<T>() =>
            objects.Where(g => !g.destroyed && !g.IsPrefab && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        /// <summary>Calls `method` (one parameter taking argument, or none) on every enabled MonoBehaviour of target.</summary>
        internal static void SendMessage(GameObject target, string method, object argument)
        {
            foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToArray())
            {
                // Disabled scripts are skipped here, while Unity also delivers physics messages
                // such as OnCollisionEnter2D to disabled MonoBehaviours.
                if (!mb.enabled || mb.destroyed)
                {
                    continue;
                }
                MethodInfo m = Find(mb.GetType(), method, 1);
                if (m != null && (argument == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)))
                {
                    Invoke(mb, m, new[] { argument });
                }
                else if ((m = Find(mb.GetType(), method, 0)) != null)
                {
                    Invoke(mb, m, null);
                }
            }
        }

        // ---- lifecycle ----

        internal static void Register(GameObject g) => objects.Add(g);

        private static bool Alive(Component c) => !c.destroyed && Live(c.gameObject);

        private static bool Live(GameObject g) => !building && !g.destroyed && !g.IsPrefab && g.activeInHierarchy;

        private static List<MonoBehaviour> Behaviours() =>
            objects.Where(Live).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        private static void Awake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
        }

        private static void Enable(MonoBehaviour mb)
        {
            if (!mb.live && mb.awoken && mb.enabled && Alive(mb))
            {
                mb.live = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable");
            }
        }

        /// <summary>Awake then OnEnable, component by component, for the live objects of a new or activated tree.</summary>
        internal static void Activate(IEnumerable<GameObject> tree)
        {
            foreach (GameObject g in tree)
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (Alive(mb))
                    {
                        Awake(mb);
                        Enable(mb);
                    }
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && Alive(mb))
            {
                Awake(mb);
                Enable(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled)
                {
                    Enable(mb);
                }
                else
                {
                    Disable(mb);
                }
            }
        }

        /// <summary>Applies an activity change (SetActive, SetParent, MakePrefab) and runs the callbacks it implies.</summary>
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            List<GameObject> tree = root.Tree();
            bool[] before = tree.Select(Live).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject g = tree[i];
                if (before[i] && !Live(g))
                {
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(mb);
                        StopCoroutines(mb);
                    }
                }
            }
            Activate(tree.Where((g, i) => !before[i]));
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (Object.Alive(obj))
            {
                pendingDestroys.Add((obj, Time.now + t));
            }
        }

        internal static void DestroyNow(Object obj, bool callbacks)
        {
            if (!Object.Alive(obj) || obj is Transform)
            {
                return;
            }
            if (obj is GameObject g)
            {
                List<GameObject> tree = g.Tree();
                var scripts = tree.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
                if (callbacks)
                {
                    scripts.ForEach(Disable);
                    scripts.Where(mb => mb.awoken).ToList().ForEach(mb => Call(mb, "OnDestroy"));
                }
                scripts.ForEach(StopCoroutines);
                g.transform.Detach();
                tree.ForEach(MarkDestroyed);
                objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (callbacks)
                    {
                        Disable(mb);
                        if (mb.awoken)
                        {
                            Call(mb, "OnDestroy");
                        }
                    }
                    StopCoroutines(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.gameObject.activeInHierarchy || mb.destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(mb, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in coroutines)
            {
                c.done |= c.owner == (object)mb;
            }
        }

        // ---- reflection ----

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            if (!methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                }
                methods[(type, name, parameters)] = found;
            }
            return found;
        }

        private static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m != null)
            {
                Invoke(mb, m, null);
            }
        }

        private static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            Guard(() =>
            {
                if (m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            });
        }

        /// <summary>
        /// As in Unity, an exception in a script's callback is logged and the frame goes on.
        /// </summary>
        internal static void Guard(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception: {e.GetType().Name}: {e.Message}{Environment.NewLine}{e.StackTrace}");
            }
        }
    }

    public static class Time
    {
        internal static double now;
        internal static double fixedNow;
        private static double unscaled;
        private static double fixedUnscaled;
        private static float frameDelta;
        internal static bool inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>The frame's scaled delta; fixedDeltaTime inside FixedUpdate.</summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float time => (float)(inFixed ? fixedNow : now);
        public static float fixedTime => (float)fixedNow;
        public static float fixedUnscaledTime => (float)fixedUnscaled;
        /// <summary>
        /// This is simulated time, the sum of FrameDuration over the frames stepped so far, not
        /// wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaled;

        internal static void Reset()
        {
            now = fixedNow = unscaled = fixedUnscaled = 0;
            frameDelta = 0f;
            inFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float duration)
        {
            inFixed = false;
            unscaled += duration;
            frameDelta = duration * timeScale;
            now += frameDelta;
        }

        internal static void BeginFixed()
        {
            fixedNow += fixedDeltaTime;
            fixedUnscaled += timeScale > 0f ? fixedDeltaTime / timeScale : 0f;
            inFixed = true;
        }
    }

    public static class Input
    {
        /// <summary>True during the frame after Engine.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        /// <summary>
        /// Errors go to standard output just like Log, with nothing that marks them as errors,
        /// unlike Unity's console, which logs them at error level.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine(message ?? "Null");
    }

    public static class Application
    {
        /// <summary>
        /// Both paths are settable and lie under the working directory here, while Unity's are
        /// read-only and set by the platform.
        /// </summary>
        public static string dataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "Assets");
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "PersistentData");
    }
}
