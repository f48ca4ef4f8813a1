// Stand-in for the Unity engine: MonoBehaviour, a scripted component with coroutines and timed invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<EngineLoop.InvokeEntry> m_Invokes = new List<EngineLoop.InvokeEntry>();
        internal bool m_Awoken, m_Started, m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            m_Coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            m_Coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in m_Coroutines.Where(c => c.Root == routine).ToList()) StopCoroutine(co);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in m_Coroutines.Where(c => c.m_MethodName == methodName).ToList()) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToList()) co.Stop();
            m_Coroutines.Clear();
        }

        /// <summary>
        /// Unity also offers InvokeRepeating and IsInvoking, which this stub lacks, so only a
        /// one-shot delayed call can be scheduled.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            m_Invokes.Add(new EngineLoop.InvokeEntry { MethodName = methodName, At = Time.time + Math.Max(0f, time) });
            EngineLoop.TrackInvokes(this);
        }

        public void CancelInvoke() => m_Invokes.Clear();

        public void CancelInvoke(string methodName) => m_Invokes.RemoveAll(i => i.MethodName == methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
