/*
 * Exposes app-wide actions and events to the SuperTrigger system from a BaseComponent that has no
 * collider, mesh or size of its own. Static methods tagged with SuperTriggerAction read or change
 * app state: login, device and app info, page navigation, location history and a full data reset.
 * actionsList maps prefixed names to the navigation and reset methods, plus one clear-data entry
 * for each package in the hierarchy. Start subscribes to location-open and page-change events.
 * OnLocationOpened fills two static stacks that the history actions walk. Page changes and
 * application pause are relayed to static delegates behind custom event accessors, so their
 * handlers are shared by every instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SystemActions : BaseComponent
{
    public Texture icon;

    /// <summary>
    /// Hides the base prefix, so every key added in actionsList starts with this text, e.g.
    /// "[SYSTEM] Next Page".
    /// </summary>
    public new static readonly string prefix = "[SYSTEM] ";

    const string checkNetworkConnectivityActionName = "Check Network Connectivity";
    const string checkNetworkConnectivityActionDesc = "Gets the network connectivity status.";
    const string getUserLoginKeyHashActionName = "Get User Login Key Hash";
    const string getUserLoginKeyHashActionDesc = "Gets hash of the key used to log in.";
    const string userIsAuthenticatedActionName = "User is Authenticated";
    const string userIsAuthenticatedActionDesc = "Checks if the user is authenticated.";
    const string setViewTagActionName = "Set View Tag";
    const string setViewTagActionDesc = "Sets the view tag for View Behaviour.";
    const string applicationQuitActionName = "Application Quit";
    const string applicationQuitActionDesc = "Closes the running app.";
    const string resetAppActionName = "Reset App";
    const string resetAppActionDesc = "Erases all saved data of the app.";
    const string nextPageActionName = "Next Page";
    const string nextPageActionDesc = "Goes to next page if available.";
    const string previousPageActionName = "Previous Page";
    const string previousPageActionDesc = "Goes to previous page if available.";
    const string sidePageActionName = "Enter or Exit Side Page";
    const string sidePageActionDesc = "Enters or exits side page is available.";
    const string backHistoryActionName = "Back History";
    const string backHistoryActionDesc = "Goes one step back in page history.";
    const string forwardHistoryActionName = "Forward History";
    const string forwardHistoryActionDesc = "Goes one step forward in page history.";
    const string backHistoryChapterActionName = "Back History (Chapter)";
    const string backHistoryChapterActionDesc = "Goes one chapter back in page history.";
    const string forwardHistoryChapterActionName = "Forward History (Chapter)";
    const string forwardHistoryChapterActionDesc = "Goes one chapter forward in page history.";
    const string getPackageNameActionName = "Get Package Name";
    const string getPackageNameActionDesc = "Gets the name of the current package.";
    const string getChapterNameActionName = "Get Chapter Name";
    const string getChapterNameActionDesc = "Gets the name of the current chapter.";
    const string getContentNameActionName = "Get Content Name";
    const string getContentNameActionDesc = "Gets the name of the current content.";
    const string getPageIndexActionName = "Get Page Index";
    const string getPageIndexActionDesc = "Gets the page index the current page.";
    const string getAppBundleIDActionName = "Get App Bundle ID";
    const string getAppBundleIDActionDesc = "Gets the Bundle ID of the app.";
    const string getAppPlatformActionName = "Get App Platform";
    const string getAppPlatformActionDesc = "Gets the platform of the application.";
    const string getApplicationFirstRunActionName = "Is Application First Run";
    const string getApplicationFirstRunActionDesc = "Checks if it is the first time the application is running on device.";
    const string getApplicationVersionFirstRunActionName = "Is Application Version First Run";
    const string getApplicationVersionFirstRunActionDesc = "Checks if it is the first time the current version of the application is running on device.";
    const string getGPSServiceStatusActionName = "Get GPS Service Status";
    /// <summary>
    /// The numbers listed here match the values that the switch in GetGPSServiceStatus returns.
    /// </summary>
    const string getGPSServiceStatusActionDesc = "0-Failed ; 1-Initializing ; 2-Running ; 3-Stopped";
    const string getDeviceIDActionName = "Get Device ID";
    const string getDeviceIDActionDesc = "Gets the Unique Device Identifier of the device running the app.";

    public const string pageOpenedEventName = "Page Opened";
    public const string pageOpenedEventDesc = "The current active page has been opened.";

    public const string pageClosedEventName = "Page Closed";
    public const string pageClosedEventDesc = "The current active page has been closed.";

    /// <summary>
    /// Both objects are created on first use by CheckNetworkConnectivity and ResetApp, then reused
    /// by all later calls and all instances because the fields are static.
    /// </summary>
    private static PINetworkConnectivity networkObject;
    private static PIInApp inApp;

    /// <summary>
    /// The overrides from here to HideMeshes do nothing or return empty values: GetMainCollider
    /// gives null and GetMainSize gives zero.
    /// </summary>
    public override void Reset()
    {

    }

    public override BoxCollider GetMainCollider()
    {
        return null;
    }

    public override void UpdateCollider()
    {

    }

    public override Vector2 GetMainSize()
    {
        return Vector2.zero;
    }

    public override void OnRevert()
    {

    }

    public override void OnCluster()
    {

    }

    protected override void HideColliders_Child()
    {

    }

    protected override void HideMeshes()
    {

    }

    public override string name
    {
        get { return "System Action"; }
    }

    //CONTROLLERS

    public override Dictionary<string, Action> actionsList
    {
        get
        {
            // The dictionary is built on the first read and cached. A package added to the
            // hierarchy after that read gets no clear-data entry.
            if (_actionsList == null)
            {
                // Copies the base actions into a new dictionary. Dictionary.Add throws on a
                // duplicate key, so a base key equal to one added here, or two packages with the
                // same prefix, makes this getter throw.
                _actionsList = new Dictionary<string, Action>(base.actionsList);

                // Only nine of the tagged methods are listed. Three keys (side page and the two
                // chapter steps) use literal text that differs from their attribute names.
                _actionsList.Add(prefix + applicationQuitActionName, ApplicationQuit);

                _actionsList.Add(prefix + resetAppActionName, ResetApp);
                _actionsList.Add(prefix + nextPageActionName, NextPage);
                _actionsList.Add(prefix + previousPageActionName, PreviousPage);
                _actionsList.Add(prefix + "Enter/Exit Side Page", SidePage);
                _actionsList.Add(prefix + backHistoryActionName, BackHistory);
                _actionsList.Add(prefix + forwardHistoryActionName, ForwardHistory);
                _actionsList.Add(prefix + "Back Chapter", BackHistory_Chapter);
                _actionsList.Add(prefix + "Forward Chapter", ForwardHistory_Chapter);

                //Hierarchy clear actions
                HierarchyNode[] notebooks = HierarchyManager.instance.nodeTree.GetChildNodes(null);

                // Each package under each node returned for a null parent gets one entry. For a
                // package whose prefix is "p1", the key is "[SYSTEM] Clear Data from p1".
                foreach (HierarchyNode notebook in notebooks)
                {
                    HierarchyNode[] notebookPackages = HierarchyManager.instance.nodeTree.GetChildPackages(notebook);

                    foreach (HierarchyNode package in notebookPackages)
                    {
                        // The delegate calls the instance method ClearDataFromNotebook, so the
                        // entry is bound to this SystemActions object as well as to the package's
                        // prefix.
                        Action hierarchyAction = delegate
                        {
                            ClearDataFromNotebook(package.data.prefix);
                        };
                        _actionsList.Add(prefix + "Clear Data from " + package.data.prefix, hierarchyAction);
                    }
                }
            }

            return _actionsList;
        }
    }

    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            // Unlike actionsList, this does not copy base.eventsList, so the dictionary stays
            // empty unless other code adds to it.
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>();
            }
            return _eventsList;
        }
    }

    //System Actions
    [SuperTriggerAction("Debug Log", "Prints a console log message.")]
    public static void DebugLog(string text)
    {
        Debug.Log(text);
    }

    [SuperTriggerAction("Get GPS Service Status", "0-Failed ; 1-Initializing ; 2-Running ; 3-Stopped")]
    public static int GetGPSServiceStatus()
    {
        // Any status outside the four named cases also maps to 3.
        switch (GPSServiceController.status)
        {
            case LocationServiceStatus.Failed:
                return 0;
            case LocationServiceStatus.Initializing:
                return 1;
            case LocationServiceStatus.Running:
                return 2;
            case LocationServiceStatus.Stopped:
                return 3;
            default:
                return 3;
        }
    }

    [SuperTriggerAction(checkNetworkConnectivityActionName, checkNetworkConnectivityActionDesc)]
    public static bool CheckNetworkConnectivity()
    {
        // The connectivity object is fetched once from the factory and then kept in the static
        // field.
        if (networkObject == null)
        {
            networkObject = PlatformManagerFactory.GetNetworkConnectivity();
        }
        return networkObject.IsConnected();
    }

    [SuperTriggerAction(getUserLoginKeyHashActionName, getUserLoginKeyHashActionDesc)]
    public static string GetUserLoginKeyHash()
    {
        // The && operators short-circuit, so instance is never read when it is null. The token is
        // returned only after the controller has started and authentication passes; otherwise the
        // result is an empty string.
        if (AppController.instance != null && AppController.instance.appControllerStarted && LoginController.CheckAuthentication())
            return ValidationHashCheck.userToken;
        return string.Empty;
    }

    [SuperTriggerAction(userIsAuthenticatedActionName, userIsAuthenticatedActionDesc)]
    public static bool UserIsAuthenticated()
    {
        return LoginController.CheckAuthentication();
    }

    [SuperTriggerAction(setViewTagActionName, setViewTagActionDesc)]
    public static void SetViewTag(string tag)
    {
        // Without an AppController the tag is dropped without any error.
        if (AppController.instance != null)
        {
            AppController.instance.activeComponentView = tag;
        }
    }

    [SuperTriggerAction(getPackageNameActionName, getPackageNameActionDesc)]
    public static string GetPackageName()
    {
        if (AppController.CurrentPackage != null)
        {
            return AppController.CurrentPackage.data.name;
        }
        return string.Empty;
    }

    [SuperTriggerAction(getChapterNameActionName, getChapterNameActionDesc)]
    public static string GetChapterName()
    {
        if (AppController.CurrentChapter != null)
        {
            return AppController.CurrentChapter.data.name;
        }
        return string.Empty;
    }

    [SuperTriggerAction(getContentNameActionName, getContentNameActionDesc)]
    public static string GetContentName()
    {
        if (AppController.CurrentLesson != null)
        {
            return AppController.CurrentLesson.Unit;
        }
        return string.Empty;
    }

    [SuperTriggerAction(getPageIndexActionName, getPageIndexActionDesc)]
    public static int GetPageIndex()
    {
        // -1 is returned when there is no current page.
        if (AppController.CurrentPage != null)
        {
            return AppController.CurrentPage.Index;
        }
        return -1;
    }

    [SuperTriggerAction(getDeviceIDActionName, getDeviceIDActionDesc)]
    public static string GetDeviceID()
    {
        // Windows editor and player use their own generator; other platforms use Unity's device id
        // with hyphens removed. Both results are uppercased, so "ab-12" becomes "AB12".
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            return WinUniqueIdGenerator.GetUniqueId().ToUpper();
        return SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
    }

    [SuperTriggerAction(getAppBundleIDActionName, getAppBundleIDActionDesc)]
    public static string GetAppBundleID()
    {
        return Application.bundleIdentifier;
    }

    [SuperTriggerAction(getAppPlatformActionName, getAppPlatformActionDesc)]
    public static string GetAppPlatform()
    {
        return Application.platform.ToString();
    }

    [SuperTriggerAction(getApplicationFirstRunActionName, getApplicationFirstRunActionDesc)]
    public static bool GetApplicationFirstRun()
    {
        return AppController.isApplicationFirstRun;
    }

    [SuperTriggerAction(getApplicationVersionFirstRunActionName, getApplicationVersionFirstRunActionDesc)]
    public static bool GetApplicationVersionFirstRun()
    {
        return AppController.isApplicationVersionFirstRun;
    }

    [SuperTriggerAction(applicationQuitActionName, applicationQuitActionDesc)]
    public static void ApplicationQuit()
    {
        Application.Quit();
    }

    [SuperTriggerAction(resetAppActionName, resetAppActionDesc)]
    public static void ResetApp()
    {
        if (inApp == null)
        {
            inApp = PlatformManagerFactory.GetInApp();
        }

        // Download states and in-app registrations are read before PlayerPrefs.DeleteAll and
        // written back after it, so they survive the reset while every other pref is erased.
        Dictionary<string, int> listDownloads = new Dictionary<string, int>();
        Dictionary<string, bool> itemsRegistered = new Dictionary<string, bool>();

        Notebook[] notebooks = MasterData.GetNotebooks(MasterData.m_sCurrentBook);
        foreach (Notebook nb in notebooks)
        {
            string key = DownloadManager.DownloadStatePPKey + nb.Prefix;
            // A notebook whose key is absent reads as 1, and that 1 is then stored explicitly
            // after the reset.
            listDownloads.Add(key, PlayerPrefs.GetInt(key, 1));
        }

        List<InAppItem> items = InAppFileUtil.ReadXML();
        foreach (InAppItem item in items)
        {
            // Add throws if the in-app XML lists the same id twice.
            itemsRegistered.Add(item.id, inApp.IsItemRegistered(item.id));
        }

        // This must come after both collection loops; moving it earlier would lose the values
        // being kept.
        PlayerPrefs.DeleteAll();

        foreach (KeyValuePair<string, int> li in listDownloads)
        {
            PlayerPrefs.SetInt(li.Key, li.Value);
        }

        foreach (KeyValuePair<string, bool> li in itemsRegistered)
        {
            // Only items that were registered before the reset are registered again; unregistered
            // ones are just left out.
            if (li.Value)
            {
                inApp.RegisterItem(li.Key);
            }
        }

        PlayerPrefs.Save();

        // The access data is reloaded only after the preferences have been rebuilt and saved.
        ComponentAccessorManager.instance.LoadComponentAccessData();

        if (!Application.isWebPlayer)
        {
            // The whole UserData folder is deleted recursively, not just one notebook's folder as
            // in ClearDataFromNotebook.
            string directoryToDelete = Application.persistentDataPath + "/UserData/";

            if (IDEFileUtil.DirectoryExists(directoryToDelete))
            {
                IDEFileUtil.DirectoryDelete(directoryToDelete, true);
            }
        }

        // The scene is loaded by name, so a scene called Login must be in the build.
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName: "Login");
    }

    public void ClearDataFromNotebook(string nbPrefix)
    {
        // Keys are collected first and removed in a second loop, because removing from a
        // Dictionary while enumerating it throws InvalidOperationException.
        List<string[]> keysToRemove = new List<string[]>();

        foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, ComponentAccessProperties>>> tQuestions in ComponentAccessorManager.instance.componentsAccessProperties)
        {
            //Find all componentAccess keys of book prefix
            foreach (KeyValuePair<string, Dictionary<string, ComponentAccessProperties>> tAccessProperty in tQuestions.Value)
            {
                // Inner keys are split on '/', and only the first part is compared with the
                // prefix. With prefix "nb1", "nb1/x/y" matches and "nb10/x" does not; a key
                // without '/' is compared whole.
                string[] tSplitProperty = tAccessProperty.Key.Split('/');
                if (tSplitProperty[0] == nbPrefix)
                {
                    keysToRemove.Add(new string[] { tQuestions.Key, tAccessProperty.Key });
                }
            }
        }

        //Remove correct key at all components access progresses
        foreach (string[] keys in keysToRemove)
        {
            // Only the matched inner entries are removed; outer entries stay even if they become
            // empty.
            ComponentAccessorManager.instance.componentsAccessProperties[keys[0]].Remove(keys[1]);
        }

        //autosave access components progress
        ComponentAccessorManager.instance.SaveComponentAccessData();

        //delete save data from disk
        if (!Application.isWebPlayer)
        {
            // Only this notebook's subfolder under UserData is deleted.
            string directoryToDelete = Application.persistentDataPath + "/UserData/" + nbPrefix + "/";

            if (IDEFileUtil.DirectoryExists(directoryToDelete))
            {
                IDEFileUtil.DirectoryDelete(directoryToDelete, true);
            }
        }

        // Both branches reopen a location: the stored m_OpenLocation, or an empty string when none
        // is stored.
        if (string.IsNullOrEmpty(AppController.instance.m_OpenLocation))
        {
            AppController.instance.OpenLocation(string.Empty);
        }
        else
        {
            AppController.instance.OpenLocation(AppController.instance.m_OpenLocation);
        }
    }

    [SuperTriggerAction(nextPageActionName, nextPageActionDesc)]
    public static void NextPage()
    {
        // Nothing happens when there is no current page or no next page. GetNextPage is called
        // again inside the block.
        if (AppController.CurrentPage != null && AppController.CurrentPage.GetNextPage() != null)
        {
            AppController.CurrentPage.GetNextPage().Show(false);
            AppController.CurrentPage.PageBackground.NextPage(false);
        }
    }

    [SuperTriggerAction(previousPageActionName, previousPageActionDesc)]
    public static void PreviousPage()
    {
        if (AppController.CurrentPage != null && AppController.CurrentPage.GetPrevPage() != null)
        {
            AppController.CurrentPage.GetPrevPage().Show(false);
            AppController.CurrentPage.PageBackground.PreviousPage(false);
        }
    }

    [SuperTriggerAction(sidePageActionName, sidePageActionDesc)]
    public static void SidePage()
    {
        if (AppController.CurrentPage != null)
        {
            // A normal page with an external scene opens that scene. Otherwise a page with
            // hasHPage is shown with isSidePage inverted, which toggles between the side page and
            // the normal page.
            if (!AppController.CurrentPage.isSidePage && AppController.CurrentPage.hasExternalScene)
            {
                AppController.OpenExternalScene();
            }
            else if (AppController.CurrentPage.hasHPage)
            {
                AppController.CurrentPage.Show(!AppController.CurrentPage.isSidePage);

                //refresh viewport
                AppController.RefreshViewport(false);

                //fire page change event
                if (NavController.instance != null)
                {
                    // isSidePage is read after Show and the viewport refresh: OPEN is raised when
                    // it is true and CLOSE when it is false.
                    if (AppController.CurrentPage.isSidePage)
                        NavController.instance.RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.OPEN, AppController.CurrentPage);
                    else
                        NavController.instance.RaisePageChangeEvent(PageChangeEventArgs.PageChangeState.CLOSE, AppController.CurrentPage);
                }
            }
        }
    }

    /**
     *
     * HISTORY
     * 
     * */
    private static string currentLocation;
    private static Stack<string> _backLocations;
    /// <summary>
    /// The most recent earlier location is on top of backLocations. nextLocations holds locations
    /// left by the back actions, and OnLocationOpened clears it whenever a new location is pushed.
    /// Both stacks are static, so they outlive any single instance.
    /// </summary>
    public static Stack<string> backLocations
    {
        get
        {
            if (_backLocations == null)
            {
                _backLocations = new Stack<string>();
            }
            return _backLocations;
        }
    }

    private static Stack<string> _nextLocations;
    public static Stack<string> nextLocations
    {
        get
        {
            if (_nextLocations == null)
            {
                _nextLocations = new Stack<string>();
            }
            return _nextLocations;
        }
    }

    /// <summary>
    /// This override does not call base.Awake, so whatever the base class does in Awake is skipped
    /// for this component.
    /// </summary>
    protected override void Awake()
    {

    }

    /// <summary>
    /// Only one page-change source is used, with NavController preferred over LessonAppController.
    /// OnDestroy repeats the same checks in the same order to unsubscribe.
    /// </summary>
    protected override void Start()
    {
        if (AppController.instance != null)
        {
            AppController.instance.LocationOpen += OnLocationOpened;
        }

        if (NavController.instance != null)
        {
            NavController.instance.PageChange += OnPageChanged;
        }
        else if (LessonAppController.instance != null)
        {
            LessonAppController.instance.PageChange += OnPageChanged;
        }
    }

    void OnDestroy()
    {
        if (AppController.instance != null)
        {
            AppController.instance.LocationOpen -= OnLocationOpened;
        }

        if (NavController.instance != null)
        {
            NavController.instance.PageChange -= OnPageChanged;
        }
        else if (LessonAppController.instance != null)
        {
            LessonAppController.instance.PageChange -= OnPageChanged;
        }
    }

    private void OnLocationOpened(object sender, LocationOpenEventArgs args)
    {
        // BackHistory and ForwardHistory set currentLocation before they call OpenLocation, so an
        // OPENED event for that location matches it and leaves both stacks alone.
        if (args.State == LocationOpenEventArgs.LocationOpenState.OPENED && AppController.CurrentLocation != currentLocation)
        {
            // The first location opened has no predecessor, so nothing is pushed. Opening A and
            // then B leaves back = [A], current = B and next empty.
            if (!string.IsNullOrEmpty(currentLocation))
            {
                backLocations.Push(currentLocation);
                nextLocations.Clear();
            }

            currentLocation = AppController.CurrentLocation;
        }
    }

    [SuperTriggerAction(backHistoryActionName, backHistoryActionDesc)]
    public static void BackHistory()
    {
        if (backLocations.Count == 0)
        {
            return;
        }

        // With back = [A] and current = B, this gives next = [B] and current = A.
        nextLocations.Push(currentLocation);
        currentLocation = backLocations.Pop();

        if (!AppController.instance.OpenLocation(currentLocation))
        {
            // When opening fails, the swap is undone: back = [A], current = B and next is empty
            // again.
            backLocations.Push(currentLocation);
            currentLocation = nextLocations.Pop();
        }
    }

    [SuperTriggerAction(forwardHistoryActionName, forwardHistoryActionDesc)]
    public static void ForwardHistory()
    {
        if (nextLocations.Count == 0)
        {
            return;
        }

        // Mirror of BackHistory: with next = [C] and current = B, this gives back = [..., B] and
        // current = C, undone below if opening fails.
        backLocations.Push(currentLocation);
        currentLocation = nextLocations.Pop();

        if (!AppController.instance.OpenLocation(currentLocation))
        {
            nextLocations.Push(currentLocation);
            currentLocation = backLocations.Pop();
        }
    }

    [SuperTriggerAction(backHistoryChapterActionName, backHistoryChapterActionDesc)]
    public static void BackHistory_Chapter()
    {
        // currentLocation must be set, and it and every popped location need at least four
        // '/'-separated parts, or Split and indexing throw. Entries that match in all of the first
        // four parts are popped and dropped without being pushed to nextLocations. If all entries
        // match, the stack empties and nothing changes.
        string[] currentLocationSplit = currentLocation.Split('/');

        while (backLocations.Count > 0)
        {
            string previousLocation = backLocations.Pop();
            string[] previousLocationSplit = previousLocation.Split('/');

            // With current "a/b/c/d/5" and a stack top of "a/b/c/d/4", that entry is dropped. A
            // following "a/b/x/d/9" differs at part 2, so it becomes current and "a/b/c/d/5" is
            // pushed onto next.
            if ((previousLocationSplit[3] != currentLocationSplit[3]) || (previousLocationSplit[2] != currentLocationSplit[2]) || (previousLocationSplit[1] != currentLocationSplit[1]) || (previousLocationSplit[0] != currentLocationSplit[0]))
            {
                nextLocations.Push(currentLocation);
                currentLocation = previousLocation;

                // Here the return value of OpenLocation changes nothing: currentLocation and both
                // stacks keep the values just set.
                if (!AppController.instance.OpenLocation(currentLocation))
                {
                    //LOAD ERROR
                }

                break;
            }
        }
    }

    [SuperTriggerAction(forwardHistoryChapterActionName, forwardHistoryChapterActionDesc)]
    public static void ForwardHistory_Chapter()
    {
        // Mirror of BackHistory_Chapter on nextLocations, with the same four-part rule and the
        // same dropping of matching entries.
        string[] currentLocationSplit = currentLocation.Split('/');

        while (nextLocations.Count > 0)
        {
            string nextLocation = nextLocations.Pop();
            string[] nextLocationSplit = nextLocation.Split('/');

            if ((nextLocationSplit[3] != currentLocationSplit[3]) || (nextLocationSplit[2] != currentLocationSplit[2]) || (nextLocationSplit[1] != currentLocationSplit[1]) || (nextLocationSplit[0] != currentLocationSplit[0]))
            {
                backLocations.Push(currentLocation);
                currentLocation = nextLocation;

                if (!AppController.instance.OpenLocation(currentLocation))
                {
                    //LOAD ERROR
                }

                break;
            }
        }
    }
    /*
     *
     *
     * PAGE CHANGE EVENT
     * 
     * */
    [SuperTriggerEvent(pageOpenedEventName, pageOpenedEventDesc)]
    public static event EventHandler<PageChangeEventArgs> pageOpenedEvent {
        add
        {
            pageOpenedInvoker += value;
        }

        remove
        {
            pageOpenedInvoker -= value;
        }
    }

    [SuperTriggerEvent(pageClosedEventName, pageClosedEventDesc)]
    public static event EventHandler<PageChangeEventArgs> pageClosedEvent {
        add
        {
            pageClosedInvoker += value;
        }

        remove
        {
            pageClosedInvoker -= value;
        }
    }

    public void OnPageChanged(object sender, PageChangeEventArgs args)
    {
        // Calls with no page or no lesson are ignored, and states other than OPEN and CLOSE raise
        // nothing. The sender passed on is this component, not the original sender.
        if (args == null || args.Page == null || args.Page.Lesson == null)
            return;

        switch(args.state)
        {
            case PageChangeEventArgs.PageChangeState.CLOSE:
                if (pageClosedInvoker != null)
                {
                    pageClosedInvoker(this, args);
                }
                break;
            case PageChangeEventArgs.PageChangeState.OPEN:
                if (pageOpenedInvoker != null)
                {
                    pageOpenedInvoker(this, args);
                }
                break;
        }
    }
    /*
     *
     *
     * APPLICATION PAUSE EVENT
     * 
     * */
    [SuperTriggerEvent("Application Paused", "Triggers when application goes into a paused state.")]
    public new static event EventHandler<EventArgs> applicationPausedEvent
    {
        add
        {
            applicationPausedInvoker += value;
        }

        remove
        {
            applicationPausedInvoker -= value;
        }
    }

    [SuperTriggerEvent("Application Resumed", "Triggers when application returns from a paused state.")]
    public new static event EventHandler<EventArgs> applicationResumedEvent
    {
        add
        {
            applicationResumedInvoker += value;
        }

        remove
        {
            applicationResumedInvoker -= value;
        }
    }

    /// <summary>
    /// Unity passes true when the app pauses and false when it resumes. Each instance relays the
    /// call, so with two SystemActions objects each static handler runs twice.
    /// </summary>
    private void OnApplicationPause(bool applicationPaused)
    {
        if (applicationPaused)
        {
            if (applicationPausedInvoker != null)
            {
                applicationPausedInvoker(this, EventArgs.Empty);
            }
        }
        else if (applicationResumedInvoker != null)
        {
            applicationResumedInvoker(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// These delegates are null until a handler is added, which is why every invocation above
    /// checks them first.
    /// </summary>
    private static EventHandler<EventArgs> applicationPausedInvoker;
    private static EventHandler<EventArgs> applicationResumedInvoker;
    private static EventHandler<PageChangeEventArgs> pageOpenedInvoker;
    private static EventHandler<PageChangeEventArgs> pageClosedInvoker;
}
