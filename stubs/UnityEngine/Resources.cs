// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject: data read from src/Assets/Resources files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Player.CallMessage(so, "Awake");
            Player.CallMessage(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string _text = "";
        public TextAsset() { }
        public TextAsset(string text) { _text = text ?? ""; }
        public string text => _text;
        public override string ToString() => _text;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
        static readonly Dictionary<Object, string> s_paths = new Dictionary<Object, string>();
        static GameObject s_prefabRoot;

        // Stand-in only: the host supplies an asset (e.g. a prefab GameObject) under a Resources path.
        public static void Register(string path, Object asset) { s_registered[path] = asset; s_paths[asset] = path; }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (s_registered.TryGetValue(path, out var reg) && reg && type.IsInstanceOfType(reg)) return reg;
            if (s_cache.TryGetValue((path, type), out var cached) && cached) return cached;
            var asset = Read(path, type);
            if (asset != null) { s_cache[(path, type)] = asset; s_paths[asset] = path; }
            return asset;
        }

        internal static string PathOf(Object o) => s_paths.TryGetValue(o, out var p) ? p : o.name;
        internal static void ResetCache() { s_cache.Clear(); s_paths.Clear(); s_prefabRoot = null; foreach (var kv in s_registered) s_paths[kv.Value] = kv.Key; }

        static Object Read(string path, Type type)
        {
            string name = Path.GetFileName(path);
            string file = null;
            foreach (var ext in new[] { ".json", ".txt", ".xml", ".bytes" })
            {
                var f = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(f)) { file = f; break; }
            }
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null && !file.EndsWith(".json")))
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = name };
            // A ScriptableObject is filled from a JSON file of its fields through JsonUtility. A
            // missing file or an abstract type gives null.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (file == null || type.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                return so;
            }
            // A GameObject is made for any path, whether or not a file exists, empty and under an
            // inactive holder, while Unity gives null for a missing prefab.
            if (type == typeof(GameObject))
            {
                if (s_prefabRoot == null) { s_prefabRoot = new GameObject("Resources (prefabs)"); s_prefabRoot.SetActive(false); Object.DontDestroyOnLoad(s_prefabRoot); }
                var go = new GameObject(name);
                go.transform.SetParent(s_prefabRoot.transform, false);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object)) return null;
            var concrete = Placeholders.Concrete(type);
            if (concrete == null) return null;
            var asset = (Object)Activator.CreateInstance(concrete, true);
            asset.name = name;
            return asset;
        }
    }
}
