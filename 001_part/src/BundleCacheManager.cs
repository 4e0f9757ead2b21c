/*
 * Loads course content into Unity on demand and caches the asset bundles it downloads, one
 * persistent instance per scene. Chapters are filled from the current package XML, screenshots
 * come through CloudDBController, and page and master page prefabs are read from lesson bundles
 * held in cache_Lesson under their URL. Batch loaders share loadLock, so only one batch of
 * chapters, screenshots or pages runs at a time. Single page and master page loads share
 * pageCacheLock and block navigation while they run. Each result is announced through LoadedEvent
 * with a BundleCacheEventArgs whose type tells listeners what arrived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml;
using System.Diagnostics;

/// <summary>
/// Payload of LoadedEvent; each constructor fixes type, and only the fields that fit that type are
/// set.
/// </summary>
public class BundleCacheEventArgs:EventArgs {
	public enum CacheType {
		Chapter,
		ChapterCover,
		Lesson,
		Page,
		SidePage,
		ScreenShot,
		ExternalScene,
		MasterPage
	}

	public CacheType type;
	public Page Page;
	public Chapter Chapter;
	public Lesson Lesson;

	public UnityEngine.Object asset;

	/// <summary>
	/// Chapter cover result: asset holds the cover texture, or missingCover when the cover bundle
	/// is unusable.
	/// </summary>
	public BundleCacheEventArgs(Chapter chapter, UnityEngine.Object _asset) {
		type = CacheType.ChapterCover;
		this.Chapter = chapter;
		this.asset = _asset;
	}

	/// <summary>
	/// Screenshot result: asset is the texture handed back by CloudDBController for the page.
	/// </summary>
	public BundleCacheEventArgs(Page page, UnityEngine.Object _asset) {
		type = CacheType.ScreenShot;
		this.Page = page;
		this.asset = _asset;
	}

	/// <summary>
	/// Sent once a chapter's XML content has been parsed into its lessons and pages.
	/// </summary>
	public BundleCacheEventArgs(Chapter chapter) {
		type = CacheType.Chapter;
		this.Chapter = chapter;
	}

	/// <summary>
	/// Example: a page of type MASTER_PAGE with sidePage false gives MasterPage, any other type
	/// gives Page, and sidePage true gives SidePage whatever the page type.
	/// </summary>
	public BundleCacheEventArgs(Page page, bool sidePage = false) {
		if(!sidePage) {
			type = (page.Type != Page.PageType.MASTER_PAGE) ? CacheType.Page : CacheType.MasterPage;
		} else {
			type=CacheType.SidePage;
		}
		this.Page = page;
	}

}

public class BundleCacheManager : MonoBehaviour {
	private const bool DebugProfile = false;

	private static BundleCacheManager _instance;
	/// <summary>
	/// Found lazily with FindObjectOfType on first use and kept; stays null, with a warning on each
	/// call, while no instance exists in the scene.
	/// </summary>
	public static BundleCacheManager instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(BundleCacheManager)) as BundleCacheManager;
				if(_instance==null) {
					UnifyDebugger.LogWarning("BundleCacheManager not found in the scene. YOU MUST provide one!!");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Cleared when a chapter load finishes or gives up on its cover.
	/// </summary>
	public bool loadChapterLock { get; private set; }

	/// <summary>
	/// Backing delegate of LoadedEvent; every raise below is wrapped in a try/catch, so a handler
	/// that throws is logged and loading still goes on.
	/// </summary>
	private System.EventHandler<BundleCacheEventArgs> LoadedEventInvoker;
	public event System.EventHandler<BundleCacheEventArgs> LoadedEvent {
		add { LoadedEventInvoker += value; }
		remove { LoadedEventInvoker -= value; }
	}

	/// <summary>
	/// Sent to listeners in place of a chapter cover that could not be read.
	/// </summary>
	public Texture missingCover;
	public Texture missingScreenShot;
	public GameObject loadingBar;
	public Sprite spinner;

	private WWW cache_Chapter;
	private WWW cache_ChapterCovers;
	private WWW cache_ExternalScene;
	/// <summary>
	/// Lesson and side page bundles keyed by full bundle URL; the master page loader keys by the
	/// URL without the base path. A bundle stays loaded until FreePageBundle or FreeLessonsCache
	/// unloads it.
	/// </summary>
	private Dictionary<string, AssetBundle> cache_Lesson;
	private Dictionary<string, AssetBundle> cache_ScreenShot;

	private Stopwatch stopWatch;

	/// <summary>
	/// Shared by LoadChaptersCoroutine, LoadScreenShotsCoroutine and LoadPagesCoroutine: each waits
	/// frame by frame until it is clear, then holds it for its whole batch.
	/// </summary>
	private bool loadLock;
	private bool screenShotCacheLock;
	private int pageLoadingQtd, pageLoadedQtd;
	/// <summary>
	/// Shared by LoadPageCoroutine and LoadMasterPageCoroutine so only one page bundle load runs at
	/// a time.
	/// </summary>
	private bool pageCacheLock;
	private GameObject solnonexManager;

	void Start() {
		UnifyDebugger.Log ("BundleCacheManager.Start()");

		loadChapterLock = false;
		// The dictionaries are created before the singleton check, so even a duplicate about to be
		// destroyed has them.
		cache_Lesson = new Dictionary<string,AssetBundle>();
		cache_ScreenShot = new Dictionary<string, AssetBundle>();

		stopWatch = new Stopwatch();

		#region singleton
		// A second manager in a later scene finds the first through instance and destroys its own
		// GameObject, keeping a single survivor across scene loads.
		if(instance != this) {
			Destroy(this.gameObject);
			return;
		}
		
		solnonexManager = GameObject.Find ("SOLNONEX_Manager");
		DontDestroyOnLoad(this.gameObject);
		#endregion
	}

#region load repositories

	public void LoadChapters(List<Chapter> chapterlist) {
		StartCoroutine(LoadChaptersCoroutine(chapterlist));
	}
	
	/// <summary>
	/// Chapters already preloaded are skipped; the list is cleared when the batch ends, so the
	/// caller's list is emptied.
	/// </summary>
	private IEnumerator LoadChaptersCoroutine(List<Chapter> chapterlist) {
		while(loadLock == true) {
			yield return new WaitForEndOfFrame();
		}
		loadLock = true;

		foreach(var chapter in chapterlist) {
			if(!chapter.isChapterPreLoad) {
				yield return StartCoroutine(LoadChapterCoroutine(chapter));

			}
		}
		loadLock = false;
		chapterlist.Clear ();
	}
	
	/// <summary>
	/// Finds the chapter's XML by package and chapter prefix, builds its lessons, pages and
	/// summaries, marks it preloaded and raises the Chapter event. Then it raises a ChapterCover
	/// event with missingCover when the shared cover bundle is missing, failed or empty.
	/// </summary>
	private IEnumerator LoadChapterCoroutine(Chapter chapter) {
		if(chapter.isChapterPreLoad) {
			yield break;
		}

		HierarchyNode chapterNode = chapter.chapterNode;
		if(chapterNode == null) {
			UnifyDebugger.LogError("HierarchyNode for old Chapter not found");
			yield break;
		}
		
		// The package XML comes from AppController, indexed by the current package prefix.
		XmlDocument pkgDoc = AppController.instance.pkgXmlDocs[AppController.CurrentPackage.data.prefix];
		if(pkgDoc == null) {
			UnifyDebugger.LogError("Could not find Package XML: " + AppController.CurrentPackage.data.prefix);
			yield break;
		}

		XmlNodeList chapterNodes = pkgDoc.GetElementsByTagName("Chapter");
		// Only Chapter elements with children count, so a chapter listed with no content falls
		// through to the log below and is skipped.
		XmlNode chapterXmlNode = chapterNodes.Cast<XmlNode>().Where(c=>c.HasChildNodes).Where(c=>c.Attributes["prefix"].Value==chapterNode.data.prefix).FirstOrDefault();
		if(chapterXmlNode == null) {
			UnifyDebugger.Log("Chapter without Content found, ignoring");
			yield break;
		}

		XmlNodeList contentNodes = chapterXmlNode.ChildNodes;
		ParserPages(chapter, contentNodes);

		chapter.transform.gameObject.SetActive(true);
		SummaryIndex si = chapter.transform.GetComponentInChildren<SummaryIndex>();
		if(si) {si.CreateSummary(chapter);}
		
		// Set after parsing, so a chapter that fails before this point is tried again on the next
		// LoadChapters call.
		chapter.isChapterPreLoad = true;

		try {
			if(LoadedEventInvoker != null) {
				LoadedEventInvoker(this, new BundleCacheEventArgs(chapter));
			}
		} catch(Exception e) {
			UnifyDebugger.LogException(e);
		}
		
		chapter.transform.gameObject.SetActive(true);

		// The cover WWW is shared by all chapters.
		if(cache_ChapterCovers==null || !string.IsNullOrEmpty(cache_ChapterCovers.error) || cache_ChapterCovers.assetBundle==null) {
			chapter.transform.gameObject.SetActive(true);
			UnifyDebugger.LogWarning("Error Loading Cover for Chapter [" + chapter.Location + "]");
			try {
				if(LoadedEventInvoker != null) {
					LoadedEventInvoker(this, new BundleCacheEventArgs(chapter, missingCover));
				}
			} catch(Exception e) {
				UnifyDebugger.LogException(e);
			}
			
			loadChapterLock = false;
			yield break;
		}

		loadChapterLock = false;
	}
	
	/// <summary>
	/// Each child of the chapter XML is a lesson matched by its prefix attribute; unmatched lessons
	/// are logged and skipped.
	/// </summary>
	private void ParserPages(Chapter chapter, XmlNodeList lessonNodes) {
		foreach(XmlNode lessonNode in lessonNodes) {
			Lesson lesson = chapter.GetLessonByUnit(lessonNode.Attributes["prefix"].Value);
			if(lesson == null) {
				UnifyDebugger.LogError("Inconsistency between NotebookHeader.xml and ChapterHeader.xml in Lesson -> "+lessonNode.Attributes["prefix"].Value);
				continue;
			}
			
			//Lesson Pages
			XmlNodeList vpageNodes = lessonNode.SelectNodes("./Page");
			
			foreach(XmlNode vpageNode in vpageNodes) {
				// int.Parse throws on a missing or non-numeric id, ending the parse of this
				// chapter.
				int index = int.Parse(vpageNode.Attributes["id"].Value);
				//Page locked
				if(index<=0) {
					continue;
				}
				//Page normal
				XmlNode sidepageNode = vpageNode.SelectSingleNode("./SidePage");
				bool hasS = (sidepageNode!=null);
				string ss = string.Empty;
				bool hasHP=false;
				string sExternalScene = string.Empty;
				string sCurricularItem = string.Empty;
				// A page with <SidePage> gets its horizontal page, which LoadPageCoroutine loads
				// after the vertical page.
				Page page = new Page(index, lesson, hasS, ss, hasHP, sExternalScene, null);
				
				// Each Summary/Item becomes a Summary on the lesson, pointing back at this page,
				// with its depth parsed as an integer.
				XmlNodeList summaryNodes = vpageNode.SelectNodes("Summary");
				foreach(XmlNode summaryNode in summaryNodes) {
					foreach(XmlNode item in summaryNode.SelectNodes("Item")) {
						if(item != null) {
							Summary summary = new Summary();
							summary.title = item.Attributes["title"].Value;
							summary.depth = int.Parse(item.Attributes["depth"].Value);
							summary.guid = item.Attributes["guid"].Value;
							summary.page = page;
							lesson.AddSummary(summary);
						}
					}
				}
				// The page is added after its summaries.
				lesson.AddPage(page);
			}
		}
	}

#endregion

	public void LoadScreenShots(List<Page> pagelist) {
		StartCoroutine(LoadScreenShotsCoroutine(pagelist));
	}

	/// <summary>
	/// Screenshots are loaded one at a time; iterating a ToArray copy means changes to pagelist
	/// during the yields do not disturb the loop, and the finally releases loadLock even if the
	/// coroutine is stopped.
	/// </summary>
	private IEnumerator LoadScreenShotsCoroutine(List<Page> pagelist) {
		while(loadLock == true) {
			yield return new WaitForEndOfFrame();
		}
		loadLock = true;
		screenShotCacheLock = false;
		
		try {
			foreach(Page page in pagelist.ToArray()) {
				screenShotCacheLock = true;
				yield return StartCoroutine(LoadScreenShotCoroutine(page));
			}

			pagelist.Clear ();
		} finally {
			loadLock = false;
		}

		UnifyDebugger.Log ("FINISHED SCREENSHOT CACHING.");
	}
	
	private IEnumerator LoadScreenShotCoroutine(Page page) {
		AssetBundle asset = null;
		UnityEngine.Object pageLoaded;
		
		// Only pages whose thumbnail key is not already in cache_ScreenShot are downloaded;
		// CloudDBController is given the path relative to the bundle base.
		if(!cache_ScreenShot.TryGetValue(AppController.m_sBundleBasePath+page.Path + "_Thumb.unity3d", out asset)) {
			stopWatch.Reset();
			stopWatch.Start();
			
			// A false return means the download did not start, so the page is skipped with no
			// event.
			if(!CloudDBController.instance.LoadLesson(page.Path + "_Thumb.unity3d")) {
				stopWatch.Stop();

				UnifyDebugger.LogError("Error while loading scree shot -> "+page.Path);
				UnifyDebugger.LogAssert("Error while loading scree shot -> "+page.Path);
				yield break;
			}
			stopWatch.Stop();
			
			// profile this loop
			stopWatch.Reset();
			stopWatch.Start();
			
			// Polled once per frame until CloudDBController reports the download finished.
			while(!CloudDBController.instance.IsLoaderDone()) {
				yield return new WaitForEndOfFrame();
			}
			
			stopWatch.Stop();
		}
		
		// No yield sits in this block, as C# does not allow yield return inside a try that has a
		// catch.
		try {
			stopWatch.Reset();
			stopWatch.Start();

			pageLoaded = CloudDBController.instance.GetAssetBundle();

			stopWatch.Stop();
			stopWatch.Reset();
			stopWatch.Start();
			
			if(LoadedEventInvoker != null) {
				// The cast throws if the loaded object is not a Texture; the catch logs it and the
				// page is left without a screenshot event.
				LoadedEventInvoker(this, new BundleCacheEventArgs(page, (Texture)pageLoaded));
			}
			
			stopWatch.Stop();
		} catch(Exception e) {
			UnifyDebugger.LogException(new Exception("BundleCacheManager LoadScreenShotCoroutine()"));
			UnifyDebugger.LogError(e.ToString());
		} finally {
			// Loader data is cleared on every path, ready for the next page.
			CloudDBController.instance.clearData();

			screenShotCacheLock = false;
		}
	}

	public void LoadPages(List<Page> pagelist) {
		StartCoroutine(LoadPagesCoroutine(pagelist));
	}
	
	private IEnumerator LoadPagesCoroutine(List<Page> pagelist) {
		while(loadLock == true) {
			yield return new WaitForEndOfFrame();
		}
		loadLock = true;
		
		try {
			foreach(Page page in pagelist) {
				// Stops the batch early if loadLock has been cleared while it ran.
				if(loadLock == false) {
					break;
				}
				
				yield return StartCoroutine(LoadPageCoroutine(page));
			}
			
			pagelist.Clear ();
		} finally {
			loadLock = false;
		}
	}
	
	/// <summary>
	/// Fraction of pages loaded so far, 0 when nothing is counted; example: 3 loaded of 4 gives
	/// 0.75.
	/// </summary>
	public float PageLoadProgress() {
		if(pageLoadingQtd == 0) {return 0f;}
		
		return (((float)pageLoadedQtd) / ((float)pageLoadingQtd));
	}
	
	public void ResetPageLoadProgress() {
		pageLoadingQtd = pageLoadedQtd = 0;
	}

	/// <summary>
	/// Loads the vertical page prefab PageV from the lesson bundle, then, for pages with a
	/// horizontal page and no external scene, the prefab Assets/PageHTemp.prefab from the side
	/// bundle. Each exit after the lock is taken clears pageCacheLock and unblocks navigation.
	/// </summary>
	private IEnumerator LoadPageCoroutine(Page page) {
		if(page.isPageEntirelyLoaded) {
			yield break;
		}

		// Master pages and other non-PAGE types go through LoadMasterPageCoroutine instead.
		if(page.Type != Page.PageType.PAGE) {
			yield break;
		}

		while(pageCacheLock) {
			yield return new WaitForEndOfFrame();
		}

		pageCacheLock = true;
		// Navigation stays blocked until this load ends.
		LockNavigation(true);
		
		AssetBundle asset = null;
		WWW lessonLoader = null;

		string pageUrl = "PageV";
		// Double slashes are collapsed; example: path "L1//P3" gives base path + "L1/P3.unity3d".
		string bundleUrl = AppController.m_sBundleBasePath + page.Path.Replace("//", "/") + ".unity3d";
		
		//Main Lesson
		//Check if Loaded the entire lesson
		if(!cache_Lesson.TryGetValue(bundleUrl, out asset)) {
			// The bundle is downloaded only when its URL is not cached; a cached bundle is reused
			// for every page that maps to the same file.
			stopWatch.Reset();
			stopWatch.Start();
			
			lessonLoader = new WWW(bundleUrl);
			yield return lessonLoader;

			stopWatch.Stop();

			while(!lessonLoader.isDone) {
				yield return new WaitForEndOfFrame();
			}

			if(!string.IsNullOrEmpty(lessonLoader.error))
			{
				UnifyDebugger.LogError("LessonLoaderWWW failed with error: " + lessonLoader.error);
			}

			stopWatch.Reset();
			stopWatch.Start();
			
			asset = lessonLoader.assetBundle;
			UnifyDebugger.Log ("AssetBundle == null : " + (asset == null));

			stopWatch.Stop();
			
			// A bundle without PageV is unloaded and not cached, so a later call downloads it
			// again.
			if(asset == null || !asset.Contains(pageUrl)) {
				UnifyDebugger.LogWarning("Asset Failed: Page [" + pageUrl + "] not found in -> " + bundleUrl);

				if(asset != null) {
					asset.Unload(true);
				}

				lessonLoader.Dispose();
				lessonLoader = null;
				
				pageCacheLock = false;
				LockNavigation(false);
				yield break;
			}
			
			// Cached only once the bundle is known to hold PageV.
			cache_Lesson.Add(bundleUrl, asset);
		}
		
		// load the asset from asset bundle
		stopWatch.Reset();
		// The asset load is awaited frame by frame before the result is read.
		stopWatch.Start();
		
		AssetBundleRequest request = asset.LoadAssetAsync<GameObject>(pageUrl);

		while(!request.isDone) {
			yield return new WaitForEndOfFrame();
		}
		
		stopWatch.Stop();
		
		stopWatch.Reset();
		stopWatch.Start();
		
		GameObject pageLoaded = request.asset as GameObject;

		stopWatch.Stop();
		
		//Main Page
		page.PagePrefab = pageLoaded != null ? pageLoaded.transform : null;
		
		// Cleared so a stale horizontal prefab is never paired with a new vertical one.
		page.SidePagePrefab = null;
		
		// Here the bundle may already sit in cache_Lesson; it is unloaded but its entry is left in
		// place.
		if(page.PagePrefab == null) {
			UnifyDebugger.LogWarning("Asset Failed: Vertical Page [" + page.PageNum + "] not Found in ->" + bundleUrl);
			
			//KILL THIS CACHE
			if(asset != null) {
				asset.Unload(true);
			}

			if(lessonLoader != null) {
				lessonLoader.Dispose();
			}
			lessonLoader = null;
			
			pageCacheLock = false;
			LockNavigation(false);
			yield break;
		}

		// Listeners get the Page (or MasterPage) event as soon as the vertical prefab is ready.
		try {
			if(LoadedEventInvoker != null) {
				LoadedEventInvoker(this, new BundleCacheEventArgs(page));
			}
		} catch(Exception e) {
			UnifyDebugger.LogException(e);
		}
		
		if(lessonLoader != null) {
			lessonLoader.Dispose();
		}
		
		lessonLoader = null;
		
		if(!page.hasHPage || page.hasExternalScene) {
			//Released unused resources
			page.PageAssetBundle = null;
			// Done for pages with no horizontal page or with an external scene, which
			// OpenExternalSceneBundle handles.
			pageCacheLock = false;
			LockNavigation(false);
			yield break;
		}
		
		//Horizontal Page Prefab
		pageUrl = "Assets/PageHTemp.prefab";
		// The side bundle is the page path plus "s.unity3d", without the double slash collapse
		// used above.
		bundleUrl = AppController.m_sBundleBasePath + page.Path + "s.unity3d";
		
		if(!cache_Lesson.TryGetValue(bundleUrl, out asset)) {
			lessonLoader = new WWW(bundleUrl);
			yield return lessonLoader;

			if(!string.IsNullOrEmpty(lessonLoader.error) || lessonLoader.assetBundle == null)
			{
				UnifyDebugger.LogError("Error while loading side page (" + bundleUrl + "): " + lessonLoader.error);
				lessonLoader.Dispose();
				lessonLoader = null;
				
				pageCacheLock = false;
				LockNavigation(false);
				yield break;
			}
			
			asset = lessonLoader.assetBundle;
			if(asset == null || !asset.Contains(pageUrl)) {
				UnifyDebugger.LogWarning("Asset Failed: HPage [" + pageUrl + "] not found in ->" + bundleUrl);
				lessonLoader.Dispose();
				lessonLoader = null;
				asset.Unload(true);
				pageCacheLock = false;
				LockNavigation(false);
				yield break;
			}
			
			cache_Lesson.Add(bundleUrl, asset);
		}
		
		// Reached both after a fresh download and from a cached side bundle.
		request = asset.LoadAssetAsync<GameObject>(pageUrl);

		yield return request;
		
		pageLoaded = request.asset as GameObject;
		page.SidePagePrefab = pageLoaded != null ? pageLoaded.transform : null;
		
		if(page.SidePagePrefab == null) {
			UnifyDebugger.LogWarning("Asset Failed: Horizontal Page" + page.PageNum + "] not found in ->" + bundleUrl);
			pageCacheLock = false;
			LockNavigation(false);
			yield break;
		}
		
		// Kept on the page so FreePageBundle can unload the side bundle along with the main one.
		page.PageAssetBundle = asset;
		if(lessonLoader != null) {
			lessonLoader.Dispose();
		}
		lessonLoader = null;
				
		// The SidePage event is raised only once both prefabs are set.
		try {
			if(LoadedEventInvoker != null) {
				LoadedEventInvoker(this, new BundleCacheEventArgs(page, true));
			}
		} catch(Exception e) {
			UnifyDebugger.LogException(e);
		}
		
		LockNavigation(false);
		pageCacheLock = false;
	}

	/// <summary>
	/// Blocking also hides the SOLNONEX_Manager object. The object is looked up again if the reference
	/// was lost, for example after a scene change.
	/// </summary>
	private void LockNavigation(bool _lock) {
		// Blocks or allows AppController opening a location.
		AppController.instance.BlockOpenLocation = _lock;

		if(solnonexManager == null) {
			solnonexManager = GameObject.Find ("SOLNONEX_Manager");
		}
		solnonexManager.SetActive(!_lock);
	}

	/// <summary>
	/// Loads PageH from the master page bundle, prepares the MASTER_BG subtree on the loaded prefab
	/// itself, then instantiates it under masterRoot as the current master page. Changes made
	/// before Instantiate are made to the prefab, so the instance and later instances inherit them.
	/// </summary>
	public IEnumerator LoadMasterPageCoroutine(Page pageToLoad, GameObject masterRoot) {
		// A master page already placed, such as one handed on to a chapter of the same name, stays.
		if(pageToLoad.PageTransform != null) {
			yield break;
		}

		while(pageCacheLock) {
			yield return new WaitForEndOfFrame();
		}

		pageCacheLock = true;
		LockNavigation(true);

		string pageUrl = "PageH";
		// The cache key has no base path; example: masterPagePath "M//A_Thumb" gives key
		// "M/A.unity3d", downloaded from base path + "M/A.unity3d".
		string bundleUrl = pageToLoad.masterPagePath.Replace("_Thumb", "").Replace("//", "/") + ".unity3d";
		
		AssetBundle asset = null;
		WWW lessonLoader = null;
		AssetBundleRequest request;
		
		//Main Lesson
		//Check if Loaded the entire lesson
		if(!cache_Lesson.TryGetValue(bundleUrl, out asset)) {
			// Logged when the bundle is not yet cached and must be downloaded.
			UnifyDebugger.Log ("Asset not found for: [" + pageUrl + "] in bundle -> " + bundleUrl);

			lessonLoader = new WWW(AppController.m_sBundleBasePath + bundleUrl);
			yield return lessonLoader;

			asset = lessonLoader.assetBundle;

			// A bundle without PageH is unloaded, not cached, and the load ends with locks
			// released.
			if(asset == null || !asset.Contains(pageUrl)) {
				UnifyDebugger.LogWarning("Asset Failed: Page [" + pageUrl + "] not found in -> " + bundleUrl);

				if(asset != null) {
					asset.Unload(true);
				}

				lessonLoader.Dispose();
				lessonLoader = null;
				
				pageCacheLock = false;
				LockNavigation(false);
				yield break;
			}
			
			cache_Lesson.Add(bundleUrl, asset);
		}
		
		// load the asset from asset bundle
		request = asset.LoadAssetAsync<GameObject>(pageUrl);
		// The asset load is awaited frame by frame before the result is read.
		while(!request.isDone) {
			yield return new WaitForEndOfFrame();
		}

		GameObject pageLoaded = request.asset as GameObject;
		
		//Main Page
		pageToLoad.PagePrefab = pageLoaded != null ? pageLoaded.transform : null;
		
		// Without the prefab, the bundle is unloaded and the locks are released.
		if(pageToLoad.PagePrefab == null) {
			UnifyDebugger.LogWarning("Asset Failed: Vertical Page [" + pageToLoad.PageNum + "] not Found in ->" + bundleUrl);
			
			//KILL THIS CACHE
			if(asset != null) {
				asset.Unload(true);
			}
			
			if(lessonLoader != null) {
				lessonLoader.Dispose();
			}
			lessonLoader = null;
			
			pageCacheLock = false;
			LockNavigation(false);
			yield break;
		}
		
		try {
			if(LoadedEventInvoker != null) {
				LoadedEventInvoker(this, new BundleCacheEventArgs(pageToLoad));
			}
		} catch(Exception e) {
			UnifyDebugger.LogException(e);
		}
		
		if(lessonLoader != null) {
			lessonLoader.Dispose();
		}
		lessonLoader = null;

		// The MASTER_BG child is looked up on the loaded prefab.
		Transform trMaster = pageToLoad.PagePrefab.Find ("MASTER_BG");

		UnifyDebugger.Log ("Master BG Here -> " + trMaster.gameObject.name + ". Active ? -> " + trMaster.gameObject.activeInHierarchy);

		Transform trParent=trMaster;

		// MASTER_BG is moved to the origin with unit scale while it is prepared; only its position
		// is restored afterwards.
		Vector3 originalPosition = trParent.transform.localPosition;
		trParent.localPosition = Vector3.zero;
		trParent.localScale = Vector3.one;

		// The first Camera found under the prefab supplies both the mainCamera for master
		// behaviours and the layer for colliders and cameras.
		Camera mainCam = pageToLoad.PagePrefab.GetComponentInChildren<Camera>();

		int layer = mainCam.gameObject.layer;

		// Every MasterPageBehaviour, inactive ones included, gets that camera.
		MasterPageBehaviour[] mbs = trParent.gameObject.GetComponentsInChildren<MasterPageBehaviour>(true);
		for (int i=0; i<mbs.Length; i+=1) {
			MasterPageBehaviour m = mbs [i];
			UnifyDebugger.LogWarning ("GET MASTERBEHAVIOR -> "+m.gameObject.name + " mainCam -> " + (mainCam!=null));
			m.mainCamera=mainCam;
		}

		// Collects the same behaviours again to switch on their image, tween, audio, puzzle and
		// click components.
		MasterPageBehaviour[] eles = trParent.gameObject.GetComponentsInChildren<MasterPageBehaviour>(true);
		for(int i=0;i<eles.Length; i+=1) {
			MasterPageBehaviour p = eles[i]; 

			//For stop simulatenously audio and image animations
			UnityEngine.UI.Image img = p.gameObject.GetComponentInChildren<UnityEngine.UI.Image>(true);
			// The image and its tween are enabled, then the tween's OnDisable is called; the audio
			// handler below is enabled and stopped.
			if(img != null) {
				img.enabled=true;
				vp_TweenCanvasGroup tcg = img.GetComponent<vp_TweenCanvasGroup>();
				if(tcg != null) {
					tcg.enabled = true;
					tcg.OnDisable ();
				}
			}		
			
			AudioElementHandler aeh = p.gameObject.GetComponentInChildren<AudioElementHandler>(true);
			if(aeh != null) {
				aeh.enabled = true;
				aeh.Stop ();
			}

			PuzzleQuiz pq = p.gameObject.GetComponentInChildren<PuzzleQuiz>(true);
			if(pq != null) {
				pq.enabled = true;
			}

			ClickElement ce = p.gameObject.GetComponentInChildren<ClickElement>(true);
			if(ce != null) {
				ce.enabled = true;
			}
		}
		
		// Colliders are enabled and moved to the camera's layer so input reaches them.
		Collider[] cs = trParent.gameObject.GetComponentsInChildren<Collider>(true);
		for(int i=0; i<cs.Length; i+=1) {
			Collider c = cs[i];
			c.enabled=true;
			c.gameObject.SetLayer(layer);
		}

		UnifyDebugger.LogWarning ("SET LAYER -> "+cs.Length);

		// Cameras inside MASTER_BG are moved to the same layer, then deactivated and disabled.
		Camera[] cams = trParent.gameObject.GetComponentsInChildren<Camera>(true);
		for(int i=0;i<cams.Length; i+=1) {
			Camera cm = cams[i]; 
			UnifyDebugger.LogError ("SET LAYER -> "+cm.gameObject.name);
			cm.gameObject.SetLayer(layer);
			cm.gameObject.SetActive(false);
			cm.enabled = false;
		}
		
		// Restores the position saved before preparation; the unit scale is kept.
		trParent.localPosition = originalPosition;

		// The master page is placed under the master root and becomes the current one, in place of
		// a different one that was current.
		if(AppController.CurrentMasterPage != null && AppController.CurrentMasterPage != pageToLoad) {
			// The previous master is unloaded only when it is a different page, so reloading the
			// current one does not unload it.
			AppController.CurrentMasterPage.Unload(false);
		}
		pageToLoad.PageTransform = Instantiate(pageToLoad.PagePrefab, masterRoot.transform) as Transform;
		AppController.CurrentMasterPage = pageToLoad;
		
		pageCacheLock = false;
		LockNavigation(false);
	}

	/// <summary>
	/// Download progress of the external scene bundle, 0 when none is held.
	/// </summary>
	public float GetExternalSceneBundleProgress() {
		if(cache_ExternalScene != null) {
			return cache_ExternalScene.progress;
		}
		return 0f;
	}

	/// <summary>
	/// Replaces any held external scene bundle with base path + page path + "s.unity3d", kept alive
	/// in cache_ExternalScene rather than cache_Lesson.
	/// </summary>
	public IEnumerator OpenExternalSceneBundle(Page page) {
		string bundleUrl = AppController.m_sBundleBasePath + page.Path + "s.unity3d";

		UnloadExternalScene();
		
		cache_ExternalScene = new WWW(bundleUrl);
		yield return cache_ExternalScene;

		// A download without a usable bundle is released at once and the page is left unchanged.
		AssetBundle asset = cache_ExternalScene.assetBundle;
		
		if(asset == null) {
			UnloadExternalScene();
			UnifyDebugger.LogWarning("External Scene Bundle Failed: Scene name [" + page.ExternalSceneName + "] has no bundle in ->" + bundleUrl);
			yield break;
		}
		
		// Set only after the bundle loads.
		page.isSidePage = true;
	}

	/// <summary>
	/// Unload(true) also destroys objects already loaded from the bundle; the WWW is then disposed
	/// and the field cleared, so a second call does nothing.
	/// </summary>
	public void UnloadExternalScene() {
		if(cache_ExternalScene != null) {
			if(cache_ExternalScene.assetBundle != null) {
				cache_ExternalScene.assetBundle.Unload(true);
			}

			cache_ExternalScene.Dispose();
			cache_ExternalScene = null;
		}
	}

	/// <summary>
	/// Does nothing unless the page's main bundle URL is in cache_Lesson; Unload(true) also
	/// destroys the prefabs loaded from it.
	/// </summary>
	public void FreePageBundle(Page page) {
		string bundleUrl = AppController.m_sBundleBasePath + page.Path + ".unity3d";
		AssetBundle asset;

		if(cache_Lesson.TryGetValue(bundleUrl, out asset)) {
			UnifyDebugger.Log("Unloading page " + page.Location + "[" + page.Index + "][asset=" + (asset != null) + "]");

			if(asset != null) {
				asset.Unload(true);
			}

			// The side bundle key is derived from the main one; example: base path +
			// "L1/P3.unity3d" gives base path + "L1/P3s.unity3d".
			if(page.PageAssetBundle != null) {
				page.PageAssetBundle.Unload(true);
				cache_Lesson.Remove(bundleUrl.Replace(".unity3d", "s.unity3d"));
			}
			
			cache_Lesson.Remove(bundleUrl);
		}
	}

	/// <summary>
	/// Unloads every cached lesson bundle with its loaded objects and empties the cache; screenshot
	/// bundles go too only when freeScreenShot is true.
	/// </summary>
	public void FreeLessonsCache(bool freeScreenShot) {
		foreach(var pair in cache_Lesson) {
			//Force Unload objects in memory
			if(pair.Value != null) {
				pair.Value.Unload(true);
			}
		}

		cache_Lesson.Clear();

		if(freeScreenShot) {
			foreach(var tex in cache_ScreenShot.Values) {
				if(tex != null) {
					tex.Unload(true);
				}
			}
			cache_ScreenShot.Clear();
		}
	}

}
