// Stand-in for UnityEngine.AssetBundle: a bundle file is a text listing of its assets ("name" or "clipName seconds").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(Func<AssetBundle> load) : base(null) { work = () => assetBundle = load(); }
        public AssetBundle assetBundle { get; private set; }
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, float?> _assets = new Dictionary<string, float?>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();
        static GameObject s_prefabRoot;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(() => LoadFromFile(path));
        /// <summary>
        /// Reads the file as text lines, one asset per line, not as a Unity archive. A line whose
        /// last word parses as a number stores that number as the asset's length, and a repeated
        /// name keeps its last line.
        /// </summary>
        static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var b = new AssetBundle { name = Path.GetFileName(path) };
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int sp = line.LastIndexOf(' ');
                if (sp > 0 && float.TryParse(line.Substring(sp + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var len))
                    b._assets[line.Substring(0, sp).Trim()] = len;
                else b._assets[line] = null;
            }
            return b;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (_destroyed || name == null || !_assets.TryGetValue(name, out var length)) return null;
            if (_loaded.TryGetValue((name, type), out var done) && done) return done;
            Object asset;
            // Prefabs come back as empty GameObjects under one inactive root, without the
            // components or children a real bundle's prefab carries.
            if (type == typeof(GameObject))
            {
                if (s_prefabRoot == null) { s_prefabRoot = new GameObject("AssetBundles (prefabs)"); s_prefabRoot.SetActive(false); DontDestroyOnLoad(s_prefabRoot); }
                var go = new GameObject(name);
                go.transform.SetParent(s_prefabRoot.transform, false);
                asset = go;
            }
            else if (type == typeof(AudioClip) || (type == typeof(Object) && length.HasValue)) asset = new AudioClip(name, length ?? 0f);
            else
            {
                var t = Placeholders.Concrete(type);
                if (t == null || typeof(Component).IsAssignableFrom(t)) return null;
                asset = (Object)Activator.CreateInstance(t, true);
                asset.name = name;
            }
            return _loaded[(name, type)] = asset;
        }
    }
}
