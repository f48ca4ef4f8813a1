// Stand-in for the Unity engine: ScriptableObject, a data object that lives outside the scene.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
            EngineLoop.RegisterLoose(this);
        }

        public static ScriptableObject CreateInstance(string className)
        {
            Type t = null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type c in SafeTypes(asm))
                    if (c.Name == className && typeof(ScriptableObject).IsAssignableFrom(c)) { t = c; break; }
                if (t != null) break;
            }
            return t == null ? null : CreateInstance(t);
        }

        private static Type[] SafeTypes(System.Reflection.Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return Array.FindAll(e.Types, x => x != null); }
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.OnCreated();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void OnCreated()
        {
            Call("Awake");
            Call("OnEnable");
        }

        internal void OnRemoved()
        {
            Call("OnDisable");
            Call("OnDestroy");
        }

        private void Call(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
                return;
            }
        }
    }
}
