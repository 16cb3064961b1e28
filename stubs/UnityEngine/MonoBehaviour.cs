// Stand-in for the Unity engine (UnityEngine): script components and coroutines; plain code, not Unity's.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A script component. Engine finds its Awake, OnEnable, Start, FixedUpdate, Update, OnDisable,
    /// OnDestroy methods (public or private) by reflection.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        /// <summary>OnEnable has run and OnDisable has not run since.</summary>
        internal bool live;

        /// <summary>Runs the routine at once up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class YieldInstruction
    {
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A running routine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int frame;
        internal double resumeAt;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs until the next yield that waits (or the end).</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool next = false, failed = true;
                Engine.Guard(() =>
                {
                    next = top.MoveNext();
                    failed = false;
                });
                // A coroutine that throws ends, as in Unity.
                done |= failed;
                if (!next)
                {
                    stack.Pop();
                    done |= stack.Count == 0;
                    continue;
                }
                frame = Engine.FrameCount;
                resumeAt = 0;
                waitFor = null;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        resumeAt = Time.now + wait.seconds;
                        return;
                    case Coroutine other:
                        waitFor = other;
                        return;
                    default:
                        return;
                }
            }
        }

        internal bool Ready => !done && frame != Engine.FrameCount && (waitFor == null || waitFor.done) && Time.now + 1e-6 >= resumeAt;
    }
}
