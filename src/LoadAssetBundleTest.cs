/*
 * Loads asset bundles from StreamingAssets/AssetBundles into memory and keeps each one in a
 * per-component cache under its lowercased name. Awake uses this to load the "test" bundle and
 * places its "AssetBundleObject" asset under _child.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class LoadAssetBundleTest : MonoBehaviour
{
    [SerializeField]
    private GameObject _child;

    private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

    private void OnDestroy()
    {
        foreach (var loaded in _loadedBundles.Values)
        {
            if (loaded != null)
            {
                loaded.Unload(false);
            }
        }
        _loadedBundles.Clear();
    }

    private void Awake()
    {
        var b = GetAssetBundle("test");
        Instantiate(b.LoadAsset("AssetBundleObject"), _child.transform);
    }
    
    /// <summary>
    /// Names are lowercased before lookup, so "Test" and "test" use the same cache entry. With
    /// requireCached set, a cache miss returns null and the disk is not read. A bundle that fails
    /// to load is logged and not cached, so the next call tries the file again.
    /// </summary>
    public AssetBundle GetAssetBundle(string bundleName, bool requireCached = false)
    {
        bundleName = bundleName.ToLower();
        if (_loadedBundles.ContainsKey(bundleName)) {
            return _loadedBundles[bundleName];
        }
        
        if (requireCached) {
            return null;
        }
        
        AssetBundle bundle = AssetBundle.LoadFromMemory(LoadBytesFromFile(Application.streamingAssetsPath + "/AssetBundles/" + bundleName));
        
        if (bundle == null)
        {
            Debug.LogError("Bundle " + bundleName + " was null");
            return null;
        }
        
        _loadedBundles[bundleName] = bundle;
        return bundle;
    }
    
    private static byte[] LoadBytesFromFile(string pathName)
    {
        // Reads the whole file into memory and throws if the file is missing.
        return File.ReadAllBytes(pathName);
        
    }
}
