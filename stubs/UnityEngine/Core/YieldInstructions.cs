// Stand-in for the Unity engine: Coroutine and the yield instructions a coroutine waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private bool m_IsDone;

        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    // A running coroutine: a stack of enumerators (nested routines) and what the top one waits on.
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal object m_Waiting;
        internal float m_WaitUntil;
        internal int m_WaitFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_MethodName = methodName;
            Root = routine;
            m_Stack.Push(routine);
        }

        internal IEnumerator Root { get; }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }

        // Whether what the coroutine waits on is over, at the given phase of the frame.
        internal bool Ready(EngineLoop.Phase phase)
        {
            object w = m_Waiting;
            if (phase == EngineLoop.Phase.Update && Time.frameCount <= m_WaitFrame) return false;
            switch (w)
            {
                case null: return phase == EngineLoop.Phase.Update;
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.FixedUpdate;
                case WaitForSeconds _: return phase == EngineLoop.Phase.Update && Time.time >= m_WaitUntil;
                case Coroutine c: return phase == EngineLoop.Phase.Update && c.m_Done;
                case AsyncOperation op: return phase == EngineLoop.Phase.Update && op.isDone;
                default: return phase == EngineLoop.Phase.Update;
            }
        }

        // Runs the coroutine until its next wait (or its end).
        internal void Step()
        {
            while (!m_Done && m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    break;
                }
                if (m_Done) break;
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Waiting = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) m_WaitUntil = Time.time + ws.m_Seconds;
                return;
            }
            m_Done = true;
            m_Owner?.m_Coroutines.Remove(this);
        }
    }
}
