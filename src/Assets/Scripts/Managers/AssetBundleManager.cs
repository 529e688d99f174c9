using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Loads the asset bundles shipped under StreamingAssets/AssetBundles/<bundleName> through WWW, requests their assets
// and instantiates them; Destroy unloads the bundle of an instance it made, unless parentDestroy is false.
public class AssetBundleManager : MonoBehaviour {
	public static AssetBundleManager inst;

	private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
	private List<string> loading = new List<string>();
	private Dictionary<string, Object> assets = new Dictionary<string, Object>();
	private Dictionary<Transform, string> instances = new Dictionary<Transform, string>();

	void Awake() {
		inst = this;
		DontDestroyOnLoad(gameObject);
	}

	public void LoadAssetBundleAsync(string bundleName, bool showLoader = true, float myAsyncLoadingPercent = 1) {
		if (bundles.ContainsKey(bundleName) || loading.Contains(bundleName))
			return;
		Utils.LogWarning("AssetBundleManager:LoadAssetBundleAsync() " + bundleName + " showLoader:" + showLoader + " percent:" + myAsyncLoadingPercent);
		loading.Add(bundleName);
		StartCoroutine(LoadBundle(bundleName));
	}

	private IEnumerator LoadBundle(string bundleName) {
		WWW www = new WWW(Application.streamingAssetsPath + "/AssetBundles/" + bundleName + ".xml");
		while (!www.isDone)
			yield return 0;
		loading.Remove(bundleName);
		if (www.error != null) {
			Utils.LogError("AssetBundleManager:LoadBundle() " + bundleName + " ERROR:" + www.error);
			yield break;
		}
		bundles[bundleName] = www.assetBundle;
	}

	public bool IsAssetBundleLoaded(string bundleName) {
		return bundles.ContainsKey(bundleName);
	}

	public void RequestAssetAsync(string bundleName, string assetName) {
		string key = bundleName + ":" + assetName;
		if (!assets.ContainsKey(key) || assets[key] == null) {
			assets[key] = bundles[bundleName].Load(assetName);
			if (assets[key] == null)
				Utils.LogError("AssetBundleManager:RequestAssetAsync() no asset " + assetName + " in " + bundleName);
		}
	}

	public bool IsRequestedAssetReady(string bundleName, string assetName) {
		Object asset;
		return assets.TryGetValue(bundleName + ":" + assetName, out asset) && asset != null;
	}

	public Transform Instantiate(string bundleName, string assetName, bool parentTransform = true) {
		Transform t = ((GameObject)Object.Instantiate(assets[bundleName + ":" + assetName])).transform;
		t.name = assetName;
		if (parentTransform)
			t.parent = transform;
		instances[t] = bundleName;
		return t;
	}

	public bool Destroy(Transform t, bool parentDestroy = true) {
		string bundleName;
		if (t == null || !instances.TryGetValue(t, out bundleName))
			return false;
		instances.Remove(t);
		Object.Destroy(t.gameObject);
		if (parentDestroy && bundles.ContainsKey(bundleName) && !instances.ContainsValue(bundleName)) {
			bundles[bundleName].Unload(false);
			bundles.Remove(bundleName);
			List<string> keys = new List<string>(assets.Keys);
			foreach (string key in keys)
				if (key.StartsWith(bundleName + ":"))
					assets.Remove(key);
		}
		return true;
	}
}
