/*
 * Loads asset bundles for menu templates and cover images and hands each one to the caller's
 * callback. A request either returns a cached bundle at once, or stores its callback in notifyMap
 * under the bundle path and queues an item. Update starts one download coroutine per frame.
 * ReadyCallback then caches the bundle if asked, evicting the oldest entry past the limit, and
 * removes and invokes the stored callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BundleManager : MonoBehaviour
{
    /// <summary>
    /// This is the upper bound on bundleCache. When a sixth cacheable bundle arrives, the entry
    /// with the smallest timeAdded is unloaded first.
    /// </summary>
    public static readonly int CacheMaxSize = 5;

    public delegate void AssetBundleRequestDelegate(AssetBundle bundle);
    private delegate void AssetBundleReadyCallback(BundleRequestItem item);

    private class BundleRequestItem
    {
        public string bundlePath;
        public AssetBundle bundle;
        /// <summary>
        /// Set only when the item enters bundleCache and never refreshed on a cache hit, so
        /// eviction is first-in first-out.
        /// </summary>
        public float timeAdded;
        public bool useCache;
    }

    Queue<BundleRequestItem> requestQueue;
    Dictionary<string, AssetBundleRequestDelegate> notifyMap;
    HashSet<BundleRequestItem> bundleCache;

    /// <summary>
    /// Looks the component up on AppController's object at every access; nothing is stored.
    /// </summary>
    public static BundleManager instance
    {
        get { return AppController.instance.GetComponent<BundleManager>(); }
    }

    public BundleManager()
    {
        this.notifyMap = new Dictionary<string, AssetBundleRequestDelegate>();
        this.requestQueue = new Queue<BundleRequestItem>();
        this.bundleCache = new HashSet<BundleRequestItem>();
    }

    public void Update()
    {
        // Only one item is dequeued per frame, but the coroutines run side by side, so several
        // downloads may be in flight at once.
        if (this.requestQueue.Count <= 0)
            return;

        BundleRequestItem item = this.requestQueue.Dequeue();
        StartCoroutine(this.DownloadBundle(item));
    }

    public void LoadAssetBundleForMenuTemplate(string templateName, AssetBundleRequestDelegate callback, bool useCache = true)
    {
        if (callback == null)
        {
            UnifyDebugger.Log("Requested loading from BundleManager without valid callback");
        }

        string bundlePath = AppController.m_sBuiltInBundleBasePath + "MenuTemplates/" + templateName + ".unity3d";

        var newItem = new BundleRequestItem();
        newItem.bundlePath = bundlePath;
        newItem.useCache = useCache;

        if (useCache)
        {
            // A linear scan comparing full paths. A hit calls back synchronously before this
            // method returns and queues nothing.
            var cachedItem = this.bundleCache.Where(b => 
            {
                return b.bundlePath == newItem.bundlePath; 
            }).FirstOrDefault();
            if (cachedItem != null) 
            {
                callback(cachedItem.bundle);
                return;
            }
        }

        // Dictionary.Add throws if the path is already pending, so only one request per path may
        // be outstanding at a time.
        this.notifyMap.Add(bundlePath, callback);
        this.requestQueue.Enqueue(newItem);
    }

    public void LoadAssetBundleForCoverImage(int depth, AssetBundleRequestDelegate callback, bool useCache = true)
    {
        if (callback == null)
        {
            UnifyDebugger.Log("Requested loading from BundleManager without valid callback");
        }

        // Example: depth 2 gives the base path followed by "ImagesBundle_2.unity3d".
        string bundlePath = AppController.m_sBuiltInBundleBasePath + "ImagesBundle_" + depth.ToString() + ".unity3d";

        var newItem = new BundleRequestItem();
        newItem.bundlePath = bundlePath;
        newItem.useCache = useCache;

        if (useCache)
        {
            var cachedItem = this.bundleCache.Where(b => 
            {
                return b.bundlePath == newItem.bundlePath; 
            }).FirstOrDefault();
            if (cachedItem != null) 
            {
                callback(cachedItem.bundle);
                return;
            }
        }

        this.notifyMap.Add(bundlePath, callback);
        this.requestQueue.Enqueue(newItem);
    }

    /// <summary>
    /// On a download error the item is dropped after logging, and its notifyMap entry with it, so
    /// the callback is never invoked and a later request for the path can try again.
    /// </summary>
    private IEnumerator DownloadBundle(BundleRequestItem item)
    {
        var www = new WWW(item.bundlePath);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            UnifyDebugger.LogError("Failed to download bundle: " + item.bundlePath);
            this.notifyMap.Remove(item.bundlePath);
            yield break;
        }

        item.bundle = www.assetBundle;
        this.ReadyCallback(item);
    }

    private void ReadyCallback(BundleRequestItem item)
    {
        if (item.bundle == null)
        {
            UnifyDebugger.LogError("Bundle was declared ready, but came null: " + item.bundlePath);
            return;
        }

        if (item.useCache)
        {
            // Example: items added at times 1 through 5 fill the cache, so the next cacheable
            // bundle unloads the one added at time 1 before it is added.
            if (this.bundleCache.Count >= BundleManager.CacheMaxSize)
            {
                var minTime = this.bundleCache.Min(i => i.timeAdded);
                var removeItem = this.bundleCache.Where(i => i.timeAdded == minTime).First();
                this.bundleCache.Remove(removeItem);
                // Unload(false) frees the bundle but keeps alive any assets already loaded from
                // it.
                this.ClearCacheItem(removeItem);
            }

            item.timeAdded = Time.realtimeSinceStartup;

            this.bundleCache.Add(item);
        }

        var callback = this.notifyMap[item.bundlePath];
        // Removed before the callback runs so the callback can request the same path again without
        // Add throwing.
        this.notifyMap.Remove(item.bundlePath);

        if (callback != null)
            callback(item.bundle);
    }

    public void ClearCache()
    {
        // All only visits the items here; the lambda returns true so every cached bundle is
        // unloaded before the set is cleared.
        this.bundleCache.All(i => 
        {
            this.ClearCacheItem(i);
            return true;
        });
        this.bundleCache.Clear();
    }

    private void ClearCacheItem(BundleRequestItem item)
    {
        if (item.bundle != null)
        {
            item.bundle.Unload(false);
        }
    }
}
