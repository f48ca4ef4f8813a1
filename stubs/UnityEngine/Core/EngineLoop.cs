// Stand-in for the Unity engine: the player loop (host API). It keeps every live object, calls the script
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy...), resumes
// coroutines, runs timed invokes and posted await continuations, destroys what was marked, and advances Time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        internal sealed class InvokeEntry
        {
            public string MethodName;
            public float At;
        }

        private sealed class PendingDestroy
        {
            public Object Target;
            public float At;
        }

        // Runs posted continuations on the loop's thread, inside Frame(). It is the context of every script message
        // and of each frame; a thread that drives the loop without a context of its own keeps it between frames.
        private sealed class LoopSynchronizationContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThreadId) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPending()
            {
                int n = Queue.Count;
                while (n-- > 0 && Queue.TryDequeue(out var item))
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Object> s_LooseObjects = new List<Object>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_Invoking = new List<MonoBehaviour>();
        private static readonly List<PendingDestroy> s_PendingDestroy = new List<PendingDestroy>();
        private static readonly List<Action> s_EndOfFrame = new List<Action>();
        private static readonly List<(AsyncOperation Op, Func<bool> Step, int Frame)> s_Operations = new List<(AsyncOperation, Func<bool>, int)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly LoopSynchronizationContext s_Context = new LoopSynchronizationContext();
        private static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static float s_FixedTime;
        private static bool s_InFrame;
        internal static bool s_Stopped;

        // Stand-ins that keep static state clear it here when the loop is reset.
        internal static event Action Resetting;

        internal static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_MainThreadId;
        internal static bool InFrame => s_InFrame;

        // ---- host API ----

        public static void Frame()
        {
            if (s_Stopped) return;
            SynchronizationContext previous = SynchronizationContext.Current ?? s_Context;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = true;
            try
            {
                Debug.FlushMainThreadLogs();
                RunStarts();
                RunFixedSteps();
                foreach (MonoBehaviour mb in Live()) if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "Update", null);
                RunInvokes();
                RunOperations();
                ResumeCoroutines(Phase.Update);
                s_Context.RunPending();
                foreach (MonoBehaviour mb in Live()) if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate", null);
                ResumeCoroutines(Phase.EndOfFrame);
                RunDestroys();
                foreach (Action a in s_EndOfFrame.ToList()) { s_EndOfFrame.Remove(a); a(); }
                Input.EndFrame();
                Time.Advance();
            }
            finally
            {
                s_InFrame = false;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !s_Stopped; i++) Frame();
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                if (s_Stopped) return false;
                Frame();
            }
            return done();
        }

        public static void Reset()
        {
            SynchronizationContext previous = SynchronizationContext.Current ?? s_Context;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                foreach (GameObject go in s_GameObjects.Where(g => !g.m_Destroyed && g.transform.parent == null).ToList()) DestroyNow(go);
                foreach (Object o in s_LooseObjects.ToList()) DestroyNow(o);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            s_GameObjects.Clear();
            s_LooseObjects.Clear();
            s_Behaviours.Clear();
            s_Invoking.Clear();
            s_PendingDestroy.Clear();
            s_EndOfFrame.Clear();
            s_Operations.Clear();
            while (s_Context.Queue.TryDequeue(out _)) { }
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_FixedTime = 0f;
            s_Stopped = false;
            Time.ResetClock();
            Resetting?.Invoke();
        }

        // ---- registry ----

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        internal static void Unregister(GameObject go) => s_GameObjects.Remove(go);

        internal static void RegisterLoose(Object o) => s_LooseObjects.Add(o);

        internal static List<GameObject> AllGameObjects() => s_GameObjects.Where(g => !g.m_Destroyed).ToList();

        internal static List<Object> AllLooseObjects() => s_LooseObjects.Where(o => !o.m_Destroyed).ToList();

        private static List<MonoBehaviour> Live() => s_Behaviours.Where(b => !b.m_Destroyed).ToList();

        // Runs an action at the end of the current frame, or now when no frame is running.
        internal static void AtEndOfFrame(Action action)
        {
            if (s_InFrame) s_EndOfFrame.Add(action);
            else action();
        }

        // Advances an asynchronous operation once a frame from the next frame on; it completes when the step returns true.
        internal static void Track(AsyncOperation op, Func<bool> step) => s_Operations.Add((op, step, Time.frameCount));

        private static void RunOperations()
        {
            foreach (var entry in s_Operations.ToList())
            {
                if (entry.Frame >= Time.frameCount) continue;
                bool done;
                try { done = entry.Step(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) continue;
                s_Operations.Remove(entry);
                WithContext(entry.Op.Complete);
            }
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake", null);
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) mb.StopAllCoroutines();
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            CallMessage(mb, "OnDisable", null);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in SubtreeBehaviours(go))
            {
                if (mb.m_Destroyed) continue;
                if (active && mb.gameObject.activeInHierarchy) Activate(mb);
                else if (!active && !mb.gameObject.activeInHierarchy) Deactivate(mb, true);
            }
        }

        // The behaviours of an object and of its children whose own active flag is set.
        private static List<MonoBehaviour> SubtreeBehaviours(GameObject go)
        {
            var result = new List<MonoBehaviour>();
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                result.AddRange(g.m_Components.OfType<MonoBehaviour>());
                for (int i = g.transform.m_Children.Count - 1; i >= 0; i--)
                {
                    GameObject child = g.transform.m_Children[i].gameObject;
                    if (child.m_ActiveSelf) stack.Push(child);
                }
            }
            return result;
        }

        internal static void EnabledChanged(Behaviour b, bool wasActiveAndEnabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.isActiveAndEnabled && !wasActiveAndEnabled) Activate(mb);
            else if (!mb.isActiveAndEnabled && wasActiveAndEnabled) Deactivate(mb, false);
        }

        private static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<MonoBehaviour> pending = Live().Where(mb => mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    object r = CallMessage(mb, "Start", null, out bool _);
                    if (r is System.Collections.IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
                }
            }
        }

        private static void RunFixedSteps()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0f) return;
            int steps = 0;
            // The catch-up is capped at 20 fixed steps per frame, with a 1e-5 second tolerance on
            // the comparison; Unity limits catch-up through Time.maximumDeltaTime instead, so
            // after a long frame this stub may run a different number of FixedUpdate calls than
            // the engine would.
            while (s_FixedTime + dt <= Time.time + 1e-5f && steps++ < 20)
            {
                s_FixedTime += dt;
                foreach (MonoBehaviour mb in Live()) if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "FixedUpdate", null);
                ResumeCoroutines(Phase.FixedUpdate);
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (MonoBehaviour mb in Live())
            {
                foreach (Coroutine co in mb.m_Coroutines.ToList())
                {
                    if (co.m_Done || mb.m_Destroyed) continue;
                    if (co.Ready(phase)) WithContext(co.Step);
                }
            }
        }

        internal static void TrackInvokes(MonoBehaviour mb)
        {
            if (!s_Invoking.Contains(mb)) s_Invoking.Add(mb);
        }

        private static void RunInvokes()
        {
            foreach (MonoBehaviour mb in s_Invoking.ToList())
            {
                if (mb.m_Destroyed) { s_Invoking.Remove(mb); continue; }
                foreach (InvokeEntry e in mb.m_Invokes.ToList())
                {
                    if (e.At > Time.time || !mb.m_Invokes.Contains(e)) continue;
                    mb.m_Invokes.Remove(e);
                    if (!CallMessage(mb, e.MethodName, null))
                        Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.MethodName + " couldn't be called.");
                }
                if (mb.m_Invokes.Count == 0) s_Invoking.Remove(mb);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            float at = Time.time + Math.Max(0f, t);
            if (s_PendingDestroy.Any(p => p.Target == obj && p.At <= at)) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(new PendingDestroy { Target = obj, At = at });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy p in s_PendingDestroy.ToList())
            {
                if (p.At > Time.time) continue;
                s_PendingDestroy.Remove(p);
                DestroyNow(p.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    break;
                default:
                    if (obj is ScriptableObject so) so.OnRemoved();
                    obj.m_Destroyed = true;
                    s_LooseObjects.Remove(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
                foreach (MonoBehaviour mb in g.m_Components.OfType<MonoBehaviour>().ToList())
                    if (!mb.m_Destroyed) Deactivate(mb, true);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToList()) DestroyComponent(c, false);
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
            }
            Transform t = go.transform;
            t.m_Parent?.m_Children.Remove(t);
            t.m_Parent = null;
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.transform.m_Children.ToList()) Collect(c.gameObject, into);
        }

        private static void DestroyComponent(Component c, bool detach)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb, true);
                mb.CancelInvoke();
                if (mb.m_Awoken) CallMessage(mb, "OnDestroy", null);
                s_Behaviours.Remove(mb);
                s_Invoking.Remove(mb);
            }
            c.m_Destroyed = true;
            if (detach) c.gameObject?.m_Components.Remove(c);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argCount);
                if (m == null && argCount == 1) m = FindMethod(type, name, 0);
                s_Methods[key] = m;
                return m;
            }
        }

        // Calls a script message by name; false when the script has no such method.
        internal static bool CallMessage(MonoBehaviour mb, string name, object arg)
        {
            CallMessage(mb, name, arg, out bool found);
            return found;
        }

        internal static object CallMessage(MonoBehaviour mb, string name, object arg, out bool found)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (arg == null || m == null) m = FindMethod(mb.GetType(), name, 0) ?? m;
            found = m != null;
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            object result = null;
            WithContext(() =>
            {
                try { result = m.Invoke(mb, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            });
            return result;
        }

        // Sends an application message (OnApplicationQuit, OnApplicationPause, OnApplicationFocus) to every live script.
        internal static void Broadcast(string name, object arg)
        {
            foreach (MonoBehaviour mb in Live()) CallMessage(mb, name, arg);
        }

        internal static void WithContext(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current ?? s_Context;
            if (previous == s_Context) { SynchronizationContext.SetSynchronizationContext(s_Context); action(); return; }
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static void Stop() => s_Stopped = true;
    }
}
