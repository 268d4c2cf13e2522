// Stand-in for UnityEngine's yield instructions and async operations (run by Player's coroutine scheduler).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Yield instructions only carry data for Player's coroutine scheduler, and an async operation
    /// runs its stored work when it finishes.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool yieldedInEof;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action work;
        internal int readyFrame;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Jumps from 0 to 1, unlike Unity, which reports partial progress while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        internal AsyncOperation(Action work) { this.work = work; readyFrame = Time.frameCount + 1; Player.AddOperation(this); }
        internal void Finish()
        {
            work?.Invoke();
            isDone = true;
        }
    }
}
