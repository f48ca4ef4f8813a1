// Stand-in for the Unity engine: SceneManager. Loading a scene records it as the active scene, destroys the
// objects of the scenes it replaces (all but those kept by DontDestroyOnLoad) and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The first scene the program opens.
        internal const string FirstSceneName = "Preloader";
        private const string KeptSceneName = "DontDestroyOnLoad";

        private static readonly List<string> s_BuildOrder = new List<string>();
        private static int s_NextHandle;
        private static Scene s_Active;
        private static Scene s_Kept;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            ResetState();
            EngineLoop.Resetting += ResetState;
        }

        private static void ResetState()
        {
            Scene.s_Scenes.Clear();
            s_Active = NewScene(FirstSceneName);
            s_Kept = default;
        }

        private static Scene NewScene(string name)
        {
            int index = s_BuildOrder.IndexOf(name);
            if (index < 0 && name != KeptSceneName) { s_BuildOrder.Add(name); index = s_BuildOrder.Count - 1; }
            int handle = ++s_NextHandle;
            Scene.s_Scenes[handle] = new Scene.Data { Name = name, BuildIndex = index, Loaded = true };
            return new Scene(handle);
        }

        // The scene that objects kept by DontDestroyOnLoad move to.
        internal static Scene KeptScene
        {
            get
            {
                if (!s_Kept.IsValid()) s_Kept = NewScene(KeptSceneName);
                return s_Kept;
            }
        }

        private static IEnumerable<Scene> LoadedScenes() =>
            Scene.s_Scenes.Where(p => p.Value.Loaded && p.Value.Name != KeptSceneName).Select(p => new Scene(p.Key)).ToList();

        public static int sceneCount => LoadedScenes().Count();

        public static Scene GetActiveScene() => s_Active;

        // As in the engine, the switch happens at the end of the current frame.
        public static void LoadScene(string sceneName) => EngineLoop.AtEndOfFrame(() => Switch(sceneName));

        // The load reaches 0.9 at the next frame, then waits for allowSceneActivation before the switch.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.Track(op, () =>
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return false;
                Switch(sceneName);
                return true;
            });
            return op;
        }

        internal static void DontDestroyOnLoad(GameObject root) => SetScene(root, KeptScene);

        private static void SetScene(GameObject go, Scene scene)
        {
            go.m_Scene = scene;
            foreach (Transform child in go.transform.m_Children) SetScene(child.gameObject, scene);
        }

        // Loading a scene unloads the loaded ones (their objects are destroyed) and makes the new one active.
        private static void Switch(string sceneName)
        {
            foreach (Scene s in LoadedScenes())
            {
                foreach (GameObject root in s.GetRootGameObjects()) EngineLoop.DestroyNow(root);
                Scene.s_Scenes[s.handle].Loaded = false;
            }
            s_Active = NewScene(sceneName);
            Time.LevelLoaded();
            sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
        }
    }
}
