// Stand-in for the Unity engine: Scene, a loaded scene known by name (its content is not rebuilt here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal sealed class Data
        {
            public string Name;
            public int BuildIndex;
            public bool Loaded;
        }

        internal static readonly Dictionary<int, Data> s_Scenes = new Dictionary<int, Data>();
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        private Data Info => s_Scenes.TryGetValue(m_Handle, out Data d) ? d : null;

        public int handle => m_Handle;
        public string name => Info?.Name;
        public int buildIndex => Info?.BuildIndex ?? -1;
        public bool isLoaded => Info?.Loaded ?? false;
        public bool IsValid() => Info != null;

        public GameObject[] GetRootGameObjects() => Roots().ToArray();

        private List<GameObject> Roots()
        {
            int h = m_Handle;
            return EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.m_Scene.m_Handle == h).ToList();
        }

        internal int RootIndexOf(GameObject go) => Roots().IndexOf(go);

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
