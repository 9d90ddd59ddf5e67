// Stand-in for UnityEngine.MonoBehaviour, coroutines (Coroutine and the yield instructions) and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var c = new Coroutine(this, routine);
            // On an inactive object this stub hands back a coroutine already marked done, where
            // Unity logs the same error and returns null.
            if (!gameObject.live) { Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!"); c.done = true; return c; }
            FrameLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopAllCoroutines() => FrameLoop.StopRoutines(this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            FrameLoop.invokes.Add(new FrameLoop.Invocation { owner = this, method = methodName, at = Time.time + Math.Max(0f, time), repeat = repeatRate });
        }
        public void CancelInvoke(string methodName) => FrameLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking(string methodName) => FrameLoop.invokes.Exists(i => i.owner == this && i.method == methodName);
    }

    /// <summary>Anything a coroutine can wait on until it reports done (AsyncOperation, WWW, web requests).</summary>
    public interface IYieldDone { bool isDone { get; } }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitUntil;
        internal int lastFrame = Time.frameCount;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready => wait switch
        {
            null => true,
            WaitForEndOfFrame => false,
            WaitForSeconds => Time.time >= waitUntil,
            Coroutine c => c.done,
            IYieldDone d => d.isDone,
            _ => true,
        };

        /// <summary>Runs the routine to its next yield (nested enumerators run in place).</summary>
        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator inner) { stack.Push(inner); continue; }
                wait = y;
                if (y is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction, IYieldDone
    {
        public bool isDone { get; private set; }
        internal void Finish() => isDone = true;
    }
}
