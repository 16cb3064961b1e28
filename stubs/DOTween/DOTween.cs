// Stand-in for DOTween (DG.Tweening): a small working replacement written from its callers; not DOTween's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, InQuad, OutQuad }
    public enum LoopType { Restart, Yoyo }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public static class DOTween
    {
        internal static Ease defaultEaseType = Ease.OutQuad;
        internal static bool useSafeMode = true;

        public static void Init(bool recycleAllByDefault = false, bool useSafeMode = true,
            LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly)
        {
            DOTween.useSafeMode = useSafeMode;
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(null, getter, setter, endValue, duration, Vector3Ops);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static readonly ValueOps<float> FloatOps = new ValueOps<float>((a, b) => a + b, (a, b, t) => a + (b - a) * t);

        internal static readonly ValueOps<Vector3> Vector3Ops = new ValueOps<Vector3>((a, b) => a + b, (a, b, t) => a + (b - a) * t);
    }

    internal sealed class ValueOps<T>
    {
        public readonly Func<T, T, T> Add;
        public readonly Func<T, T, float, T> Lerp;

        public ValueOps(Func<T, T, T> add, Func<T, T, float, T> lerp)
        {
            Add = add;
            Lerp = lerp;
        }
    }

    /// <summary>Plays every top-level tween once a frame, after the engine's coroutines.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> active = new List<Tween>();

        static TweenManager()
        {
            Engine.OnFrameEnd += Update;
            Engine.OnReset += KillAll;
        }

        internal static void Add(Tween tween)
        {
            active.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            active.Remove(tween);
        }

        internal static void KillAll()
        {
            foreach (var tween in active)
            {
                tween.killed = true;
            }
            active.Clear();
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var tween in active.ToArray())
            {
                if (!tween.killed)
                {
                    tween.Tick(deltaTime);
                }
            }
            active.RemoveAll(t => t.killed);
        }
    }

    public abstract class Tween
    {
        internal const float Epsilon = 0.0001f;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.Unset;
        internal bool isRelative;
        internal bool killed;
        internal bool started;
        internal Sequence parent;
        internal UnityEngine.Object target;
        internal TweenCallback onComplete;
        private double elapsed;

        protected Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>Length of the tween without its delay; with loops, infinite when looping forever.</summary>
        public float Duration(bool includeLoops = true)
        {
            if (!includeLoops)
            {
                return duration;
            }
            return loops < 0 ? float.PositiveInfinity : duration * loops;
        }

        internal bool TargetDestroyed => (object)target != null && target == null;

        /// <summary>Length on a sequence's timeline: delay plus one pass of all loops (endless loops count once).</summary>
        internal float TimelineLength => delay + (loops < 0 ? Duration(false) : Duration());

        internal void Tick(float deltaTime)
        {
            if (TargetDestroyed)
            {
                killed = true;
                return;
            }
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return;
            }
            float time = (float)(elapsed - delay);
            float full = Duration();
            bool done = !float.IsInfinity(full) && time >= full - Epsilon;
            try
            {
                Goto(done ? full : time);
            }
            catch (Exception e) when (DOTween.useSafeMode)
            {
                Debug.Log("DOTween stand-in: tween killed after an error: " + e.Message);
                killed = true;
                return;
            }
            if (done)
            {
                killed = true;
                onComplete?.Invoke();
            }
        }

        /// <summary>Puts the tween at `time` seconds after its delay (0 .. Duration()).</summary>
        internal void Goto(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            float length = duration;
            if (length <= 0f)
            {
                Render(length, Math.Max(loops, 1) - 1, true);
                return;
            }
            // Inside a sequence an endless tween plays one pass.
            int maxLoops = loops > 0 ? loops : parent != null ? 1 : int.MaxValue;
            int cycle = (int)Math.Min(Math.Floor(time / length), int.MaxValue - 1);
            float local = time - cycle * length;
            if (cycle >= maxLoops)
            {
                cycle = maxLoops - 1;
                local = length;
            }
            bool backwards = loopType == LoopType.Yoyo && cycle % 2 == 1;
            Render(backwards ? length - local : local, cycle, false);
        }

        internal virtual void Startup()
        {
        }

        /// <summary>Shows the tween at `local` seconds into one pass; `cycle` is the loop number.</summary>
        internal abstract void Render(float local, int cycle, bool instant);

        internal float Evaluate(float local)
        {
            float t = duration <= 0f ? 1f : Math.Clamp(local / duration, 0f, 1f);
            switch (ease == Ease.Unset ? DOTween.defaultEaseType : ease)
            {
                case Ease.InQuad:
                    return t * t;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void ApplyFrom();
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endArgument;
        private readonly ValueOps<T> ops;
        private readonly Func<T, T, T> adjustEnd;
        private bool isFrom;
        private T startValue;
        private T endValue;

        internal ValueTweener(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue,
            float duration, ValueOps<T> ops, Func<T, T, T> adjustEnd = null)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endArgument = endValue;
            this.duration = duration;
            this.ops = ops;
            this.adjustEnd = adjustEnd;
        }

        internal override void ApplyFrom()
        {
            T current = getter();
            startValue = isRelative ? ops.Add(current, endArgument) : endArgument;
            endValue = current;
            isFrom = true;
            setter(startValue);
        }

        internal override void Startup()
        {
            if (isFrom)
            {
                return;
            }
            startValue = getter();
            endValue = isRelative ? ops.Add(startValue, endArgument) : endArgument;
            if (adjustEnd != null && !isRelative)
            {
                endValue = adjustEnd(startValue, endValue);
            }
        }

        internal override void Render(float local, int cycle, bool instant)
        {
            setter(ops.Lerp(startValue, endValue, instant ? 1f : Evaluate(local)));
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public Tween Tween;
            public float Start;
            public float Last;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsertTime;
        private float lastLocal;
        private int lastCycle;

        internal Sequence()
        {
        }

        public Sequence Append(Tween tween)
        {
            return Insert(OneLoopLength(), tween);
        }

        public Sequence Join(Tween tween)
        {
            return Insert(lastInsertTime, tween);
        }

        public Sequence Insert(float atPosition, Tween tween)
        {
            TweenManager.Remove(tween);
            tween.parent = this;
            items.Add(new Item { Tween = tween, Start = atPosition });
            lastInsertTime = atPosition;
            duration = OneLoopLength();
            return this;
        }

        private float OneLoopLength()
        {
            return items.Count == 0 ? 0f : items.Max(i => i.Start + i.Tween.TimelineLength);
        }

        internal override void Render(float local, int cycle, bool instant)
        {
            if (instant)
            {
                RenderTo(0f);
                return;
            }
            if (cycle != lastCycle)
            {
                // Finish the previous pass at its end; a restart then jumps back to the start.
                bool wasBackwards = loopType == LoopType.Yoyo && lastCycle % 2 == 1;
                RenderTo(wasBackwards ? 0f : duration);
                if (loopType != LoopType.Yoyo)
                {
                    RenderTo(0f);
                }
                lastCycle = cycle;
            }
            RenderTo(local);
        }

        /// <summary>Moves the timeline to `local`, updating only the nested tweens whose segment is crossed.</summary>
        private void RenderTo(float local)
        {
            bool forward = local >= lastLocal;
            lastLocal = local;
            var ordered = forward ? items.OrderBy(i => i.Start) : items.OrderByDescending(i => i.Start);
            foreach (var item in ordered.ToList())
            {
                Tween tween = item.Tween;
                if (tween.TargetDestroyed)
                {
                    continue;
                }
                float time = local - item.Start - tween.delay;
                if (!tween.started && time < 0f)
                {
                    continue;
                }
                float full = tween.loops < 0 ? tween.duration : tween.Duration();
                float clamped = Math.Clamp(time, 0f, full);
                if (tween.started && clamped == item.Last)
                {
                    continue;
                }
                bool reachesEnd = clamped >= full && item.Last < full;
                item.Last = clamped;
                tween.Goto(clamped);
                if (reachesEnd && forward)
                {
                    tween.onComplete?.Invoke();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.isRelative = true;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>The target jumps to the given value now and tweens back to the value it had.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.ApplyFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back once the delay has passed, in scaled time (the game passes ignoreTimeScale false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale)
        {
            return DOTween.Sequence().SetDelay(delay).OnComplete(callback);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.position, v => target.position = v, endValue,
                duration, DOTween.Vector3Ops);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) => Axis(target, endValue, duration, false, false);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) => Axis(target, endValue, duration, false, true);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) => Axis(target, endValue, duration, true, false);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) => Axis(target, endValue, duration, true, true);

        /// <summary>Rotates to the given Euler angles the short way round on each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue,
                duration, DOTween.Vector3Ops, (start, end) => new Vector3(
                    start.x + DeltaAngle(start.x, end.x),
                    start.y + DeltaAngle(start.y, end.y),
                    start.z + DeltaAngle(start.z, end.z)));
        }

        private static float DeltaAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }

        /// <summary>Tweens one axis (x, or y) of the position or the local scale.</summary>
        private static Tweener Axis(Transform target, float endValue, float duration, bool scale, bool y)
        {
            Vector3 Get() => scale ? target.localScale : target.position;
            return new ValueTweener<float>(target, () => y ? Get().y : Get().x, value =>
            {
                Vector3 v = Get();
                if (y) v.y = value; else v.x = value;
                if (scale) target.localScale = v; else target.position = v;
            }, endValue, duration, DOTween.FloatOps);
        }
    }
}
