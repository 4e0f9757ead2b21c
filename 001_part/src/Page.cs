/*
 * Represents one page of a Lesson (cover, summary, index, regular or master page) and holds the
 * Unity transforms of its main view, side view and their screenshots. GetPrevPage, GetNextPage and
 * Index walk the lesson's PageList and neighbouring lessons through GetPreviousLesson and
 * GetNextLesson. Chapter cover and optional summary pages sit before the first lesson page. Show,
 * Hide and SetActive switch either the live transform or its screenshot on and off. Unload
 * destroys loaded objects. Equality compares Location, so List lookups on PageList go through the
 * lesson location plus page number, cover/summary name or side marker.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;


public class Page : IEquatable<Page>
{
	public enum PageType { COVER, SUMMARY, INDEX, PAGE, MASTER_PAGE };
	
	public Transform SidePagePrefab;
	public Transform PagePrefab;
	public Transform SidePageTransform;
	public Transform PageTransform;
	public Transform PageScreenShot;
	public Transform SidePageScreenShot;
	public int PageNum;	
	public PageType Type;

    public AssetBundle PageAssetBundle;
    public AssetBundle hPageAssetBundle;

    Lesson m_Lesson;
	/// <summary>
	/// Written only by the Index getter, which recomputes it on every read; -2 just marks it as
	/// never read.
	/// </summary>
	int m_Index = -2;

	bool m_HasHPage;

	private bool m_HPageAutoReturn = false;
	private string m_ExternalSceneName;
	private float m_unloadTTL = 0;
	private string m_SwfLocation;
	private string[] m_tags;

	public Chapter masterPageChapter;
	public string masterPagePath;

    /// <summary>
    /// externalSceneName defaults to an empty string, and an empty string here means the page has
    /// no external scene.
    /// </summary>
    public Page(int pageNum, Lesson lesson, bool hasHPage, 
                string externalSceneName = "", bool autoreturn = false, 
                string swfLocation = "", string[] tags = null)
	{
		PageNum = pageNum;		
		m_Lesson = lesson;
		Type = Page.PageType.PAGE;

		m_HasHPage = hasHPage;
		
		m_ExternalSceneName = externalSceneName;
		m_HPageAutoReturn = autoreturn;

		m_SwfLocation = swfLocation;
		m_tags = tags == null ? new string[] {} : tags;
		// An external scene is kept only when the page has an HPage; otherwise it is dropped with
		// a warning.
		if(m_ExternalSceneName != string.Empty && !m_HasHPage) {
			UnifyDebugger.LogWarning("Inconsistence in Page(): hasHPage == False && ExternalSceneName not null! Ignoring...");
			m_ExternalSceneName = string.Empty;
		}
	}

    public Page(int pageNum, Lesson lesson, bool hasHPage)
    {
        PageNum = pageNum;
        m_Lesson = lesson;
        Type = PageType.PAGE;
        m_HasHPage = hasHPage;
        m_ExternalSceneName = string.Empty;
        m_HPageAutoReturn = false;
        m_SwfLocation = string.Empty;
        m_tags = new string[] { };
    }
	
	/// <summary>
	/// Special pages such as cover or summary carry PageNum -1 and never have an HPage.
	/// </summary>
	public Page(PageType type, Lesson lesson)
	{
		PageNum = -1;
		m_Lesson = lesson;
        m_HasHPage = false;
        Type = type;
		m_ExternalSceneName = string.Empty;
		m_HPageAutoReturn = false;
		m_SwfLocation = string.Empty;
        m_tags = new string[] { };
    }

    /// <summary>
    /// This two-argument overload creates an INDEX page, while the three-argument one creates a
    /// regular PAGE.
    /// </summary>
    public Page(int pageNum, Lesson lesson)
    {
        PageNum = pageNum;
        m_Lesson = lesson;
        m_HasHPage = false;
        Type = PageType.INDEX;
        m_ExternalSceneName = string.Empty;
        m_HPageAutoReturn = false;
        m_SwfLocation = string.Empty;
        m_tags = new string[] { };
    }	

	public bool HPageAutoReturn { 
		get {return m_HPageAutoReturn;}
	}
	
	/// <summary>
	/// Cover has no predecessor and summary steps back to the chapter cover. Other pages step back
	/// within the lesson, or to the last page of the nearest earlier lesson that has pages.
	/// </summary>
	public Page GetPrevPage()
	{
		if (m_Lesson == null)
			return null;
		if (Type == PageType.COVER)
			return null;
		if (Type == PageType.SUMMARY)
			return this.Lesson.Chapter.CoverPage;
		// Contains and IndexOf use Equals, so the lookup matches by Location rather than by
		// reference.
		if(m_Lesson.PageList.Contains(this) == false)
		{
			UnifyDebugger.LogError ("Page.GetPrevPage(): Page is not in Lesson");
			return null;
		}
		int nIndex = m_Lesson.PageList.IndexOf(this);
		if(nIndex == 0)
		{
			Lesson prevLesson = m_Lesson.GetPreviousLesson();
			while(prevLesson != null && prevLesson.PageList.Count == 0)
				prevLesson = prevLesson.GetPreviousLesson ();
			// With summary pages shown, the first page steps back to the summary; otherwise it
			// steps back to the cover.
			if(prevLesson == null)
			{
				// No previous Lesson, go to the cover of current Chapter
				if (MasterData.ShowSummaryPage)
					return this.Lesson.Chapter.SummaryPage;
				return this.Lesson.Chapter.CoverPage;
			}
			// return the last Page of the previous Lesson
			return Enumerable.LastOrDefault<Page>(prevLesson.PageList);
		}
		// return the previous Page
		return m_Lesson.PageList[nIndex - 1];
	}
	
	public Page GetNextPage()
	{
		if (m_Lesson == null)
			return null;
		// The cover leads to the summary when summaries are shown or when the chapter is not
		// loaded yet.
		if (Type == PageType.COVER && (MasterData.ShowSummaryPage || !m_Lesson.Chapter.isChapterLoaded))
			return this.Lesson.Chapter.SummaryPage;
		
		if (Type == PageType.COVER || Type == PageType.SUMMARY) {
			// if this is a Cover/Summary page, its "NextPage" is the first non-empty Lesson
			Lesson firstLesson = m_Lesson;
			while (firstLesson != null && firstLesson.PageList.Count == 0)
				firstLesson = firstLesson.GetNextLesson ();
			
			if (firstLesson == null)
				return null;
			return Enumerable.FirstOrDefault<Page> (firstLesson.PageList);
		}
		
		if(m_Lesson.PageList.Contains(this) == false)
		{
			UnifyDebugger.LogError ("Page.GetNextPage(): Page is not in Lesson");
			return null;
		}
		int nIndex = m_Lesson.PageList.IndexOf(this);
		// Past the last page of this lesson, PageCount is used as the bound.
		if(nIndex + 1>= m_Lesson.PageCount)
		{
			Lesson nextLesson = m_Lesson.GetNextLesson();
			// Like GetPrevPage, empty lessons are skipped, so the next page is the first page of
			// the nearest later lesson that has pages.
			while(nextLesson != null && nextLesson.PageList.Count == 0)
				nextLesson = nextLesson.GetNextLesson ();
			if(nextLesson == null || nextLesson.PageList.Count == 0)
			{
				// No next Page
				return null;
			}
			// the first Page of the next Lesson
			return Enumerable.FirstOrDefault<Page>(nextLesson.PageList);
		}
		// the next Page
		return m_Lesson.PageList[nIndex + 1];
	}
	
	public Lesson Lesson {
		get { return m_Lesson; }
	}

	public string ExternalSceneName {
		get {return m_ExternalSceneName;}
	}
	
	/// <summary>
	/// Built from the lesson path, e.g. lesson path "a/b" and page 3 give "a/b_p3".
	/// </summary>
	public string Path {
		get { return Lesson.Path + "_p" + PageNum; }
	}

	/// <summary>
	/// For lesson location "N/L1", page 4 gives "N/L1/4", or "N/L1/4S" in side mode, and a cover
	/// gives "N/L1/cover". Because isSidePage is included, Location changes when the page switches
	/// view.
	/// </summary>
	public string Location{
		get{
			string pageNum = PageNum.ToString();
			if(Type == PageType.COVER)
				pageNum = "cover";
			else if(Type == PageType.SUMMARY)
				pageNum = "summary";
			else if(isSidePage)
				pageNum = pageNum + "S";
			return Lesson.Location + "/" + pageNum;
		}
	}
	
	public bool hasHPage {
		get {return m_HasHPage;}
	}

	public bool hasExternalScene {
		get {return m_ExternalSceneName != string.Empty;}
	}

	public string SwfLocation {
		get {return m_SwfLocation;}
	}
	
	public string[] tags {
		get{return m_tags;}
		set{m_tags = value;}
	}
	
	PageMovementBehaviour m_bgScrollable;
	PageMovementBehaviour m_ssScrollable;
	
	/// <summary>
	/// The cached behaviour is reused while alive; Unity's bool test turns false once the object is
	/// destroyed, which forces a new lookup. The search takes exactly one PageMovementBehaviour
	/// among the page's descendants, inactive ones included. With zero or several, it falls back to
	/// one on the screenshot itself.
	/// </summary>
	public PageMovementBehaviour PageBackground {
        get
        {
            if (m_bgScrollable) return m_bgScrollable;
            if (PageTransform)
            {
                var scrollables = PageTransform.GetComponentsInChildren<PageMovementBehaviour>(true);
                if (scrollables.Length == 0)
                    UnifyDebugger.LogError("Missing PageMovementBehaviour on page " + Location, PageTransform.gameObject);
                else if (scrollables.Length > 1)
                    UnifyDebugger.LogError("More than ONE PageMovementBehaviour on page " + Location, PageTransform.gameObject);
                else
                    return m_bgScrollable = scrollables[0];
            }
            if (m_ssScrollable) return m_ssScrollable;
            if (PageScreenShot)
            {
                PageMovementBehaviour[] scrollables = PageScreenShot.GetComponents<PageMovementBehaviour>();
                if (scrollables.Length == 0)
                    UnifyDebugger.LogError("Missing PageMovementBehaviour on page screenshot " + Location, PageScreenShot.gameObject);
                else if (scrollables.Length > 1)
                    UnifyDebugger.LogError("More than ONE PageMovementBehaviour on page screenshot " + Location, PageScreenShot.gameObject);
                else
                    return m_ssScrollable = scrollables[0];
            }
            // Also reached when errors were logged above, not only when both transforms are
            // missing.
            UnifyDebugger.LogWarning("bgScrollable Missing PageTransform");
            return null;
        }
    }

	private Transform m_bgSidePage;
	public Transform SidePageBackground {
		get{
			if(m_bgSidePage)
				return m_bgSidePage;
			if(SidePageTransform)
			{
				// FindChild looks for a direct child named "Background"; the result is cached like
				// PageBackground.
				m_bgSidePage = SidePageTransform.FindChild("Background");
				if(m_bgSidePage != null)
					return m_bgSidePage;
				UnifyDebugger.LogError("Missing Background on Side Page " + Location, SidePageTransform.gameObject);
			}else
			{
				UnifyDebugger.LogError("get SidePageBackground: SidePageTransform not defined yet!" + Location);
			}
			return null;
		}
	}

	/// <summary>
	/// Cover is 0 and summary is 1. Any other page counts its position in its lesson plus the
	/// PageCount of every lesson reachable through GetPreviousLesson, then adds 2 with summaries
	/// shown or 1 without. For example, position 2 after lessons of 5 and 4 pages gives 2 + 9 + 2 =
	/// 13.
	/// </summary>
	public int Index
	{
		get
		{
			Lesson tempLesson = m_Lesson;
			if(Type == PageType.COVER)
			{
				m_Index = 0;
				return m_Index;
			}else if(Type == PageType.SUMMARY)
			{
				m_Index = 1;
				return m_Index;
			}
			if(tempLesson.PageList.Contains(this) == false)
			{
				UnifyDebugger.LogError ("Page.Index: Page " + Location + " is not in Lesson!!!");
				return -1;
			}
			int tempIndex = m_Lesson.PageList.IndexOf(this);
			while((tempLesson = tempLesson.GetPreviousLesson()) != null)
				tempIndex += tempLesson.PageCount;
			if(MasterData.ShowSummaryPage)
				m_Index = tempIndex + 2;
			else
				m_Index = tempIndex + 1;
			return m_Index;
		}
	}
	
	/// <summary>
	/// The isSidePage setter may refuse the value, but SetActive still uses the sidepage argument,
	/// so the requested view is shown anyway. The other view is switched off before this one is
	/// switched on.
	/// </summary>
	public bool Show(bool sidepage)
	{
		isSidePage = sidepage;
		AppController.instance.UpdateCurrentLocation();
		SetActive(false, !sidepage);
		return SetActive(true, sidepage);
	}
	
	public bool Show()
	{
		return Show(isSidePage);
	}
	
	public bool Hide()
	{
		SetActive(false, true);
		return SetActive(false, false);
	}

	/// <summary>
	/// A live transform takes priority, and its screenshot is always switched off, even when
	/// activating. Without a live transform, the screenshot itself is toggled. Returns false when
	/// neither exists, but warns only when activating.
	/// </summary>
	bool SetActive(bool active, bool sidepage)
	{
		bool success = false;
		if(sidepage) {
			if(SidePageTransform){
                SidePageTransform.gameObject.SetActive(active);
				
                if(SidePageScreenShot){
                    SidePageScreenShot.gameObject.SetActive(false);
                }
				
				success = true;				
			}else if(SidePageScreenShot) {
				SidePageScreenShot.gameObject.SetActive(active);
				
				success = true;
			}
		}
		else {
			if(PageTransform) {
				PageTransform.gameObject.SetActive(active);
				
				if(PageScreenShot) {
					PageScreenShot.gameObject.SetActive(false);
				}
				
				success = true;
			}else if(PageScreenShot) {
				PageScreenShot.gameObject.SetActive(active);
				
				success = true;
			}
		}

		if(active && !success)
		{
			UnifyDebugger.LogWarning ("Page.SetActive(true) Fail. May you are trying to Show a unloaded Page? ");
		}
		return success;
	}
	
	bool SetActive(bool active)
	{
		return SetActive(active, false);
	}
	
	/// <summary>
	/// Only PAGE and MASTER_PAGE types destroy objects. Screenshots survive by default, so
	/// SetActive can still show them after the live transforms are gone.
	/// </summary>
	public void Unload(bool unloadScreenShot = false)
	{
		if(Type == Page.PageType.PAGE || Type == Page.PageType.MASTER_PAGE) {
			if(PageTransform != null)
				UnityEngine.Object.Destroy(PageTransform.gameObject);
			PageTransform = null;
			
			if(SidePageTransform != null)
				UnityEngine.Object.Destroy(SidePageTransform.gameObject);
			SidePageTransform = null;
			
			if(unloadScreenShot) {
				if(PageScreenShot)
					UnityEngine.Object.Destroy(PageScreenShot.gameObject);
				
				PageScreenShot = null;
				
				if(SidePageScreenShot)
					UnityEngine.Object.Destroy(SidePageScreenShot.gameObject);
				SidePageScreenShot = null;
			}
		}
		
		// Unloading the current master page also clears AppController's reference to it.
		if(Type == Page.PageType.MASTER_PAGE && AppController.CurrentMasterPage == this)
			AppController.CurrentMasterPage = null;
	}

	bool _isSidePage;
	public bool isSidePage
	{
		get { return _isSidePage; }
		
		// Setting false is always accepted; a refused true leaves the previous value unchanged.
		set {
			if(value && isVPageLoaded && !hasHPage)
				// All pages with SidePage must got the HPage flag. 
				// Because this flag could be available since the Lesson is loaded, when player didn't even go to this page.
				// But load this page to check the PageBackground.SidePage?.sidepageTransform becomes a mess dependency.
				UnifyDebugger.LogWarning("Page ["+Location+"] without SidePage!!!");
			else
				_isSidePage = value;
		}
	}
	
	public bool isVPageLoaded {
		get { return PageTransform != null; }
	}
	
	public bool isHPageLoaded {
		get { return SidePageTransform != null; }
	}
	
	/// <summary>
	/// A page without HPage counts as fully loaded once its main transform exists.
	/// </summary>
	public bool isPageEntirelyLoaded {
		get { 
			if(hasHPage)
				return isVPageLoaded && isHPageLoaded;
			else
				return isVPageLoaded;
		}
	}

	/// <summary>
	/// Matches by Location, which includes the side-view marker, and is what PageList.Contains and
	/// IndexOf rely on.
	/// </summary>
	public bool Equals(Page other)
	{
		return Location == other.Location;
	}
}
