using System.Collections.Generic;
using System.Linq;
/// <summary> 
/// Lesson: includes one or more Pages.
/// Actually this means "Page group". It is grouped by Chapter and Unit. 
/// That means a Chapter may contain one or more Lessons, but each Lesson can contain only one Unit.
/// Unit may contains Unit name which is seen by a user and unit index string, like 01, 02, 03...
/// We use Unit name to build Unit group that is a Lesson, and Lessons that have same Unit names, 
/// are made as one Unit even though they are not in the same Chapter.
/// currently user doesn't understand the meaning of Unit and Lesson. To user, Unit named as 'lesson'
/// In UI level, we regarded unit as lesson now.
/// </summary>
public class Lesson {

	private string m_Title;
	private string m_Keywords;
	private string m_Description;
	private string m_Unit;
	private int m_PageCount;
	private Chapter m_Chapter;
	private long m_Time;
	private List<Page> m_PageList;
	private List<Summary> m_SummaryList;

	public Lesson(string title, Chapter chapter, string keywords, string description, string unit, int pagecount, long lessonTime)
	{
		m_Chapter = chapter;
		m_Title = title;
		m_Keywords = keywords;
		m_Description = description;
		m_Unit = unit;
		m_PageCount = pagecount;
		m_PageList = new List<Page>();
		m_SummaryList = new List<Summary>();
		m_Time = lessonTime;
	}

	public Chapter Chapter { get { return m_Chapter; } }
	public string Title { get { return m_Title; } }
	public string Keywords { get { return m_Keywords; } }
	public string Description { get { return m_Description; } }
	public string Unit { get { return m_Unit; } }
	/// <summary>
	/// No separator is added here because Chapter.Path already ends with "/".
	/// </summary>
	public string Path { get { return m_Chapter.Path + Unit; } }
	public string Location { get { return m_Chapter.Location + "/" + Unit; } }
	/// <summary>
	/// Counts only pages passing the chapter filters, not the stored total or the pagecount passed
	/// to the constructor.
	/// </summary>
	public int PageCount { get { return PageList.Count; } }
	public long LessonTime { get { return m_Time; } }
	/// <summary>
	/// Returns -1 when the lesson is not in its chapter's list; the next and previous lesson
	/// lookups depend on this.
	/// </summary>
	public int Index { get {
			if(!m_Chapter.LessonList.Contains(this)) {
				UnifyDebugger.LogError("Lesson.Index: Lesson is not in Chapter");
				return -1;
			}
			return m_Chapter.LessonList.IndexOf(this);
		} }
    /// <summary>
    /// A new filtered list on every access, so edits to it do not reach the lesson and repeated
    /// calls in a loop refilter each time.
    /// </summary>
    public List<Page> PageList { get { return m_PageList.Where(page => Chapter.CheckFilter(page)).ToList(); } }
    public List<Summary> SummaryList { get { return m_SummaryList.Where(summary => Chapter.CheckFilter(summary.page)).ToList(); } }

	/// <summary>
	/// Returns the Page whose page number is the same as pageNum
	/// </summary>
	/// <param name="pageNum"></param>
	/// <returns></returns>
	public Page GetPageByNumber(int pageNum)
	{
		// Relies on the list being sorted by PageNum (AddPage keeps it so) to stop early once
		// numbers pass the target.
		foreach(Page page in PageList)
		{
			if(page.PageNum == pageNum)
				return page;
			if(page.PageNum > pageNum)
				break;
		}
		return null;
	}

	public void AddSummary(Summary summary)
	{
		m_SummaryList.Add(summary);
        // Insertion sort is stable, so summaries that compare equal keep the order they were added
        // in.
        InsertionSort<Summary>(m_SummaryList, Summary.Compare);
    }

	public void AddPage(Page page)
	{
		m_PageList.Add(page);
		// The full list is resorted after each add to keep the ascending PageNum order that
		// GetPageByNumber needs.
		m_PageList.Sort(SortPages);
	}
	
	private static int SortPages(Page a, Page b)
	{
		if(a.PageNum > b.PageNum) return 1;
		if(a.PageNum < b.PageNum) return -1;
		return 0;
	}

	public Lesson GetNextLesson()
	{
		// An Index of -1 (lesson not in the chapter) falls through and returns the first lesson.
		if (Index == m_Chapter.LessonList.Count-1)
			return null;
		return m_Chapter.LessonList[Index+1];
	}

	public Lesson GetPreviousLesson()
	{
		if (Index <= 0)
			return null;
		return m_Chapter.LessonList[Index-1];
	}

	/// <summary>
	/// Pages are always unloaded; with destroy the lists are also emptied, so the lesson must be
	/// refilled before reuse.
	/// </summary>
	public void Unload(bool destroy = true)
	{
		foreach(Page page in m_PageList)
		{
			page.Unload(true);
		}
		if (destroy) {
			m_SummaryList.Clear();			
			m_PageList.Clear();			
		}
	}


    public static void InsertionSort<T>(IList<T> list, System.Comparison<T> comparison)
    {
        if (list == null)
            throw new System.ArgumentNullException("list");
        if (comparison == null)
            throw new System.ArgumentNullException("comparison");

        int count = list.Count;
        for (int j = 1; j < count; j++)
        {
            T key = list[j];

            int i = j - 1;
            // Shifts only elements strictly greater than the key, which is what keeps equal items
            // in order.
            for (; i >= 0 && comparison(list[i], key) > 0; i--)
            {
                list[i + 1] = list[i];
            }
            list[i + 1] = key;
        }
    }
}
