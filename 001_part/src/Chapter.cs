/*
 * Models one chapter of a subject: its metadata, its ordered lessons, cover and summary pages
 * created on first use, and links to its node in the hierarchy tree. Neighbouring chapters are
 * found by searching that node's siblings for an Index one below or above this chapter's. Unload
 * tears down the chapter's pages and, when destroying, its GameObject. Pages are filtered by tag:
 * each chapter has its own AND and OR sets, and one static pair is shared by every chapter.
 * CheckFilter tests a page against all four sets. The Apply methods reopen the cover location,
 * unload the chapter and rebuild summaries so the new filter result shows.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class Chapter
{
    public bool isChapterPreLoad;
    public bool isChapterLoaded;

	// Instantiated stuff:
	public Transform transform; // NULL if chapter is not instantiated
	public Texture coverTexture;
	public Page masterPage;

	// MasterPage test:
	public string masterPageName;
	public EventHubActionNode[] masterPageEventHubActions;
	
	// Reference to the tree structure
	public HierarchyNode chapterNode;

	/// <summary>
	/// Time and byte size are never set by the constructors; they are written only through
	/// ChapterTime and ChapterSize.
	/// </summary>
	private Subject m_Subject;
	private int m_Front;
	private string m_Theme;
	private string m_Guid;
	private int m_Id;
	private string m_Cover;
	private List<Lesson> m_LessonList;
	private Page m_CoverPage;
	private Page m_SummaryPage;
    private long m_Time;
	private long m_ByteSize;

    /// <summary>
    /// Tags a page must all carry (AND) or at least one of which it must carry (OR), for this
    /// chapter only; HashSet makes adding a duplicate a no-op.
    /// </summary>
    private HashSet<string> localFilterList_AND = new HashSet<string>();
    private HashSet<string> localFilterList_OR = new HashSet<string>();

    public Chapter(string theme, Subject subject, int front, string guid, int id, string cover)
	{
		m_Theme = theme;
		m_Subject = subject;
		m_Front = front;
		m_Guid = guid;
		m_Id = id;
		m_Cover = cover;
		m_LessonList = new List<Lesson>();
        isChapterPreLoad = false;
        masterPageName = "";
        masterPageEventHubActions = null;
	}
	
	public Chapter(string theme, Subject subject, int front, string guid, int id)
	{
		m_Theme = theme;
		m_Subject = subject;
		m_Front = front;
		m_Guid = guid;
		m_Id = id;
		m_Cover = "";
		m_LessonList = new List<Lesson>();
        isChapterPreLoad = false;
		isChapterLoaded = false;
		masterPageName = "";
        masterPageEventHubActions = null;
	}

	public string Theme { get { return m_Theme; } }
	public Subject ChapSubject { get { return m_Subject; } }
	public int Front { get { return m_Front; } }
	public string Guid { get { return m_Guid; } }
	public int Id { get { return m_Id; } }
	public string Cover { get { return m_Cover; } }
    /// <summary>
    /// Created on first access and bound to the lesson GetDefaultLesson returns at that moment,
    /// which is null if no lesson has been added yet; later lessons do not change it.
    /// </summary>
    public Page CoverPage { get { if(m_CoverPage == null) { m_CoverPage = new Page(Page.PageType.COVER, GetDefaultLesson()); } return m_CoverPage; } }
	public Page SummaryPage { get { if(m_SummaryPage == null) { m_SummaryPage = new Page(Page.PageType.SUMMARY, GetDefaultLesson()); } return m_SummaryPage; } }
	/// <summary>
	/// The same for every chapter: the current package's prefix plus "/".
	/// </summary>
	public string Path { get { return AppController.CurrentPackage.data.prefix + "/"; } }
	public string Location { 
		get {
			if(chapterNode == null)
			{
				UnifyDebugger.LogError("ChapterNode in Chapter.Location getter is null: returning empty");
				return "";
			}
			else
			{
				// Only the node's first uri is used; an empty uri sequence gives null.
				return chapterNode.uri.FirstOrDefault<string>();
			}
		} 
	}
	/// <summary>
	/// Lesson.PageCount counts only pages that pass CheckFilter, so this total shrinks as filters
	/// are added.
	/// </summary>
	public int PageCount { get { return m_LessonList.Sum(lesson => lesson.PageCount); } }
    public long ChapterTime { get { return m_Time; } set { m_Time = value; } }
	public long ChapterSize { get { return m_ByteSize; } set { m_ByteSize = value; } }

    public bool isChapterInstantiated { get { return transform != null; } }

	public List<Lesson> LessonList { get { return m_LessonList; } }

	public void AddCoverPages(Transform cover, Transform summary = null)
	{
		CoverPage.PageTransform = cover;
		if (summary != null) SummaryPage.PageTransform = summary;
	}

	public void AddLesson(Lesson lesson)
	{
		m_LessonList.Add(lesson);
	}

	public Lesson GetDefaultLesson() {
		// The first lesson added, or null while the list is empty.
		return m_LessonList.FirstOrDefault();
	}

	public Lesson GetLessonByUnit(string unit) {
		// The first lesson with an exactly equal Unit string, or null if none matches.
		return m_LessonList.Where(l => l.Unit == unit).FirstOrDefault();
	}

	// Index is specific to the chapter, and used to locate the chapter even when it is not instantiated
	private int _Index;
	public int Index { 
		get { return _Index; }
		set { _Index = value; } 
	} 
	/// <summary>
	/// Index 0 returns null before the tree is read. Otherwise the siblings are the parent's child
	/// nodes, searched for Index - 1, so a chapter with Index 3 returns the sibling whose chapter
	/// has Index 2.
	/// </summary>
	public Chapter GetPrevChapter()
	{
		if(Index == 0)
		{
			UnifyDebugger.Log("GetPrevChapter returning null because first Chapter");
			return null;
		}
		if(chapterNode == null)
		{
			UnifyDebugger.LogError("ChapterNode is null in GetPrevChapter(): returning null");
			return null;
		}
		HierarchyNode[] brotherChapters = HierarchyManager.instance.nodeTree.GetChildNodes(chapterNode.parent);
		if(brotherChapters.Length <= 0)
		{
			UnifyDebugger.LogError("Failed to get chapter brothers, it's a fatal error");
			return null;
		}
		// Reads data.chapter on every sibling, so each sibling node must carry a chapter.
		HierarchyNode tempNode = brotherChapters.Where(c=>c.data.chapter.Index == Index - 1).FirstOrDefault();
		if(tempNode == null)
		{
			UnifyDebugger.LogError("GetPrevChapter returning null because chapter with Index=" + (Index-1) + " was not found");
			return null;
		}
		return tempNode.data.chapter;
	}

	// Gets next chapter, returning null if last chapter.
	public Chapter GetNextChapter()
	{
		if(chapterNode == null)
		{
			UnifyDebugger.LogError("ChapterNode is null in GetNextChapter(): returning null");
			return null;
		}
		HierarchyNode[] brotherChapters = HierarchyManager.instance.nodeTree.GetChildNodes(chapterNode.parent);
		if(brotherChapters.Length <= 0)
		{
			UnifyDebugger.LogError("Failed to get chapter brothers, it's a fatal error");
			return null;
		}
		// With 5 siblings indexed 0 to 4, Index 4 passes this guard; the search for 5 below then
		// finds nothing and the not-found branch returns null.
		if(Index >= brotherChapters.Length)
		{
			UnifyDebugger.LogWarning("GetNextChapter returning null because last Chapter or invalid Index: " + Index);
			return null;
		}
		HierarchyNode tempNode = brotherChapters.Where(c=>c.data.chapter.Index == Index + 1).FirstOrDefault();
		if(tempNode == null)
		{
			UnifyDebugger.LogWarning("GetNextChapter returning null because chapter with Index=" + (Index+1) + " was not found");
			return null;
		}
		return tempNode.data.chapter;
	}

	/// <summary>
	/// Null when the chapter has no instantiated transform, or when that transform has no
	/// PageMovementController.
	/// </summary>
	public PageMovementController GetContainer()
	{
		if(transform == null)
			return null;
		return transform.GetComponent<PageMovementController>();
	}
	
	/// <summary>
	/// With destroy false, only lessons and an owned master page are unloaded; each lesson unloads
	/// its pages but keeps its page and summary lists. With destroy true, the cover page is also
	/// unloaded (created first if never accessed), the summary only if it already exists, lesson
	/// lists are cleared, both load flags reset and the GameObject destroyed.
	/// </summary>
	public void Unload(bool destroy = true)
	{
		if (destroy) {
			coverTexture = null;
			CoverPage.Unload(false);
            if(m_SummaryPage != null) {
                SummaryPage.Unload(false);
            }
		}
		foreach(Lesson l in m_LessonList)
		{
			l.Unload(destroy);
		}
		// A master page is unloaded only by the chapter recorded as its owner, so a chapter that
		// merely references it leaves it alone.
		if (masterPage != null && masterPage.masterPageChapter == this) {
			masterPage.Unload(false);
		}

		if(destroy) {
			isChapterPreLoad = false;
			isChapterLoaded = false;
			// Unity's bool conversion, so a transform whose object is already destroyed is skipped
			// as well as a null one.
			if(transform) {
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
	}

    #region Filters

    /// <summary>
    /// Selects which set a filter call affects; BOTH applies it to the AND and the OR set alike.
    /// </summary>
    public enum FilterTag
    {
        AND,
        OR,
        BOTH
    }

    /// <summary>
    /// Pass apply false when making several changes in a row and apply only on the last, since each
    /// apply reloads the cover and rebuilds the summary.
    /// </summary>
    public void ClearLocalFilters(FilterTag where, bool apply)
    {
        if(where == FilterTag.AND || where == FilterTag.BOTH) {
            localFilterList_AND.Clear();
        }
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            localFilterList_OR.Clear();
        }
        if(apply) {
            ApplyLocalFilters();
        }
    }
    
    public void AddLocalFilter(string filter, FilterTag where, bool apply)
    {
		if(where == FilterTag.AND || where == FilterTag.BOTH) {
			localFilterList_AND.Add(filter);
		}
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            localFilterList_OR.Add(filter);
        }
        if(apply) {
            ApplyLocalFilters();
        }
    }
    
    /// <summary>
    /// Removing a filter that is not in the set does nothing.
    /// </summary>
    public void RemoveLocalFilter(string filter, FilterTag where, bool apply)
    {
		if(where == FilterTag.AND || where == FilterTag.BOTH) {
			localFilterList_AND.Remove(filter);
		}
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            localFilterList_OR.Remove(filter);
        }
        if(apply) {
            ApplyLocalFilters();
        }
    }

    /// <summary>
    /// Order matters: the cover location is opened first, then the chapter is unloaded without
    /// clearing its lesson lists and the loaded-chapter reference cleared, so the next load
    /// re-reads pages through the new filters. The summary is rebuilt only if its page has a
    /// transform with a SummaryIndex.
    /// </summary>
    public void ApplyLocalFilters()
    {
        // Reload whole book (cover/summary)
        AppController.instance.OpenLocation(CoverPage.Location);

        // Stop chapter loading
        Unload(false);
        NavController.instance.currentChapterLoaded = null;

        // Need to redo summary
        if(SummaryPage != null && SummaryPage.PageTransform != null) {
            SummaryIndex summary = SummaryPage.PageTransform.GetComponent<SummaryIndex>();
            if(summary != null) {
                summary.RecreateSummary(this);
            }
        }
    }

    // GLOBALS:
    private static HashSet<string> globalFilterList_AND = new HashSet<string>();
    /// <summary>
    /// Static, so these and the AND set above affect CheckFilter for every Chapter at once.
    /// </summary>
    private static HashSet<string> globalFilterList_OR = new HashSet<string>();

    /// <summary>
    /// Applies through ApplyGlobalAndLocalFilters, which works on the current chapter rather than
    /// on any particular instance.
    /// </summary>
    public static void ClearGlobalFilters(FilterTag where, bool apply)
    {
        if(where == FilterTag.AND || where == FilterTag.BOTH) {
            globalFilterList_AND.Clear();
        }
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            globalFilterList_OR.Clear();
        }
        if(apply) {
            ApplyGlobalAndLocalFilters();
        }
    }
    
    public static void AddGlobalFilter(string filter, FilterTag where, bool apply)
    {
        if(where == FilterTag.AND || where == FilterTag.BOTH) {
            globalFilterList_AND.Add(filter);
        }
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            globalFilterList_OR.Add(filter);
        }
        if(apply) {
            ApplyGlobalAndLocalFilters();
        }
    }
    
    public static void RemoveGlobalFilter(string filter, FilterTag where, bool apply)
    {
        if(where == FilterTag.AND || where == FilterTag.BOTH) {
            globalFilterList_AND.Remove(filter);
        }
        if(where == FilterTag.OR || where == FilterTag.BOTH) {
            globalFilterList_OR.Remove(filter);
        }
        if(apply) {
            ApplyGlobalAndLocalFilters();
        }
    }

    /// <summary>
    /// Acts on AppController's current chapter for the reload and unload, then rebuilds the summary
    /// of every chapter of the current subject and front, because global filters change all of
    /// them.
    /// </summary>
    public static void ApplyGlobalAndLocalFilters()
    {
        // Reload whole book (cover/summary)
        AppController.instance.OpenLocation(AppController.CurrentChapter.data.chapter.CoverPage.Location);

        // Stop chapter loading
        AppController.CurrentChapter.data.chapter.Unload(false);
        NavController.instance.currentChapterLoaded = null;

        // Need to redo summary for each chapter
        foreach(var chapter in AppController.CurrentSubject.GetChapters(AppController.CurrentFront)) {
            if(chapter.SummaryPage != null && chapter.SummaryPage.PageTransform != null) {
                SummaryIndex summary = chapter.SummaryPage.PageTransform.GetComponent<SummaryIndex>();
                if(summary != null) {
                    summary.RecreateSummary(chapter);
                }
            }
        }
    }

    /// <summary>
    /// A page with no tags always passes. Otherwise it must carry every tag in each non-empty AND
    /// set and at least one tag from each non-empty OR set; empty sets impose nothing. Example:
    /// tags {a, b}, global AND {a}, local OR {c, b} passes; with local OR {c} it fails.
    /// </summary>
    public bool CheckFilter(Page page)
    {
        if(page.tags == null || page.tags.Length == 0) {
            return true;
        }

        // AND filters:
        if(globalFilterList_AND.Count > 0 && !globalFilterList_AND.All(filter => page.tags.Contains(filter))) {
            return false;
        }
        if(localFilterList_AND.Count > 0 && !localFilterList_AND.All(filter => page.tags.Contains(filter))) {
            return false;
        }

        // OR filters:
        if(globalFilterList_OR.Count > 0 && !globalFilterList_OR.Any(filter => page.tags.Contains(filter))) {
            return false;
        }
        if(localFilterList_OR.Count > 0 && !localFilterList_OR.Any(filter => page.tags.Contains(filter))) {
            return false;
        }
        return true;
    }

	#endregion
}
