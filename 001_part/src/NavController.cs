/*
 * Drives page and chapter navigation in Unity by building a root container, placing chapter roots,
 * page prefabs, side pages and screenshot quads at offsets derived from the page dimensions and
 * each index, and keeping a sliding window of loaded chapters and pages around the current one.
 * Start wires the bundle cache and scroll events, then runs OpenPageCoroutine, which calls
 * LoadChapter and LoadPage to ask BundleCacheManager for assets. HandleCacheEvents then
 * instantiates whatever arrives and shows it or hides it. HandleScrollEvents turns finished drags
 * into AppController.OpenLocation calls for the neighbouring page or chapter. Update cancels hung
 * touches and handles double-tap zoom, orientation or forced side-page switches and arrow keys,
 * while the tween callbacks animate the orthographic camera and PageChange reports CLOSE, OPEN and
 * LOADED to subscribers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TouchScript;
using TouchScript.InputSources;

/// <summary>
/// Used as a scene singleton: the instance property finds the component on first read and OnDestroy
/// clears the cached reference only when it points at this object.
/// </summary>
public class NavController : MonoBehaviour
{

    /// <summary>
    /// Static events let listeners hear of creation and destruction without holding a reference;
    /// Start raises the first one and OnDestroy the second.
    /// </summary>
    public delegate void OnInstantiated();
    public static event OnInstantiated onInstantiatedEvent; 
    public static event OnInstantiated onDestroyedEvent; 

    public const float TTL2LOADPAGE = 0.7f;

    public bool useScreenShots = true;
    public bool useAutoRotation = true;

    /// <summary>
    /// LastTouchId, LastTouchTime and LastTouchPosition describe the first tap of a possible double
    /// tap; -10 is the value ClearLastTouchId restores, meaning no first tap is recorded.
    /// </summary>
    int LastTouchId = -10;
    float LastTouchTime;
    Vector2 LastTouchPosition;
    /// <summary>
    /// touchZeroId and touchZeroLastPosition track the first active touch so Update can tell when
    /// it has sat still for too long; -11 is the value written back after such a touch is
    /// cancelled.
    /// </summary>
    int touchZeroId = -11;
    Vector2 touchZeroLastPosition = Vector2.zero;
    /// <summary>
    /// Drag accumulated by the held first-tap touch in the non-zoomed branch; once it exceeds the
    /// tap radius the touch counts as a swipe rather than a tap.
    /// </summary>
    Vector2 touchDistanceMoved = Vector2.zero;
    /// <summary>
    /// Upper bound on the chapter window LoadChapter builds, counting the current chapter.
    /// </summary>
    public const int CHAPTER_BUFFER = 10;

    /// <summary>
    /// Set only by the instance getter, so hasInstance reports false until some code has read
    /// instance and the search found a component.
    /// </summary>
    static NavController _instance;
    public static bool hasInstance
    {
        get
        {
            return _instance != null;
        }
    }
    public static NavController instance
    {
        get
        {
            if(_instance == null)
                _instance = FindObjectOfType(typeof(NavController)) as NavController;
        
            return _instance;
        }
    }
    
    /// <summary>
    /// Chapter whose pages were last opened past its cover. OpenPageCoroutine sets it, and
    /// LoadChapter clears it when that chapter leaves the window. HandleScrollEvents compares it
    /// when moving from a cover to a summary page, to decide whether the lesson cache must be
    /// freed.
    /// </summary>
    public Chapter currentChapterLoaded {get; set;}
    
    public GameObject chapterRootPrefab;
    public GameObject masterRootPrefab;
    public GameObject summaryPrefab;
    public GameObject screenShotPrefab;
    public Texture loadingChapterMsg;

    /// <summary>
    /// Converts MasterData.DoubleTapZoomRadius, given in centimetres, into pixels together with
    /// Screen.dpi; for example a 1 cm radius at 150 dpi gives 1 * 0.393701 * 150, about 59 pixels.
    /// </summary>
    public const float CmToInch = 0.393701f;
    public const float InchToCm = 2.54f;
    /// <summary>
    /// World-space size of one page; it is also the step between neighbouring pages and chapters
    /// when their roots are placed.
    /// </summary>
    public static Vector2 pageDimensions {
        get {
            return MasterData.PageDimensions;
        }
    }
    public static Vector2 sidepageDimensions {
        get {
            return MasterData.SidePageDimensions;
        }
    }
    /// <summary>
    /// isVertical and isHorizontal each compare against one enum value, so both are false if the
    /// navigation direction is any other value.
    /// </summary>
    public static bool isVertical {
        get { return MasterData.MainNavigationDirectionEnum.Vertical == MasterData.MainNavigationDirection; }
    }
    public static bool isHorizontal {
        get { return MasterData.MainNavigationDirectionEnum.Horizontal == MasterData.MainNavigationDirection; }
    }
    public static bool is2DNavigation {
        get { return MasterData.NavigationStyleEnum.Nav_2D == MasterData.NavigationStyle; }
    }

    /// <summary>
    /// The null check covers the case of no subscribers, where invoking the event would throw.
    /// </summary>
    public static void OnInstantiatedEventTrigger()
    {
        if (onInstantiatedEvent != null)
            onInstantiatedEvent();
    }

    public static void OnDestroyedEventEventTrigger()
    {
        if (onDestroyedEvent != null)
            onDestroyedEvent();
    }
    
    /// <summary>
    /// Created by CreateMasterRoot. It parents every chapter root and holds the scroll position as
    /// currentChapterIndex and currentPageIndex, which HandleScrollEvents compares with
    /// AppController's current chapter and page.
    /// </summary>
    public PageMovementController masterRootContainer;
    /// <summary>
    /// Chapter index of the last OpenPageCoroutine run; the coroutine compares it with the new
    /// index to reset the previous chapter's cover.
    /// </summary>
    int currentChapterIndex;
    /// <summary>
    /// Hidden by OpenPageCoroutine when a different page is opened; a skipped summary page never
    /// becomes this value.
    /// </summary>
    Page lastPageOpened;
    BundleCacheManager bundleCache;
    /// <summary>
    /// loadedChapters and loadedPages are sliding windows rebuilt on every load; their previous
    /// contents are kept and diffed to find what to unload.
    /// </summary>
    List<Chapter> loadedChapters;
    List<Page> loadedPages;
    /// <summary>
    /// These quads are looked up under CameraRoot in Start and switched on only while a forced
    /// toggle shows the vertical page.
    /// </summary>
    GameObject m_LeftHideQuad;
    GameObject m_RightHideQuad;
    GameObject m_LoadingBackground;
    
    /// <summary>
    /// Snapshots of orientation and height taken in Start and after each rotation; Update reacts
    /// only when both differ from the current screen.
    /// </summary>
    ScreenOrientation lastScreenOrientation;
    int screenHeight;

    /// <summary>
    /// Moves LastTouchTime back by FlickMaxTime, so Time.time - LastTouchTime is at least
    /// FlickMaxTime and the next touch fails the double-tap window; with FlickMaxTime 0.3 at time 0
    /// the difference is 0.3, which is not below 0.3.
    /// </summary>
    public void PreventDoubleTap()
    {
        this.LastTouchTime = -MasterData.FlickMaxTime;
    }

    public void ClearLastTouchId()
    {
        this.LastTouchId = -10;
    }

    /// <summary>
    /// Overrides the inspector value: auto-rotation is on only when side pages are enabled and set
    /// to load by orientation.
    /// </summary>
    void Awake()
    {
        if(MasterData.SidePageEnabled && MasterData.AutoLoadSidePage == MasterData.AutoLoadSidePageEnum.Orientation) {
            useAutoRotation = true;
        }
        else {
            useAutoRotation = false;
        }
    }
    
    /// <summary>
    /// Order matters here: the master root must exist before its UserEvent can be subscribed.
    /// OpenPageCoroutine starts last because it relies on the buffers, the cache and the container
    /// set up above.
    /// </summary>
    void Start()
    {
        OnInstantiatedEventTrigger();
        // When there is no AppController none of the fields below are set, and OnDestroy skips its
        // unsubscribes under the same check.
        if(AppController.instance) // if not, we are in a vuforia trigger
        {
            bundleCache = BundleCacheManager.instance;
            bundleCache.LoadedEvent += HandleCacheEvents;

            AppController.instance.LocationOpen += HandleLocationOpenEvents;
            
            lastScreenOrientation = Screen.orientation;
            screenHeight = Screen.height;
            
            GameObject cameraRoot = GameObject.FindGameObjectWithTag("CameraRoot");
            MeshRenderer[] renderers = cameraRoot.GetComponentsInChildren<MeshRenderer>(true);
            
            // TUIO input is switched on or off to match MasterData.UseTuio when such a component
            // exists in the scene.
            TuioInput tuioInput = UnityEngine.Object.FindObjectOfType<TuioInput>();
            if (tuioInput) {
                tuioInput.enabled = MasterData.UseTuio;
            }
            
            // Matches by exact name among all MeshRenderers under CameraRoot, inactive ones
            // included, and FirstOrDefault takes the first match; the three SetActive calls below
            // expect every match to exist.
            m_LeftHideQuad = renderers.Select(r=>r.gameObject).Where(r=>r.gameObject.name == "LeftHideQuad").FirstOrDefault();
            m_RightHideQuad = renderers.Select(r=>r.gameObject).Where(r=>r.gameObject.name == "RightHideQuad").FirstOrDefault();
            m_LoadingBackground = renderers.Select(r=>r.gameObject).Where(r=>r.gameObject.name == "Background").FirstOrDefault();
            m_LeftHideQuad.SetActive(false);
            m_RightHideQuad.SetActive(false);
            m_LoadingBackground.SetActive(true);
            
            // The page window is the larger of PageCacheSize and ScreenshotCacheSize when
            // screenshots are on; for example 5 and 9 give 9. LoadPage applies the same rule, so
            // this capacity fits its window.
            int cacheSize = MasterData.PageCacheSize;
            if (MasterData.ScreenshotsEnabled && MasterData.PageCacheSize < MasterData.ScreenshotCacheSize) {
                cacheSize = MasterData.ScreenshotCacheSize;
            }
            
            // Only the capacity is set here; both lists start empty.
            this.loadedPages = new List<Page>(cacheSize);
            this.loadedChapters = new List<Chapter>(CHAPTER_BUFFER);
            this.CreateMasterRoot();
            masterRootContainer.UserEvent += HandleScrollEvents;
            
            StartCoroutine(OpenPageCoroutine());
        }
    }
    
    void HandleLocationOpenEvents(object sender, LocationOpenEventArgs e)
    {
    }

    /// <summary>
    /// Page whose screenshot is on screen and whose full page should load after ScreenshotDuration;
    /// it is scheduled by name through Invoke.
    /// </summary>
    Page pageToLoadFromScreenShot;
    
    /// <summary>
    /// Runs through Invoke after the screenshot delay. It asks the cache for the full page only if
    /// the user is still on the same page and that page's vertical content is not loaded, and it
    /// clears the pending page in every case.
    /// </summary>
    void LoadPageFromScreenShot()
    {
        Page currentPage = AppController.CurrentPage;
        if(pageToLoadFromScreenShot == currentPage && !currentPage.isVPageLoaded)
        {
            var pages = new List<Page>(1);
            pages.Add(currentPage);
            bundleCache.LoadPages(pages);
        }
        pageToLoadFromScreenShot = null;
    }
    
    /// <summary>
    /// True from a Touched scroll event until Completed or Canceled; while it is set, cache events
    /// do not jump the view to the current page or show or hide it.
    /// </summary>
    bool isScrolling;
    float touchZeroTimer = 0f;
    const float touchZeroTimerLimit = 3f;
    /// <summary>
    /// Runs its sections in a fixed order: hung-touch check, which runs even without a current
    /// page, then the desktop Space toggle, double-tap zoom, rotation handling and keyboard
    /// navigation.
    /// </summary>
    void Update()
    {
        // The timer grows only while the first touch keeps the same id and exactly the same
        // position. Any movement or a new id restarts it, so a touch frozen for more than 3
        // seconds is cancelled and the tracking values are reset.
        if(TouchManager.Instance.TouchesCount > 0)
        {
            if(TouchManager.Instance.Touches[0].Id == touchZeroId 
                && touchZeroLastPosition == TouchManager.Instance.Touches[0].Position)
            {
                touchZeroTimer += Time.deltaTime;
            }
            else
            {
                touchZeroTimer = 0f;
                touchZeroId = TouchManager.Instance.Touches[0].Id;
                touchZeroLastPosition = TouchManager.Instance.Touches[0].Position;
            }
            if(touchZeroTimer > touchZeroTimerLimit)
            {
                UnifyDebugger.Log("Canceling Hanged Touch");
                TouchManager.Instance.CancelTouch(touchZeroId);
                touchZeroTimer = 0f;
                touchZeroId = -11;
                this.touchZeroLastPosition = Vector2.zero;
            }
        }
        
        bool forceRotation = false;
        // Every section below reads AppController.CurrentPage.
        if(AppController.CurrentPage == null)
            return;
        // On the editor, web player and Windows, Space toggles a page that has a side page between
        // its vertical and horizontal views, but only once the vertical view is loaded. If the
        // current page has no side page while forceHorizontal is still set, the view is forced
        // back to vertical.
        if( Application.isEditor || 
            Application.isWebPlayer || 
            Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if(AppController.CurrentPage.hasHPage) {
                if(Input.GetKeyDown(KeyCode.Space)) 
                {
                    if(AppController.CurrentPage.isVPageLoaded) {
                        // force page change
                        forceRotation = true;
                        forceHorizontal = !AppController.CurrentPage.isSidePage;
                    }
                }
            } else {
                if(forceHorizontal) 
                {
                    // force page change
                    forceRotation = true;
                    forceHorizontal = false;
                }
            }
        }
        
        // While zoomed, a double tap resets the zoom. The second tap must come within FlickMaxTime
        // of the first, carry a new touch id and land within the tap radius in pixels, with 150
        // dpi assumed when Screen.dpi reports 0.
        if( MasterData.UsesZoom 
            && PageZoomBehaviour.instance.IsZoomActive)
        {
            if(TouchManager.Instance.TouchesCount == 1)
            {
                // After a second tap in this branch only LastTouchId changes, and LastTouchTime
                // keeps the first tap's time.
                if(Time.time - LastTouchTime < MasterData.FlickMaxTime && TouchManager.Instance.Touches[0].Id != LastTouchId)
                {
                    UnifyDebugger.Log("A");
                    Vector2 distMoved = LastTouchPosition - TouchManager.Instance.Touches[0].Position;
                    float distance = distMoved.magnitude;
                    if(distance < MasterData.DoubleTapZoomRadius * CmToInch * (Screen.dpi != 0 ? Screen.dpi : 150f))
                    {
                        PageZoomBehaviour.instance.resetZoom();
                        try{
                            // CancelTouches stops the page from also treating the tap as a drag; a
                            // page with no PageMovementBehaviour throws here, and the catch ends
                            // this frame's Update early.
                            AppController.CurrentPage.PageTransform.GetComponentInChildren<PageMovementBehaviour>().CancelTouches();
                        }
                        catch(System.NullReferenceException){ return;}
                    }
                    LastTouchId = TouchManager.Instance.Touches[0].Id;
                    
                }
                else if(TouchManager.Instance.Touches[0].Id != LastTouchId)
                {
                    LastTouchTime =  Time.time;
                    LastTouchId = TouchManager.Instance.Touches[0].Id;
                    LastTouchPosition = TouchManager.Instance.Touches[0].Position;
                }
            }

            // Escape resets zoom and closes the double-tap window, and it records any active touch
            // id so that touch is not later taken as a fresh first tap.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                PageZoomBehaviour.instance.resetZoom();
                LastTouchTime = -MasterData.FlickMaxTime;
                LastTouchId = TouchManager.Instance.TouchesCount > 0 ? TouchManager.Instance.Touches[0].Id : -10;
                try{
                    AppController.CurrentPage.PageTransform.GetComponentInChildren<PageMovementBehaviour>().CancelTouches();
                }
                catch(System.NullReferenceException){ return;}
            }
        }

        // NONZOOMED DOUBLE TAP TO ZOOM
        else if(MasterData.UsesZoom && MasterData.DoubleTapZoomIn)
        {
            // When not zoomed and double-tap zoom-in is enabled, a double tap within the radius
            // zooms in around the second tap's position.
            if(TouchManager.Instance.TouchesCount == 1)
            {
                if(Time.time - LastTouchTime < MasterData.FlickMaxTime && TouchManager.Instance.Touches[0].Id != LastTouchId)
                {
                    Vector2 distMoved = LastTouchPosition - TouchManager.Instance.Touches[0].Position;
                    float distance = distMoved.magnitude;
                    if(distance < MasterData.DoubleTapZoomRadius * CmToInch * (Screen.dpi != 0 ? Screen.dpi : 150f))
                    {
                        PageZoomBehaviour.instance.applyZoom(TouchManager.Instance.Touches[0].Position);
                        touchDistanceMoved = Vector2.zero;
                        UnifyDebugger.Log("B");
                        try{
                            AppController.CurrentPage.PageTransform.GetComponentInChildren<PageMovementBehaviour>().CancelTouches();
                        }
                        catch(System.NullReferenceException ex){ 
                            UnifyDebugger.Log("DoubleTap Exception "+ex);
                            return;
                        }
                    }
                    // Closing the window after the second tap keeps a third quick tap from pairing
                    // with it.
                    LastTouchTime = -MasterData.FlickMaxTime;
                    LastTouchId = TouchManager.Instance.Touches[0].Id;
                }
                else if(TouchManager.Instance.Touches[0].Id != LastTouchId)
                {
                    LastTouchTime =  Time.time;
                    LastTouchId = TouchManager.Instance.Touches[0].Id;
                    LastTouchPosition = TouchManager.Instance.Touches[0].Position;
                    touchDistanceMoved = Vector2.zero;
                }
                else
                {
                    // While the same touch is held, its frame-to-frame movement is summed. Past
                    // the radius it becomes a swipe, so both the stored id and the time window are
                    // cleared; at 160 dpi and a 1 cm radius the limit is about 63 pixels.
                    touchDistanceMoved += TouchManager.Instance.Touches[0].Position - TouchManager.Instance.Touches[0].PreviousPosition;
                    if(touchDistanceMoved.magnitude > MasterData.DoubleTapZoomRadius * CmToInch * (Screen.dpi != 0 ? Screen.dpi : 150f))
                    {
                        UnifyDebugger.Log("Touch is swipe, clearing touchId");
                        this.ClearLastTouchId();
                        this.PreventDoubleTap();
                        touchDistanceMoved = Vector2.zero;
                    }
                }
            }
        }
        
        // Entered either on a forced toggle, or when auto-rotation is on, both orientation and
        // height have changed, and an AppController exists.
        if(forceRotation || ( 
                (useAutoRotation && lastScreenOrientation != Screen.orientation && screenHeight != Screen.height) &&
                AppController.instance != null )) 
        {

            // Switching to vertical: raises CLOSE, sizes the camera to half of VerticalHeight,
            // shows the vertical view and closes any external scene. In portrait the else branch
            // below then raises OPEN.
            if (forceRotation&&!forceHorizontal || (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)) 
            {
                RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.CLOSE, AppController.CurrentPage);
                AppController.mainCameraInUse.orthographicSize = AppController.VerticalHeight * .5f;
                AppController.CurrentPage.Show(false);
                AppController.RefreshViewport(false);
                if(AppController.CurrentPage.hasExternalScene)
                {
                    UnifyDebugger.Log("Closing ExternalScene because crazy condition...");
                    AppController.CloseExternalScene();
                }
            }
            // Switching to horizontal needs a side page. It raises CLOSE, sizes the camera to half
            // of HorizontalHeight, shows the side view, raises OPEN and opens any external scene.
            // Landscape on a page without a side page only raises OPEN.
            if (AppController.CurrentPage.hasHPage
                && (forceRotation && forceHorizontal || (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)))
            {
                RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.CLOSE, AppController.CurrentPage);
                AppController.mainCameraInUse.orthographicSize = AppController.HorizontalHeight * .5f;
                AppController.CurrentPage.Show(true);
                AppController.RefreshViewport(false);
                RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.OPEN, AppController.CurrentPage);
                if(AppController.CurrentPage.hasExternalScene)
                {
                    AppController.OpenExternalScene();
                }
            }
            else
            {
                RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.OPEN, AppController.CurrentPage);
            }
           
            // A forced toggle then overrides the camera size with half the page or side-page
            // height, and it shows the hide quads only for the vertical view.
            if(forceRotation) 
            {
                AppController.mainCameraInUse.orthographicSize = !forceHorizontal ? pageDimensions.y * .5f : sidepageDimensions.y * .5f;
                AppController.RefreshViewport(false);
                m_LeftHideQuad.SetActive(!forceHorizontal);
                m_RightHideQuad.SetActive(!forceHorizontal);
            }
            
            // Updating the snapshots keeps the same rotation from being handled again on the next
            // frame.
            lastScreenOrientation = Screen.orientation;
            screenHeight = Screen.height;
            // Passes world units per pixel on each axis. Twice the orthographic size is the
            // visible world height, and times aspect it is the width; for example size 5, aspect
            // 0.5625 and width 1080 give 10 * 0.5625 / 1080, about 0.0052.
            SolnonexDragNDrop.SetScaleScreenCorrection (AppController.mainCameraInUse.orthographicSize * 2 * AppController.mainCameraInUse.aspect / Screen.width, AppController.mainCameraInUse.orthographicSize * 2 / Screen.height);
        }
        
        // Arrow keys along the main axis move between pages, and the cross-axis keys move between
        // chapters; with vertical navigation Up and Down change pages and Left and Right change
        // chapters.
        if(MasterData.KeyboardNavigationActive)
        {
            KeyCode pageGoBack;
            KeyCode pageGoForward;
            
            if(isVertical) {
                pageGoBack = KeyCode.UpArrow;
                pageGoForward = KeyCode.DownArrow;
            }
            else {
                pageGoBack = KeyCode.LeftArrow;
                pageGoForward = KeyCode.RightArrow;
            }
            if(Input.GetKeyDown(pageGoBack))
            {
                // The container is scrolled first, then the neighbour that becomes current is
                // shown so it is visible where the view lands.
                AppController.CurrentPage.PageBackground.PreviousPage();
                Page pre = AppController.CurrentPage.GetPrevPage();
                if(pre != null)
                    pre.Show();
            }
            if(Input.GetKeyDown(pageGoForward))
            {
                AppController.CurrentPage.PageBackground.NextPage();
                Page next = AppController.CurrentPage.GetNextPage();
                if(next != null)
                    next.Show();
            }

            if(isHorizontal) {
                pageGoBack = KeyCode.UpArrow;
                pageGoForward = KeyCode.DownArrow;
            }
            else {
                pageGoBack = KeyCode.LeftArrow;
                pageGoForward = KeyCode.RightArrow;
            }
            if(Input.GetKeyDown(pageGoBack))
            {
                // Chapter keys scroll the container and show the neighbouring chapter's cover.
                masterRootContainer.PreviousChapter();
                Chapter pre = AppController.CurrentChapter.data.chapter.GetPrevChapter();
                if(pre != null)
                    pre.CoverPage.Show();
                
            }
            if(Input.GetKeyDown(pageGoForward))
            {
                masterRootContainer.NextChapter();
                Chapter next = AppController.CurrentChapter.data.chapter.GetNextChapter();
                if(next != null)
                    next.CoverPage.Show();
            }
        }
    }
    
    /// <summary>
    /// Wraps the state and page in PageChangeEventArgs and invokes the handlers synchronously; with
    /// no subscribers nothing happens.
    /// </summary>
    public void RaisePageChangeEvent(PageChangeEventArgs.PageChangeState state, Page page)
    {
        PageChangeEventArgs pActionEvent = new PageChangeEventArgs(state, page);
        if (PageChangeInvoker != null)
            PageChangeInvoker(this, pActionEvent);
    }
    
    /// <summary>
    /// Explicit backing delegates let this class invoke the events directly, as HandleCacheEvents
    /// and OpenPageCoroutine do.
    /// </summary>
    private EventHandler<PageChangeEventArgs> PageChangeInvoker;
    private EventHandler<EventArgs> ChapterChangeInvoker;
    
    public event EventHandler<PageChangeEventArgs> PageChange
    {
        add { PageChangeInvoker += value; }
        remove { PageChangeInvoker -= value; }
    }
    public event EventHandler<EventArgs> ChapterChange
    {
        add { ChapterChangeInvoker += value; }
        remove { ChapterChangeInvoker -= value; }
    }
    /// <summary>
    /// Mirrors Start under the same AppController check, removing the three subscriptions and
    /// unloading the chapter window.
    /// </summary>
    void OnDestroy()
    {
        OnDestroyedEventEventTrigger();
        if(_instance == this)
            _instance = null;
        if(AppController.instance)
        {
            bundleCache.LoadedEvent -= HandleCacheEvents;
            AppController.instance.LocationOpen -= HandleLocationOpenEvents;
            masterRootContainer.UserEvent -= HandleScrollEvents;
            UnloadAllChapters();
        }
    }

    /// <summary>
    /// True while a Space toggle is showing the side view; Update flips it and reads it to pick the
    /// target view.
    /// </summary>
    bool forceHorizontal = false;

    /// <summary>
    /// Receives drag events from the master container. A touch shows the neighbours so they are
    /// visible while dragging. The end of a drag hides them again and opens whichever page or
    /// chapter the container has scrolled to.
    /// </summary>
    void HandleScrollEvents(object sender, UserEventArgs e)
    {
        if(AppController.CurrentPage == null)
        {
            UnifyDebugger.LogWarning("HandleScrollEvents() called with no AppController.CurrentPage");
            return; 
        }
        
        switch(e.type)
        {
            // Neighbouring pages and both neighbouring chapter covers are shown, and landscape
            // auto-rotation is locked for the duration of the drag.
            case UserEventType.Touched:
                
                Page prevS = AppController.CurrentPage.GetPrevPage();
                if(prevS != null) {
                    prevS.Show();
                }
                
                Page nextS = AppController.CurrentPage.GetNextPage();
                if(nextS != null) {
                    nextS.Show();
                }
                
                Chapter prevPage2S = AppController.CurrentChapter.data.chapter.GetPrevChapter();
                if(prevPage2S != null) {
                    prevPage2S.CoverPage.Show();
                }
                
                Chapter nextPage2S = AppController.CurrentChapter.data.chapter.GetNextChapter();
                if(nextPage2S != null) {
                    nextPage2S.CoverPage.Show();
                }
                
                isScrolling = true;
                if(useAutoRotation) 
                {
                    Screen.autorotateToLandscapeLeft = false;
                    Screen.autorotateToLandscapeRight = false;
                }
                break;
            // Landscape rotation comes back only for pages with a side page. Then the container's
            // indices are compared with AppController's to find a chapter change first, then a
            // page change.
            case UserEventType.Completed:
            case UserEventType.Canceled:
                
                isScrolling = false;
                if(useAutoRotation) 
                {
                    if(AppController.CurrentPage.hasHPage)
                    {
                        Screen.autorotateToLandscapeLeft = true;
                        Screen.autorotateToLandscapeRight = true;
                    }
                    else
                    {
                        Screen.autorotateToLandscapeLeft = false;
                        Screen.autorotateToLandscapeRight = false;
                    }
                }
                
                Page prev = AppController.CurrentPage.GetPrevPage();
                if(prev != null) {
                    prev.Hide();
                }
                
                Page next = AppController.CurrentPage.GetNextPage();
                if(next != null) {
                    next.Hide();
                }
                
                // A summary page at index 1 stays hidden when summaries are not shown, unless it
                // is itself the current page.
                if(AppController.CurrentPage.Index == 1
                    && AppController.CurrentPage.Type != Page.PageType.SUMMARY 
                    && MasterData.ShowSummaryPage == false) {
                    AppController.CurrentChapter.data.chapter.SummaryPage.Hide();
                }
                
                Chapter prevPage2 = AppController.CurrentChapter.data.chapter.GetPrevChapter();
                if(prevPage2 != null)
                    prevPage2.CoverPage.Hide();
                
                Chapter nextPage2 = AppController.CurrentChapter.data.chapter.GetNextChapter();
                if(nextPage2 != null)
                    nextPage2.CoverPage.Hide();
                
                Chapter chapterToLoad = AppController.CurrentChapter.data.chapter;
                // toGo is the container index minus the current index, for example 4 - 3 = 1,
                // which selects the next chapter. Moves of up to two steps are followed one link
                // at a time, and anything larger reopens the current chapter's cover instead.
                if(masterRootContainer.currentChapterIndex != chapterToLoad.Index) {
                    UnifyDebugger.Log("Chapter Changed "+masterRootContainer.currentChapterIndex);
                    
                    int toGo = masterRootContainer.currentChapterIndex - chapterToLoad.Index;
                    if(toGo == 0)
                        return;
                    if(toGo == 1)
                        chapterToLoad = chapterToLoad.GetNextChapter();
                    else if(toGo == 2)
                        chapterToLoad = chapterToLoad.GetNextChapter().GetNextChapter();
                    else if(toGo == -1)
                        chapterToLoad = chapterToLoad.GetPrevChapter();
                    else if(toGo == -2)
                        chapterToLoad = chapterToLoad.GetPrevChapter().GetPrevChapter();
                    else {
                        UnifyDebugger.LogError("Moved More Chapters at Time: "+toGo);
                        AppController.instance.OpenLocation(AppController.CurrentChapter.data.chapter.CoverPage.Location);
                        break;
                    }
                    
                    // A null here means the chain of neighbours ended before toGo steps.
                    if(chapterToLoad == null) {
                        UnifyDebugger.LogError("Error in Chapter HandleScrollEvents : "+toGo);
                        break;
                    }
                    
                    // The current page is hidden before OpenLocation replaces it, and landscape
                    // stays locked until the new chapter's page opens.
                    AppController.CurrentPage.Hide();
                    
                    AppController.instance.OpenLocation(chapterToLoad.CoverPage.Location);
                    UnifyDebugger.Log("CHAPTER Changed to Index ="+ chapterToLoad.Index);
                    
                    if(useAutoRotation) 
                    {
                        Screen.autorotateToLandscapeLeft = false;
                        Screen.autorotateToLandscapeRight = false;
                    }
                }
                else {
                    Page currentPageToCheck = AppController.CurrentPage;
                    // Same stepping as for chapters, for pages; when the indices already match
                    // nothing more is done.
                    int toGo = masterRootContainer.currentPageIndex - currentPageToCheck.Index;
                    if(toGo == 0)
                        return;
                    if(toGo == 1)
                        currentPageToCheck = AppController.CurrentPage.GetNextPage();
                    else if(toGo == 2)
                        currentPageToCheck = AppController.CurrentPage.GetNextPage().GetNextPage();
                    else if(toGo == -1)
                        currentPageToCheck = AppController.CurrentPage.GetPrevPage();
                    else if(toGo == -2)
                        currentPageToCheck = AppController.CurrentPage.GetPrevPage().GetPrevPage();
                    else {
                        UnifyDebugger.LogError("Moved More Page at Time: "+toGo);
                        AppController.instance.OpenLocation(AppController.CurrentChapter.data.chapter.CoverPage.Location);
                        break;
                    }
                    
                    if(currentPageToCheck == null) {
                        UnifyDebugger.LogError("Error in HandleScrollEvents : "+toGo);
                        break;
                    }
                    
                    // Moving from a cover to the summary of a chapter other than the loaded one
                    // frees the lesson cache and resets load progress. It also marks the old
                    // chapter as not loaded and resets its cover. Then it either starts the
                    // summary index loading or rebinds the old chapter's summary page at slot 1.
                    if(AppController.CurrentPage.Type == Page.PageType.COVER && currentPageToCheck.Type == Page.PageType.SUMMARY)
                    {
                        if((currentPageToCheck.Lesson.Chapter != currentChapterLoaded))
                        {
                            bundleCache.FreeLessonsCache(false);
                            bundleCache.ResetPageLoadProgress();
                            if(currentChapterLoaded != null)
                                currentChapterLoaded.isChapterLoaded = false; // turn OFF previous loaded chapter information
                            if(currentChapterLoaded != null && currentChapterLoaded.CoverPage != null && currentChapterLoaded.CoverPage.PageBackground != null && currentChapterLoaded.CoverPage.PageBackground.GetController() != null)
                                masterRootContainer.ResetChapter(currentChapterLoaded.Index); // STATIC COVER HACK
                            if(MasterData.ShowSummaryPage) {
                                SummaryIndex index = currentPageToCheck.PageTransform.GetComponent<SummaryIndex>();
                                if(index) {
                                    index.StartLoading(true);
                                }
                                else {
                                    UnifyDebugger.LogError("Missing Summary Index",currentPageToCheck.PageTransform);
                                }
                            } else if(currentChapterLoaded != null) {
                                currentChapterLoaded.SummaryPage.PageBackground.SetController(masterRootContainer,1,currentChapterLoaded.Index);
                            }
                        }
                    }
                    
                    // Visibility is swapped only when OpenLocation reports success, so a failed
                    // open leaves the old page shown.
                    if(AppController.instance.OpenLocation(currentPageToCheck.Location)) {
                        AppController.CurrentPage.Hide();
                        currentPageToCheck.Show();
                    }
                    else {
                        UnifyDebugger.LogWarning("HandleScrollEvents(): Fail to open page.Location " + currentPageToCheck.Location);
                    }
                    
                    // Logs when AppController and the container disagree after the move; nothing
                    // is corrected.
                    if(AppController.CurrentPage.Index != masterRootContainer.currentPageIndex) {
                        UnifyDebugger.LogWarning("CurrentPage.Index = "+ AppController.CurrentPage.Index +" masterRootContainer.currentIndex = "+masterRootContainer.currentPageIndex);
                    }
                }
                
                break;
        }
    }
    
    /// <summary>
    /// Called by BundleCacheManager as assets finish loading; each case instantiates or updates
    /// scene objects for the page or chapter carried in the event.
    /// </summary>
    void HandleCacheEvents(object sender, BundleCacheEventArgs e)
    {
        switch(e.type)
        {
        // Once a chapter's assets are in, its cover and summary pages start hidden.
        case BundleCacheEventArgs.CacheType.Chapter:
            e.Chapter.CoverPage.Hide();
            e.Chapter.SummaryPage.Hide();            
            break;
        // The texture goes onto the first renderer found under the cover, inactive ones included;
        // a cover with no renderer keeps its old texture.
        case BundleCacheEventArgs.CacheType.ChapterCover:
            Renderer[] renderers = e.Chapter.CoverPage.PageTransform.GetComponentsInChildren<Renderer>(true);
            if(renderers.Length > 0) {
                e.Chapter.coverTexture = e.asset as Texture;
                renderers[0].material.mainTexture = e.Chapter.coverTexture;
            }
            break;
            
        // A screenshot quad stands in for a page until the full page loads. For the current page,
        // any earlier scheduled load is cancelled and LoadPageFromScreenShot is rescheduled after
        // ScreenshotDuration.
        case BundleCacheEventArgs.CacheType.ScreenShot:
            if(!MasterData.ScreenshotsEnabled)
                break;
            InstantiateScreenShot(e.Page);
            if(e.asset) {
                e.Page.PageScreenShot.gameObject.GetComponent<Renderer>().material.mainTexture = e.asset as Texture;
            }
            
            if(AppController.CurrentPage == e.Page) {
                CancelInvoke("LoadPageFromScreenShot");
                Invoke("LoadPageFromScreenShot", MasterData.ScreenshotDuration);
                pageToLoadFromScreenShot = e.Page;
            }
            
            if(!isScrolling) {
                if(AppController.CurrentPage == e.Page) {
                    e.Page.PageBackground.JumpToMyself();
                    e.Page.Show();
                }
                else {
                    e.Page.Hide();
                }
            }
            
            break;
            
        // Instantiates the full page. When not scrolling, the current page also gets the view
        // jumped to it and is made the container's current segment. LOADED is raised for every
        // page, current or not.
        case BundleCacheEventArgs.CacheType.Page:
            InstantiatePage(e.Page);
            // Jump scroll
            if(!isScrolling) {
                if(AppController.CurrentPage == e.Page) {
                    e.Page.PageBackground.JumpToMyself();
                    masterRootContainer.SetCurrentSegment(e.Page.PageBackground);
                    e.Page.Show();
                }
                else {
                    e.Page.Hide();
                }
            }
            PageChangeEventArgs ev = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.LOADED, e.Page);
            if (PageChangeInvoker != null)
                PageChangeInvoker(this, ev);
            break;
            
        // Side pages are shown or hidden regardless of isScrolling.
        case BundleCacheEventArgs.CacheType.SidePage:
            InstantiateSidePage(e.Page);
            if(AppController.CurrentPage == e.Page) {
                e.Page.Show();
            }
            else {
                e.Page.Hide();
            }
            break;
        }
        
    }
    
    /// <summary>
    /// Does nothing once the full vertical page exists, and it loads the chapter window first if
    /// the page's chapter has no root yet. It reuses an existing quad or creates one sized to the
    /// page and offset by its index along the page axis: horizontal x = width * index, vertical y =
    /// -height * index, so height 10 and index 3 give y = -30.
    /// </summary>
    void InstantiateScreenShot(Page page)
    {
        if(page.isVPageLoaded)
            return;
        
        if(page.Lesson.Chapter.isChapterInstantiated == false) {
            LoadChapter(page.Lesson.Chapter);
        }
        
        PageMovementBehaviour pmb;
        
        Transform screenShot = page.PageScreenShot;
        if(screenShot) {
            pmb = screenShot.GetComponent<PageMovementBehaviour>();
        }
        else {
            screenShot = Instantiate(screenShotPrefab.transform,page.Lesson.Chapter.transform.position,Quaternion.identity) as Transform;
            screenShot.parent = page.Lesson.Chapter.transform;
            screenShot.name = "Page"+page.Index +"_"+page.Lesson.Unit+"_"+page.PageNum+"_SS";
            screenShot.localScale = new Vector3(pageDimensions.x,pageDimensions.y,1f);
            
            page.PageScreenShot = screenShot;
            pmb = screenShot.GetComponent<PageMovementBehaviour>();
            if(isHorizontal)
                screenShot.Translate(pageDimensions.x*page.Index,0,0);
            else
                screenShot.Translate(0,pageDimensions.y*page.Index*-1,0);
        }
            
        screenShot = page.SidePageScreenShot;
        // A side-page screenshot is created only once, for pages with a side page, and it starts
        // inactive.
        if(page.hasHPage && screenShot == null) 
        {
            screenShot = Instantiate(screenShotPrefab.transform,page.Lesson.Chapter.transform.position,Quaternion.identity) as Transform;
            screenShot.parent = page.Lesson.Chapter.transform;
            screenShot.name = "Page"+page.Index+"S_"+page.Lesson.Unit+"_"+page.PageNum+"_SS";
            screenShot.localScale = new Vector3(sidepageDimensions.x,sidepageDimensions.y,1f);
            
            page.SidePageScreenShot = screenShot;

            page.SidePageScreenShot.gameObject.SetActive(false);
            // Side page screenshots are offset along the same axis as the main screenshot and
            // the side page itself.
            if(isHorizontal)
                screenShot.Translate(pageDimensions.x*page.Index,0,0);
            else
                screenShot.Translate(0,pageDimensions.y*page.Index*-1,0);
        }
        // Binds the vertical screenshot to the container at the page's index and chapter, whether
        // the quad was reused or created.
        pmb.SetController(masterRootContainer, page.Index, page.Lesson.Chapter.Index);
    }

    /// <summary>
    /// Loads the chapter window if needed, then instantiates the page prefab under the chapter root
    /// at the same index offset screenshots use. The page background is bound to the container and
    /// scaled to the page dimensions; an already loaded page is left as is.
    /// </summary>
    void InstantiatePage(Page page)
    {
        if(page.Lesson.Chapter.isChapterInstantiated == false) {
            LoadChapter(page.Lesson.Chapter);
        }

        if(!page.isVPageLoaded)
        {
            Transform vPageRoot = Instantiate(page.PagePrefab,page.Lesson.Chapter.transform.position,Quaternion.identity) as Transform;
            vPageRoot.parent = page.Lesson.Chapter.transform;
            vPageRoot.name = "Page_i"+page.Index +"_u"+page.Lesson.Unit+"_n"+page.PageNum;
            page.PageTransform = vPageRoot;
            if(isHorizontal)
                vPageRoot.Translate(pageDimensions.x*page.Index,0,0);
            else
                vPageRoot.Translate(0,-pageDimensions.y*page.Index,0);
            page.PageBackground.SetController(masterRootContainer,page.Index,page.Lesson.Chapter.Index);
            page.PageBackground.transform.localScale = new Vector3(pageDimensions.x,pageDimensions.y,1f);
            UnifyDebugger.Log("VPage Instantiated "+page.Location +"["+ page.Index+"]");
        }
        else
        {
            UnifyDebugger.Log("Will not instantiate VPage because it was already done: "+page.Path);
        }
    }

    /// <summary>
    /// Runs only for pages with a side page and no external scene. When the side prefab has not
    /// arrived yet it returns and waits for a later SidePage event; once created, the side root
    /// stays inactive until a rotation shows it.
    /// </summary>
    void InstantiateSidePage(Page page)
    {
        if(page.hasHPage && !page.hasExternalScene)
        {
            if(!page.isHPageLoaded)
            {
                if(page.SidePagePrefab == null)
                {
                    UnifyDebugger.Log("Will not instantiate HPage because it was not loaded yet (this is ok, side pages are loaded after VPages)");
                    return;
                }
                Transform sideRoot = Instantiate(page.SidePagePrefab, page.Lesson.Chapter.transform.position, Quaternion.identity) as Transform;
                sideRoot.parent = page.Lesson.Chapter.transform;
                sideRoot.name = "Page"+page.Index+"S_"+page.Lesson.Unit+"_"+page.PageNum;
                page.SidePageTransform = sideRoot; 

                page.SidePageTransform.gameObject.SetActive(false);
                page.SidePageBackground.localScale = new Vector3(sidepageDimensions.x,sidepageDimensions.y,1f);

                if(isHorizontal)
                    sideRoot.Translate(pageDimensions.x*page.Index,0,0);
                else
                    sideRoot.Translate(0,pageDimensions.y*page.Index*-1,0);
                
                UnifyDebugger.Log("HPage Instantiated "+page.Location +"["+ page.Index+"]");
            }
            else
            {
                UnifyDebugger.Log("Will not instantiate HPage because it was already done: "+page.Path);
            }
        }
    }
    
    /// <summary>
    /// Creates a chapter root under the container and binds its cover at page slot 0. Slot 1 gets a
    /// loader quad when summaries are hidden, or the summary prefab otherwise. The root is then
    /// offset across the page axis by chapter index, left inactive, and registered with the
    /// container.
    /// </summary>
    void InstantiateChapter(Chapter chapter)
    {
        if(chapter.isChapterInstantiated == true)
        {
            return;
        }
        Transform t = Instantiate(chapterRootPrefab.transform) as Transform;
        t.parent =masterRootContainer.transform;
        t.localPosition = Vector3.zero;
        t.name = "Chapter"+chapter.Id;
        chapter.transform = t;
        PageMovementBehaviour pmbCurrentChapter = t.GetComponentInChildren<PageMovementBehaviour>();

        /*Cover*/
        if(pmbCurrentChapter == null)
        {
            UnifyDebugger.LogError("Missing Cover PageMovementBehaviour in Chapter Root Prefab", chapterRootPrefab);
        }
        else {
            pmbCurrentChapter.SetController(masterRootContainer,0,chapter.Index);
            PageMovementBehaviour spmbCurrentChapter = null;
            Transform t2 = null;
            
            // The loader quad shows loadingChapterMsg, sits one page step along the page axis and
            // one unit along z, and has its collider disabled.
            if(MasterData.ShowSummaryPage == false) {
                t2 = Instantiate(screenShotPrefab.transform,t.position,Quaternion.identity) as Transform;
                t2.parent = t;
                t2.name = "Loader";
                t2.localScale = new Vector3(pageDimensions.x,pageDimensions.y,1f);
                t2.GetComponent<Renderer>().material.mainTexture = loadingChapterMsg;
                
                spmbCurrentChapter = t2.GetComponent<PageMovementBehaviour>();
                if(spmbCurrentChapter == null) {
                    UnifyDebugger.LogError("Missing PageMovementBehaviour in Summary Loader", summaryPrefab);
                }
                else {
                    spmbCurrentChapter.SetController(masterRootContainer,1,chapter.Index);
                    spmbCurrentChapter.GetComponent<Collider>().enabled = false;
                }
                
                if(isHorizontal) {
                    t2.Translate(pageDimensions.x,0,1f);

                }
                else {
                    t2.Translate(0,pageDimensions.y*-1,1f);
                }
            } else if(summaryPrefab != null) {
                t2 = Instantiate(summaryPrefab.transform) as Transform;
                t2.parent = t.transform;
                
                if(isHorizontal) {
                    t2.Translate(pageDimensions.x,0,0);

                }
                else {
                    t2.Translate(0,pageDimensions.y*-1,0);
                }
                spmbCurrentChapter = t2.GetComponentInChildren<PageMovementBehaviour>();
                if(spmbCurrentChapter == null) {
                    UnifyDebugger.LogError("Missing PageMovementBehaviour in Summary Prefab", summaryPrefab);
                }
                spmbCurrentChapter.SetController(masterRootContainer,1,chapter.Index);
                // The summary's parent transform, not the prefab root, is what AddCoverPages
                // receives.
                t2 = spmbCurrentChapter.transform.parent ;
            }
            chapter.AddCoverPages(pmbCurrentChapter.transform.parent ,t2);
            
        }
        // Chapters are laid out across the page axis: with vertical pages a chapter sits at x =
        // width * index, and with horizontal pages at y = -height * index.
        Vector2 posToMove = Vector3.zero;
        if(isVertical) // vertical
        {
            posToMove.x = pageDimensions.x*chapter.Index;
        }
        else // horizontal
        {
            posToMove.y = pageDimensions.y*chapter.Index*-1;
        }
        t.Translate(posToMove);
        t.gameObject.SetActive(false);
        
        masterRootContainer.AddChapterTransform(t,chapter.Index);
        
        
    }

    /// <summary>
    /// Rebuilds the chapter window around chapter, alternating next on odd steps and previous on
    /// even steps, up to CHAPTER_BUFFER. With chapters c0, c1, c2 and c0 current, the steps add c1,
    /// find no previous, add c2, then stop once both ends are null, giving c0, c1, c2. When one end
    /// runs out, the other keeps filling the window.
    /// </summary>
    void LoadChapter(Chapter chapter)
    {
        List<Chapter> loadedChaptersOld = new List<Chapter>(loadedChapters);
        loadedChapters.Clear();
        loadedChapters.Add(chapter);

        Chapter next = chapter;
        Chapter prev = chapter;
        int i = 1;
        bool handleEven;

        while(loadedChapters.Count < CHAPTER_BUFFER)
        {
            handleEven = i%2==0;
            if(handleEven && prev != null)
            {
                prev = prev.GetPrevChapter();
                if(prev != null)
                    loadedChapters.Add(prev);
                else if(next == null)
                    break;
            }
            if( !handleEven && next != null)
            {
                next = next.GetNextChapter();
                if(next != null)
                    loadedChapters.Add(next);
                else if(prev == null)
                    break;
            }
            i++;
        }
        
        // Chapters in the old window but not the new one lose their container slot and are
        // unloaded. If one of them is currentChapterLoaded, its cover is reset and the lesson
        // cache and load progress are cleared.
        IEnumerable<Chapter> toUnload = loadedChaptersOld.Except(loadedChapters);
        foreach( Chapter chapterToUnload in toUnload)
        {
            masterRootContainer.RemoveChapterTransform(chapterToUnload.Index);
            chapterToUnload.Unload(true);
            if(chapterToUnload == currentChapterLoaded)
            {
                if(currentChapterLoaded != null && currentChapterLoaded.CoverPage != null && currentChapterLoaded.CoverPage.PageBackground != null && currentChapterLoaded.CoverPage.PageBackground.GetController() != null)
                    masterRootContainer.ResetChapter(currentChapterLoaded.Index); // STATIC COVER WORKAROUND
                currentChapterLoaded = null;
                bundleCache.FreeLessonsCache(false);
                bundleCache.ResetPageLoadProgress();
            }
        }
        // Roots are built only for chapters not yet preloaded, and InstantiateChapter also skips
        // chapters that already have a root.
        foreach(Chapter chapterToLoad in loadedChapters)
        {
            if(chapterToLoad.isChapterPreLoad == false)
            {
                InstantiateChapter(chapterToLoad);
            }
        }
        // A copy is passed so the cache's list is unaffected when loadedChapters is cleared on the
        // next call.
        bundleCache.LoadChapters(new List<Chapter>(loadedChapters));
    }
    
    /// <summary>
    /// Cover pages load nothing. Otherwise the chapter's master page is loaded and awaited, or the
    /// previous master page is unloaded. Then the page window is rebuilt, pages that left it are
    /// unloaded and their bundles freed, and screenshots or full pages are requested for the new
    /// window.
    /// </summary>
    IEnumerator LoadPage(Page page, bool zigzag)
    {
        
        if(page.Type == Page.PageType.COVER)
        {
            yield break;
        }

        if(AppController.CurrentChapter.data.chapter.masterPage != null)
        {
            yield return bundleCache.StartCoroutine(bundleCache.LoadMasterPageCoroutine(AppController.CurrentChapter.data.chapter.masterPage, masterRootContainer.gameObject));
        }
        else if(AppController.CurrentMasterPage != null) { // NO MASTER PAGE FOR CURRENT CHAPTER, trying to unload previous
            AppController.CurrentMasterPage.Unload(false);
        }
        List<Page> oldBuffer = new List<Page>(loadedPages);
        loadedPages.Clear();
        loadedPages.Add(page);
        
        int buffer_size = MasterData.PageCacheSize;
        if(MasterData.ScreenshotsEnabled && MasterData.PageCacheSize < MasterData.ScreenshotCacheSize) {
            buffer_size = MasterData.ScreenshotCacheSize;
        }
        
        Page next = page;
        Page prev = page;
        int i = 1;
        // With zigzag the window alternates next and previous pages like LoadChapter. Without it
        // only following pages are taken; for example a window of 3 from page 5 gives pages 5, 6
        // and 7, or fewer if the chapter ends.
        while(loadedPages.Count < buffer_size)
        {
            if(zigzag) {
                if(i%2==0 && prev != null)
                {
                    prev = prev.GetPrevPage();
                    if(prev != null)
                        loadedPages.Add(prev);
                    else if(next == null)
                        break;
                }
                if( i%2==1 && next != null)
                {
                    next = next.GetNextPage();
                    if(next != null)
                        loadedPages.Add(next);
                    else if(prev == null)
                        break;
                }
            }
            else {
                next = next.GetNextPage();
                if(next != null)
                    loadedPages.Add(next);
                else
                    break;
            }
            i++;
        }

        // ToList takes the set difference before any page is unloaded.
        List<Page> toUnload = oldBuffer.Except(loadedPages).ToList();
        foreach( Page pageToUnload in toUnload) {
            pageToUnload.Unload(true);
            bundleCache.FreePageBundle(pageToUnload);
        }

        if(MasterData.ScreenshotsEnabled)
        {
            bundleCache.LoadScreenShots(new List<Page>(loadedPages));
        }
        else
        {
            bundleCache.LoadPages(new List<Page>(loadedPages));
        }
        
        yield break;
    }

    /// <summary>
    /// Instantiates the master root prefab; without a PageMovementController the container stays
    /// null and only a warning is logged.
    /// </summary>
    void CreateMasterRoot()
    {
        GameObject root = Instantiate(masterRootPrefab) as GameObject;
        masterRootContainer = root.GetComponent<PageMovementController>();
        if(masterRootContainer == null)
        {
           UnifyDebugger.LogWarning("Missing PageMovementController in MasterRootPrefab!!!");
            return;
        }
    }
    
    /// <summary>
    /// Raises CLOSE for the page that is current before a new page is opened; nothing happens when
    /// there is no current page.
    /// </summary>
    public void OnPreOpenPage()
    {
        if (AppController.CurrentPage != null)
        {
            PageChangeEventArgs ev = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.CLOSE, AppController.CurrentPage);
            if (PageChangeInvoker != null)
                PageChangeInvoker(this, ev);
        }
    }
    
    /// <summary>
    /// Waits for the cache's chapter lock, reuses a compatible master page, loads the chapter
    /// window and waits for the chapter to preload. Then it loads the page window and waits for the
    /// page itself. It shows the page only if it is still current, and it ends by raising OPEN.
    /// </summary>
    public IEnumerator OpenPageCoroutine()
    {
        if(AppController.CurrentChapter == null || AppController.CurrentPage == null)
        {
            UnifyDebugger.LogWarning("OpenPageCoroutine(): AppController.CurrentChapter == null || AppController.CurrentPage == null");
            yield break;
        }
        int lastChapterIndex = currentChapterIndex;
        currentChapterIndex = AppController.CurrentChapter.data.chapter.Index;

        
        while(BundleCacheManager.instance.loadChapterLock){
            yield return new WaitForEndOfFrame();
        }
        // When the master page already loaded has the same name, it is rebound to the new chapter,
        // so LoadPage finds it on the chapter instead of unloading it.
        if(AppController.CurrentMasterPage != null && AppController.CurrentMasterPage.masterPageChapter.masterPageName == AppController.CurrentChapter.data.chapter.masterPageName)
        {
            AppController.CurrentMasterPage.masterPageChapter = AppController.CurrentChapter.data.chapter;
            AppController.CurrentChapter.data.chapter.masterPage = AppController.CurrentMasterPage;
        }
        LoadChapter(AppController.CurrentChapter.data.chapter);

        // Polls each frame until the chapter is preloaded, and gives up if AppController no longer
        // has a current chapter.
        while(!AppController.CurrentChapter.data.chapter.isChapterPreLoad) {
            yield return new WaitForEndOfFrame();
            if(AppController.CurrentChapter == null)
                yield break;
        }
        
        // Resets the previous chapter's cover in the container when the chapter changed since the
        // last run.
        if(currentChapterIndex != lastChapterIndex) {
            masterRootContainer.ResetChapter(lastChapterIndex); // STATIC COVER HACK
        }

        Page page = AppController.CurrentPage;
        // Index pages are not loaded here; they are handed back to OpenLocation.
        if(page.Type == Page.PageType.INDEX)
        {
            AppController.instance.OpenLocation(page.Location);
            yield break;
        }

        yield return StartCoroutine(LoadPage(page, true));
        
        // Polls with no time limit until the page's vertical content has been instantiated by
        // HandleCacheEvents.
        while(!page.isVPageLoaded) {
            yield return new WaitForEndOfFrame();
        }
        // The user may have moved on while loading; all visible changes apply only if this page is
        // still current.
        if(page == AppController.CurrentPage)
        {

                if(isScrolling == false)
                {
                    page.PageBackground.JumpToMyself();
                    page.Show();
                    if(page.isSidePage && page.hasExternalScene)
                    {
                        AppController.OpenExternalScene();
                    }
                    if (lastPageOpened != null && lastPageOpened != page)
                    {
                        
                        lastPageOpened.Hide();
                    }
                }
                // Opening any non-cover page marks its chapter as the loaded one.
                if(page.Type != Page.PageType.COVER)
                {
                    currentChapterLoaded = AppController.CurrentChapter.data.chapter;
                    currentChapterLoaded.isChapterLoaded = true;
                }
                // When summaries are hidden, a summary page immediately redirects to the next
                // page, and it is not recorded as lastPageOpened.
                if(page.Type == Page.PageType.SUMMARY && !MasterData.ShowSummaryPage) {
                    AppController.instance.OpenLocation(page.GetNextPage().Location);
                    yield break;
                }
                else {
                    lastPageOpened = page;
                }

                // Any earlier scheduled load is cancelled, so only the latest page's full load
                // fires after ScreenshotDuration.
                if(MasterData.ScreenshotsEnabled) {
                    
                    CancelInvoke("LoadPageFromScreenShot");
                    Invoke("LoadPageFromScreenShot", MasterData.ScreenshotDuration);
                pageToLoadFromScreenShot = page;
                    
                }
        
                // Landscape auto-rotation is allowed only for pages that have a side page.
                if(useAutoRotation) {
                    if(page.hasHPage && useAutoRotation)
                    {
                        Screen.autorotateToLandscapeLeft = true;
                        Screen.autorotateToLandscapeRight = true;
                    }
                    else
                    {
                        Screen.autorotateToLandscapeLeft = false;
                        Screen.autorotateToLandscapeRight = false;
                    }
                }
            
                PageChangeEventArgs ev = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.OPEN, page);
                if (PageChangeInvoker != null)
                    PageChangeInvoker(this, ev);
                
            
        }
        yield break;
    }

    /// <summary>
    /// iTween.ValueTo calls the named method on this GameObject with each interpolated value over
    /// 0.25 s. Here that shrinks or grows the camera to originalSize, then calls SetZoomInactive
    /// when done.
    /// </summary>
    public void ResetZoomTween(float originalSize)
    {
        Hashtable args;
        args = new Hashtable();
        args.Add("from", AppController.mainCameraInUse.orthographicSize);
        args.Add("to", originalSize );
        args.Add("time", .25f);
        args.Add("easetype", iTween.EaseType.easeOutCirc);
        args.Add("onupdate", "OrtoCameraSizeUpdate");
        args.Add("oncomplete", "SetZoomInactive");
        iTween.ValueTo(this.gameObject,args);
    }
    
    /// <summary>
    /// Stores the world point and the screen point it should stay under, then tweens the
    /// orthographic size through OrtoCameraSizePanUpdate.
    /// </summary>
    public void SetZoomPanningTween(float newSize, Vector3 initialWorldCoord, Vector2 initialScreenCoord)
    {
        this.AnchorWorldCoord = initialWorldCoord;
        this.InitialScreenCoord = initialScreenCoord;
        
        Hashtable args;
        args = new Hashtable();
        args.Add("from", AppController.mainCameraInUse.orthographicSize);
        args.Add("to", newSize );
        args.Add("time", .25f);
        args.Add("easetype", iTween.EaseType.easeOutCirc);
        args.Add("onupdate", "OrtoCameraSizePanUpdate");
        iTween.ValueTo(this.gameObject,args);
    }
    
    /// <summary>
    /// Tweens the camera's local position through OrtoCameraPanUpdate without changing its size.
    /// </summary>
    public void SetCameraPanTween(Vector3 position)
    {
        Vector3 currentPos = AppController.mainCameraInUse.transform.localPosition;
        Hashtable args;
        args = new Hashtable();
        args.Add("from", currentPos);
        args.Add("to", position );
        args.Add("time", .25f);
        args.Add("easetype", iTween.EaseType.easeOutCirc);
        args.Add("onupdate", "OrtoCameraPanUpdate");
        iTween.ValueTo(this.gameObject,args);
        
    }
    
    Vector3 AnchorWorldCoord;
    Vector2 InitialScreenCoord;
    
    /// <summary>
    /// Finds where the stored screen point now maps in the world and moves the camera back by that
    /// offset, keeping z, so the anchor stays under the same screen point. For example, if the
    /// anchor is at x 0 and the point now maps to x 1, the camera moves by -1 in x. The offset is
    /// measured before the new size is applied.
    /// </summary>
    public void OrtoCameraSizePanUpdate(float newValue)
    {
        Vector3 newWorldCoord = AppController.mainCameraInUse.ScreenToWorldPoint(this.InitialScreenCoord);
        Vector3 diff = newWorldCoord - this.AnchorWorldCoord;
        Vector3 newPan = AppController.mainCameraInUse.transform.localPosition - diff;
        newPan.z = AppController.mainCameraInUse.transform.localPosition.z;
        
        AppController.mainCameraInUse.orthographicSize = newValue;
        AppController.mainCameraInUse.transform.localPosition = newPan;
        
    }
    
    public void OrtoCameraSizeUpdate(float newValue)
    {
        AppController.mainCameraInUse.orthographicSize = newValue;
    }
    
    public void OrtoCameraPanUpdate(Vector3 newValue)
    {
        AppController.mainCameraInUse.transform.localPosition = newValue;
    }
    
    public void SetZoomInactive()
    {
        PageZoomBehaviour.instance.SetUnzoomed();
    }
    
    /// <summary>
    /// Unloads every chapter in the current window; the list itself is left as it is.
    /// </summary>
    public void UnloadAllChapters()
    {
        foreach(Chapter chapterToUnload in loadedChapters)
        {
            chapterToUnload.Unload(true);
        }
    }
}
