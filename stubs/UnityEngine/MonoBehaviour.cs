// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke, and the yield
// instructions the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, yielding a Coroutine does not wait for it to finish here. The default case
    /// below counts it as ready at once, so yield return StartCoroutine(...) resumes without
    /// waiting.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enabledState, started, startQueued;

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)EngineHost.Call(this, methodName, true), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.IsLive)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            EngineHost.Coroutines.Add(co);
            co.Run();
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in EngineHost.Coroutines)
                if (co.owner == (object)this && co.methodName == methodName) co.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineHost.Coroutines)
                if (co.owner == (object)this) co.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.Invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, at = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            EngineHost.Invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        }

        public void CancelInvoke() { EngineHost.Invokes.RemoveAll(i => i.owner == (object)this); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case WaitUntil w: return w.predicate();
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Run()
        {
            while (!done)
            {
                bool moved;
                try
                {
                    moved = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                var current = stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (current is WaitUntil u && u.predicate()) continue;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; protected set; }
        public virtual bool isDone { get; protected set; }
        public bool allowSceneActivation = true;
        /// <summary>
        /// A handler added after the operation has completed never runs here, while Unity calls it
        /// at once in that case.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal virtual void Tick() { }

        protected void Complete()
        {
            progress = 1;
            isDone = true;
            EngineHost.Operations.Remove(this);
            completed?.Invoke(this);
        }
    }
}
