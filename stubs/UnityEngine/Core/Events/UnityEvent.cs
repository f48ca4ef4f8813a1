// Stand-in for the Unity engine: UnityEvent, a list of listeners invoked in order. Persistent (Inspector-set)
// calls exist only when a scene would set them, so here they stay empty unless the host adds one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<(Object Target, string Method)> m_PersistentCalls = new List<(Object, string)>();
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            int i = m_Calls.LastIndexOf(call);
            if (i >= 0) m_Calls.RemoveAt(i);
        }

        public void RemoveAllListeners() => m_Calls.Clear();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].Target;
        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].Method;

        // For the host that stands in for a scene: a call set as in the Inspector.
        internal void AddPersistentCall(Object target, string methodName) => m_PersistentCalls.Add((target, methodName));

        protected void Call(params object[] args)
        {
            foreach ((Object target, string method) in m_PersistentCalls.ToList())
            {
                if (target == null) continue;
                // A persistent call here picks the method by the runtime types of the invoke
                // arguments, a null argument counting as object. When no method matches those
                // types, it falls back to a parameterless method of the same name. Unity instead
                // stores a listener mode with each persistent call, which can carry a fixed
                // argument set in the Inspector. This stub has no such stored argument.
                MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    args.Select(a => a?.GetType() ?? typeof(object)).ToArray(), null);
                if (m != null) m.Invoke(target, args);
                else target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
            }
            foreach (Delegate d in m_Calls.ToArray()) Dispatch(d, args);
        }

        protected abstract void Dispatch(Delegate d, object[] args);

        // A copy for Instantiate: persistent calls are kept, listeners added at run time are not.
        internal UnityEventBase CloneWithoutRuntimeListeners()
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.m_PersistentCalls.AddRange(m_PersistentCalls);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => Call();
        protected override void Dispatch(Delegate d, object[] args) => ((UnityAction)d)();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => Call(arg0);
        protected override void Dispatch(Delegate d, object[] args) => ((UnityAction<T0>)d)((T0)args[0]);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => Call(arg0, arg1);
        protected override void Dispatch(Delegate d, object[] args) => ((UnityAction<T0, T1>)d)((T0)args[0], (T1)args[1]);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Call(arg0, arg1, arg2);
        protected override void Dispatch(Delegate d, object[] args) => ((UnityAction<T0, T1, T2>)d)((T0)args[0], (T1)args[1], (T2)args[2]);
    }
}
