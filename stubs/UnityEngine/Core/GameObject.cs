// Stand-in for the Unity engine: GameObject, a named, activatable holder of components with a Transform.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        private Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, null) { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool rect, Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.GetActiveScene();
            bool wantsRect = rect || (components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t)));
            m_Transform = wantsRect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Replaces the Transform by a RectTransform (UI objects), keeping place and children.
        internal void UseRectTransform()
        {
            if (m_Transform is RectTransform) return;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.CopyFrom(m_Transform);
            m_Components[m_Components.IndexOf(m_Transform)] = rt;
            m_Transform = rt;
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// Any integer is accepted here, unlike Unity, which only allows layers in the range 0 to
        /// 31 and logs an error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => m_Scene;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            // On a destroyed object this stub returns quietly, unlike Unity, where using a
            // destroyed GameObject throws a MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) EngineLoop.HierarchyActiveChanged(this, isActive);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                UseRectTransform();
                return m_Transform;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType) || typeof(Canvas).IsAssignableFrom(componentType))
                UseRectTransform();
            var c = (Component)Activator.CreateInstance(componentType, true);
            SerializedDefaults.Fill(c);
            c.m_GameObject = this;
            m_Components.Add(c);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && !t.IsInterface && GetComponent(t) == null) AddComponent(t);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        internal IEnumerable<Component> LiveComponents() => m_Components.Where(c => !c.m_Destroyed).ToList();

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => LiveComponents().FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => LiveComponents().OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => LiveComponents().Where(type.IsInstanceOfType).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(includeInactive).OfType<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => ComponentsInChildren(includeInactive).Where(type.IsInstanceOfType).ToArray();

        private IEnumerable<Component> ComponentsInChildren(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in LiveComponents()) yield return c;
            foreach (Transform child in m_Transform.m_Children.ToList())
                foreach (Component c in child.gameObject.ComponentsInChildren(includeInactive))
                    yield return c;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => GetComponentsInParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => ComponentsInParent(includeInactive).OfType<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => ComponentsInParent(includeInactive).Where(type.IsInstanceOfType).ToArray();

        private IEnumerable<Component> ComponentsInParent(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.LiveComponents()) yield return c;
            }
        }
    }
}
