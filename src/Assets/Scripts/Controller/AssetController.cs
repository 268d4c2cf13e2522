/*
 * Loads a fixed list of asset bundles from StreamingAssets one after another in a coroutine, then
 * serves typed assets from them by name. Load clears the bundle table and IsLoaded. The coroutine
 * sets IsLoaded and reports true only when every listed bundle loaded; otherwise the callback gets
 * false and LoadAsset keeps throwing. LoadAsset must therefore run only after a successful load.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed class AssetController : Singleton<AssetController>
{
    /// <summary>
    /// Each name is both the file name under StreamingAssets/AssetBundles and the key that callers
    /// pass to LoadAsset.
    /// </summary>
    public static readonly string[] kPreloadAssetBundles = new[]
    {
        "audio",
        "voiceover"
    };

    Dictionary<string, AssetBundle> _loadedBundles;

    public bool IsLoaded { get; private set; }

    public AsyncOperation DownloadRequest
    {
        get; private set;
    }

    public void Load(System.Action<bool> onComplete)
    {
        IsLoaded = false;

        _loadedBundles = new Dictionary<string, AssetBundle>();

		string pathRoot = Path.Combine(Application.streamingAssetsPath, "AssetBundles");		
		StartCoroutine(RoutinePreloadAssetBundles(pathRoot, onComplete));
    }

    public T LoadAsset<T>(string assetName, string assetBundle) where T : Object
    {
        if(!IsLoaded)
        {
            throw new UnityException("AssetController not loaded");
        }

        T asset = null;

        if(_loadedBundles.ContainsKey(assetBundle))
        {
            AssetBundle bundle = _loadedBundles[assetBundle];

            // For component types the asset is loaded as its GameObject and the component is taken
            // from it. A missing object or a missing component both give null.
            if (typeof(T).IsSubclassOf(typeof(Component)))
            {
                GameObject obj = bundle.LoadAsset<GameObject>(assetName);
                asset = obj != null ? obj.GetComponent<T>() : null;
            } else
            {
                asset = bundle.LoadAsset<T>(assetName);
            }      
        }
        else
        {
            throw new UnityException(string.Format("AssetBundle {0} isn't loaded", assetBundle));
        }

        // A missing asset only logs an error and returns null, so callers must check the result.
        if(asset == null)
        {
            Debug.LogErrorFormat("[AssetController] Failed to load {0} from {1}", assetName, assetBundle);
        }

        return asset;
    }

	IEnumerator RoutinePreloadAssetBundles(string pathRoot, System.Action<bool> onComplete)
	{
        for (int i = 0, l = kPreloadAssetBundles.Length; i < l; ++i)
        {
            string assetBundleName = kPreloadAssetBundles[i];

			// Load uncompressed bundles from StreamingAssets
			string path = Path.Combine(pathRoot, assetBundleName);
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
  
            yield return request;
            
            // A bundle that fails is logged and skipped, not retried.
            if (request.isDone && request.assetBundle != null)
            {
                _loadedBundles.Add(assetBundleName, request.assetBundle);
            }
            else
            {
                Debug.LogErrorFormat("Failed to load AssetBundle {0}", assetBundleName);
            }
        }

        // One failed bundle leaves the count short, for example 1 of 2, so the callback gets false
        // and IsLoaded stays false.
        if (_loadedBundles.Count == kPreloadAssetBundles.Length)
        {
            IsLoaded = true;

            if (onComplete != null)
                onComplete(true);
        }
        else
        {
            if (onComplete != null)
                onComplete(false);
        }
	}
}
