// Stand-in for Unity's SceneManager (not Unity): the host registers a builder per scene, in build
// order; LoadScene takes effect at the end of the frame, removing the loaded scene's objects (not
// DontDestroyOnLoad ones) and building the new scene, whose objects then wake together.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => name != null;
        public bool isLoaded => name != null;
        internal static readonly Scene DontDestroyOnLoadScene = new Scene { name = "DontDestroyOnLoad", buildIndex = -1 };
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> buildSettings = new List<(string, Action)>();
        static Scene active = new Scene { name = "", buildIndex = -1 };
        static int? pendingLoad;

        /// <summary>Host: adds a scene to the build settings; its build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => buildSettings.Add((name, build));
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            int index = buildSettings.FindIndex(s => s.name == sceneName);
            if (index < 0) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return; }
            pendingLoad = index;
        }
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildSettings.Count) { Debug.LogError($"Cannot load scene: Invalid scene index {sceneBuildIndex}"); return; }
            pendingLoad = sceneBuildIndex;
        }

        /// <summary>Host: loads a scene at once (the player's first scene).</summary>
        public static void LoadSceneNow(string sceneName)
        {
            LoadScene(sceneName);
            ProcessPendingLoad();
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingLoad == null) return;
            int index = pendingLoad.Value;
            pendingLoad = null;
            Engine.UnloadSceneObjects();
            active = new Scene { name = buildSettings[index].name, buildIndex = index };
            Engine.BeginLoading();
            try
            {
                buildSettings[index].build();
                // The editor ran OnValidate on these objects when the scene was saved, outside play mode.
                Application.isPlaying = false;
                try { Engine.ValidateAll(); } finally { Application.isPlaying = true; }
            }
            finally { Engine.EndLoading(); }
        }

        internal static void ResetState() { buildSettings.Clear(); active = new Scene { name = "", buildIndex = -1 }; pendingLoad = null; }
    }
}
