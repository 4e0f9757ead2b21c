using System.Collections;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Cloud DB Controller: loads one bundle at a time (the page screenshot
// bundles) and hands on its main asset
//////////////////////////////////////////////////////////////////////

public class CloudDBController : MonoBehaviour
{
	private static CloudDBController _instance;

	private WWW loader;
	private AssetBundle bundle;

	public static CloudDBController instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("CloudDBController");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<CloudDBController>();
			}
			return _instance;
		}
	}

	// Starts loading the bundle at the path under the bundle base path; false if one is still loading.
	public bool LoadLesson(string path)
	{
		if (loader != null && !loader.isDone)
		{
			return false;
		}
		clearData();
		loader = new WWW(AppController.m_sBundleBasePath + path);
		return true;
	}

	public bool IsLoaderDone()
	{
		return loader == null || loader.isDone;
	}

	public Object GetAssetBundle()
	{
		if (loader == null || !string.IsNullOrEmpty(loader.error))
		{
			return null;
		}
		if (bundle == null)
		{
			bundle = loader.assetBundle;
		}
		if (bundle == null)
		{
			return null;
		}
		Object main = bundle.mainAsset;
		if (main == null)
		{
			Object[] assets = bundle.LoadAllAssets();
			main = assets.Length > 0 ? assets[0] : null;
		}
		return main;
	}

	public void clearData()
	{
		if (bundle != null)
		{
			bundle.Unload(false);
			bundle = null;
		}
		if (loader != null)
		{
			loader.Dispose();
			loader = null;
		}
	}
}
