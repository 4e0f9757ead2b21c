/*
 * Drives a scene's pages without a real lesson being loaded. Start finds the page roots, hide
 * quads and movement container, gives each page segment its index and builds a placeholder Lesson
 * named after the scene. Each frame, Update reads the container's current segment. When that page
 * also exists under PageHRoot, it switches the camera between portrait and landscape views. It
 * raises PageChange CLOSE and OPEN events when the page number changes, and maps arrow keys to
 * page steps. Update relies on the camera and container cached in Start.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Security;

//
//This allows you to use AppEngine without a Lesson being loaded
//this alows Staff_Settings_Overlay to behave identically to the player
public class LessonAppController : MonoBehaviour
{
    /// <summary>
    /// Page last announced through PageChange; null until the first frame with a current segment,
    /// so that frame sends only an OPEN event.
    /// </summary>
    private Page currentPage;
    private Lesson m_Lesson;
    /// <summary>
    /// Subscriptions are stored in the private PageChangeInvoker delegate, which Update checks for
    /// null before raising.
    /// </summary>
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
    /// Toggled with Space only while the current page has a landscape version, and kept across page
    /// changes; in the editor or web player it selects the landscape view.
    /// </summary>
    private bool forceHorizontal;

    private Camera m_MainCamera;
    private GameObject m_PageVRoot, m_PageHRoot,
        m_LeftHideQuad, m_RightHideQuad,
        m_LoadingBackground;
    private PageMovementController m_Container;

    //define here to prevent null reference exception
    private EventHandler<PageChangeEventArgs> PageChangeInvoker;
    private EventHandler<EventArgs> ChapterChangeInvoker;
    private static LessonAppController _instance;

    public Camera mainCameraInUse
    {
        get { return m_MainCamera; }
    }

    /// <summary>
    /// Checks only the cache, so it reads false until instance has been read once, even if a
    /// controller is in the scene.
    /// </summary>
    public static bool hasInstance
    {
        get { return _instance != null; }
    }

    public static LessonAppController instance
    {
        get
        {
            // The first read searches the scene and caches the result; later reads reuse it.
            if (_instance == null)
                _instance = FindObjectOfType(typeof(LessonAppController)) as LessonAppController;
            return _instance;
        }
    }

    void Start()
    {
        m_MainCamera = Camera.main;

        m_PageVRoot = GameObject.Find("PageVRoot");
        m_PageHRoot = GameObject.Find("PageHRoot");

        GameObject cameraGameObject = GameObject.FindGameObjectWithTag("CameraRoot");
        // Passing true includes inactive children, so the quads are found even while switched off.
        MeshRenderer[] quadRenderers = cameraGameObject.GetComponentsInChildren<MeshRenderer>(true);

        // Each lookup takes the first renderer whose object has the given name; these objects must
        // exist under CameraRoot, since SetActive is called on them below.
        m_LeftHideQuad = quadRenderers.Select(r => r.gameObject)
            .Where(r => r.gameObject.name == "LeftHideQuad").FirstOrDefault();
        m_RightHideQuad = quadRenderers.Select(r => r.gameObject)
            .Where(r => r.gameObject.name == "RightHideQuad").FirstOrDefault();
        m_LoadingBackground = quadRenderers.Select(r => r.gameObject)
            .Where(r => r.gameObject.name == "Background").FirstOrDefault();

        m_LeftHideQuad.SetActive(true);
        m_RightHideQuad.SetActive(true);
        m_LoadingBackground.SetActive(true);

        m_Container = FindObjectOfType<PageMovementController>();
        // Registers the vertical page root as chapter 0, matching the chapter passed to every
        // segment below.
        m_Container.AddChapterTransform(m_PageVRoot.transform, 0);

        PageMovementBehaviour[] segments = m_Container.transform.GetComponentsInChildren<PageMovementBehaviour>(true);
        foreach (PageMovementBehaviour segment in segments)
        {
            // Parents are named "Page" plus a 1-based number, so skipping four characters and
            // subtracting one gives a 0-based index: "Page3" yields 2.
            int pageIndex = int.Parse(segment.transform.parent.name.Substring(4)) - 1;
            segment.SetController(m_Container, pageIndex, 0);
            if (pageIndex == 0)
                m_Container.SetCurrentSegment(segment);

            if (NavController.isHorizontal)
            {
                // With horizontal navigation, pages sit side by side one page width apart: index 2
                // goes to x = 2 * pageDimensions.x, keeping its z.
                segment.transform.parent.localPosition = new Vector3(pageIndex * NavController.pageDimensions.x,
                    0f, segment.transform.parent.localPosition.z);
            }
        }

        string title = Application.loadedLevelName;
        // Title is the loaded scene's name; the other fields are empty placeholders.
        m_Lesson = new Lesson("RUNTIME LESSON", null, string.Empty, string.Empty, title, 0, 0L);
        if (Application.isEditor)
        {
            m_MainCamera.transform.localPosition = new Vector3(0, 0, -3001);
        }
    }

    // ReSharper disable once FunctionComplexityOverflow
    void Update()
    {
        if (m_Container.currentSegment == null)
            return; //wait a frame until m_Container has been messaged by the PageMovementBehaviours

        Vector3 currentCamPos = m_MainCamera.transform.position;
        // Converts the 0-based PageIndex to the 1-based number used in "PageN" object names and in
        // Page.
        int currentSegmentIndex = m_Container.currentSegment.PageIndex + 1; //page number as shown in admin backend

        // A page has a landscape version when PageHRoot has a child with the same name.
        bool isHorizontalSwitch = m_PageHRoot.transform.FindChild("Page" + currentSegmentIndex) != null;
        int LSMLandscapePages = isHorizontalSwitch ? 1 : 0;

        //handle device rotations
        if (LSMLandscapePages > 0)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                forceHorizontal = !forceHorizontal;
            }

            //only used in testing
            if (Application.isEditor || Application.isWebPlayer)
            {
                // In the editor or web player, forceHorizontal decides the view instead of device
                // rotation.
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;

                if (forceHorizontal)
                {
                    // Landscape position uses a fixed x of 1800 and moves y down one
                    // VerticalHeight per page: page 3 gives y = -2 * VerticalHeight.
                    m_MainCamera.transform.position = new Vector3(
                        1800f, (currentSegmentIndex - 1) * -AppController.VerticalHeight, currentCamPos.z);
                    m_LeftHideQuad.SetActive(false);
                    m_RightHideQuad.SetActive(false);

                    if (NavController.isHorizontal)
                    {
                        // With horizontal navigation, the vertical root is hidden in the forced
                        // landscape view and shown again in portrait.
                        m_PageVRoot.SetActive(false);
                    }
                }
                else
                {
                    m_MainCamera.transform.position = new Vector3(0f, 0f, currentCamPos.z);
                    m_LeftHideQuad.SetActive(true);
                    m_RightHideQuad.SetActive(true);

                    if (NavController.isHorizontal)
                    {
                        m_PageVRoot.SetActive(true);
                    }
                }

                // Orthographic size is half the view height, so exactly HorizontalHeight or
                // VerticalHeight units fit top to bottom.
                m_MainCamera.orthographicSize = forceHorizontal
                    ? AppController.HorizontalHeight / 2f
                    : AppController.VerticalHeight / 2f;

                AppController.RefreshViewport(false);
            }
            else
            {
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;

                //check which direction we are rotating
                if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    // On devices the actual orientation decides: landscape moves the camera as in
                    // the forced case, and any other orientation returns it to the origin.
                    m_MainCamera.transform.position = new Vector3(
                        1800f, (currentSegmentIndex - 1f) * -AppController.VerticalHeight, currentCamPos.z);
                    m_MainCamera.orthographicSize = AppController.HorizontalHeight/2f;
                    AppController.RefreshViewport(false);
                }
                    
                else
                {
                    m_MainCamera.transform.position = new Vector3(0, 0, currentCamPos.z);
                    m_MainCamera.orthographicSize = AppController.VerticalHeight/2f;
                }
            }
        }

        if (currentPage == null)
        {
            // First frame with a segment: only the opening page is announced.
            currentPage = new Page(currentSegmentIndex, m_Lesson, isHorizontalSwitch, string.Empty, false, string.Empty, null);
            PageChangeEventArgs e = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.OPEN, currentPage);
            if (PageChangeInvoker != null)
                PageChangeInvoker(this, e);
        }
        else if (currentPage.PageNum != currentSegmentIndex)
        {
            // On a page change, subscribers get CLOSE for the old page before OPEN for a freshly
            // built one carrying the current landscape flag.
            PageChangeEventArgs e = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.CLOSE, currentPage);
            if (PageChangeInvoker != null)
                PageChangeInvoker(this, e);

            currentPage = new Page(currentSegmentIndex, m_Lesson, isHorizontalSwitch, string.Empty, false, string.Empty, null);
            e = new PageChangeEventArgs(PageChangeEventArgs.PageChangeState.OPEN, currentPage);
            if (PageChangeInvoker != null)
                PageChangeInvoker(this, e);
        }


        //don't take action if we are in forced mode

        if (!isHorizontalSwitch || !forceHorizontal)
        {
            //handle keyboard input from the desktop as a developer shortcut

            KeyCode nextButton = NavController.isHorizontal ? KeyCode.RightArrow : KeyCode.DownArrow;
            // Keys follow the navigation axis: right and left when horizontal, down and up
            // otherwise. They are ignored only while a landscape page is shown in forced mode.
            KeyCode previousButton = NavController.isHorizontal ? KeyCode.LeftArrow : KeyCode.UpArrow;


            if (Input.GetKeyDown(previousButton))
            {
                m_Container.PreviousPage();
            }
            if (Input.GetKeyDown(nextButton))
            {
                m_Container.NextPage();
            }
        }
    }
}
