// Stand-in for the Unity engine: Resources. Text assets are read from the files of a Resources folder
// ($UNITY_STUB_RESOURCES, else the Resources folder built beside the program); a prefab placeholder (a .prefab
// file) is an empty GameObject outside every scene; other kinds of asset are not available here.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("UNITY_STUB_RESOURCES");
                return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
            }
        }

        private static TextAsset LoadText(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string basePath = Path.Combine(Root, path.Replace('\\', '/'));
            string file = TextExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
            return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
        }

        private static GameObject LoadPrefab(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(Path.Combine(Root, path.Replace('\\', '/')) + ".prefab")) return null;
            var prefab = new GameObject(Path.GetFileName(path));
            EngineLoop.Unregister(prefab);
            return prefab;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance) =>
            (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? (Object)LoadText(path) : null)
            ?? (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? LoadPrefab(path) : null);

        // The asset is read when the request completes, at the next frame.
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            EngineLoop.Track(request, () => { request.m_Asset = Load(path, type); return true; });
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineLoop.Track(op, () => true);
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }
}
