// Stand-in for UnityEngine.SceneManagement: a scene is a builder the host registered under its name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes load by running a registered builder, and the names of loaded scenes are kept in a
    /// list that resets to "Main".
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
        public bool isLoaded => name != null && SceneManager.s_loaded.Contains(name);
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        internal static readonly List<string> s_loaded = new List<string> { "Main" };

        // Stand-in only: the host's code that builds the named scene (stands in for the scene file).
        public static void Register(string name, Action builder) => s_builders[name] = builder;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_builders.TryGetValue(sceneName, out var builder))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return new AsyncOperation(() => Load(sceneName, builder, mode));
        }
        static void Load(string name, Action builder, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Player.Objects())
                    if (go.transform.parent == null && !go._dontDestroy) Player.DestroyNow(go);
                s_loaded.Clear();
            }
            s_loaded.Remove(name);
            s_loaded.Add(name);
            Debug.Log("[SceneManager] Loading scene " + name);
            builder();
        }

        public static Scene GetSceneByName(string name) => s_loaded.Contains(name) ? new Scene(name) : default;
        /// <summary>
        /// Unlike Unity, this does not make the scene active; it only reports whether the scene is
        /// loaded.
        /// </summary>
        public static bool SetActiveScene(Scene scene)
        {
            return scene.isLoaded;
        }
        internal static void ResetScenes() { s_loaded.Clear(); s_loaded.Add("Main"); }
    }
}
