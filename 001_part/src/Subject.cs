using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Front, Subject, Chapter, Lesson这4层是按照XML文件组织的，和Unity没有进一步关系。
/// eg: Front1/subject1/chapter1/lesson1
/// Lesson中会放当作基本解释对象的Page内容。
/// </summary>
public class Subject
{
	private Notebook m_Notebook;
	private string m_Name;
	private string m_Prefix;
	/// <summary>
	/// Chapters are grouped by their Front number; a front key exists only once at least one
	/// chapter with that front has been added.
	/// </summary>
	private Dictionary<int, List<Chapter>> m_chapterList;

	public Subject(string name, string prefix, Notebook note)
	{
		m_Notebook = note;
		m_Name = name;
		m_Prefix = prefix;
		m_chapterList = new Dictionary<int, List<Chapter>>();
    }

	/// <summary>
	/// easy getter.
	/// </summary>
	/// <value>The notebook.</value>
	public Notebook Notebook {get{return m_Notebook;}}
	public string Name{get{return m_Name;}}
	public string Prefix{get{return m_Prefix;}}
	public string Path{get{return m_Notebook.Path + "/" + Prefix;}}
	public string Location{get{return m_Notebook.Location + "/" + Prefix;}}
	
	/// <summary>
	/// 判断本Subject是否包含属于本Front的章节
	/// </summary>
	/// <returns><c>true</c>, if front was hased, <c>false</c> otherwise.</returns>
	/// <param name="front">Front.</param>
	public bool HasFront(int front)
	{
		return m_chapterList.ContainsKey(front);
	}
	
	/// <summary>
	/// 返回所有Front代号数组
	/// </summary>
	/// <returns>The fronts.</returns>
	public int[] GetFronts()
	{
		// The fronts come back in dictionary order, which is not guaranteed to be sorted.
		int[] result = new int[m_chapterList.Count];
		m_chapterList.Keys.CopyTo(result, 0);
		return result;
	}
	
    /// <summary>
	/// 把属于Front的章节返回
    /// </summary>
    /// <returns>The chapters.</returns>
    /// <param name="front">Front.</param>
    public List<Chapter> GetChapters(int front)
	{
		List<Chapter> chapters;
		if(m_chapterList.TryGetValue(front, out chapters))
		{
            return chapters;
		}
		UnifyDebugger.LogWarning("Try to get Chapters from a invalid Front:" + front);
		// Callers must handle null for a front with no chapters; Unload(int) does so by returning
		// early.
		return null;
	}

	/// <summary>
	/// 添加一个章节, 如果章节的Front属性值对应的量还没有被添加过，增加一个KV记录
	/// </summary>
	/// <param name="chapter">Chapter.</param>
	public void AddChapter(Chapter chapter)
	{
		List<Chapter> chapList;
		if(!m_chapterList.TryGetValue(chapter.Front, out chapList))
		{
			chapList = new List<Chapter>();
			m_chapterList.Add(chapter.Front, chapList);
		}
		chapList.Add(chapter);
	}
	
	/// <summary>
	/// Unloads all chapters.
	/// </summary>
	public void Unload()
	{
		foreach(List<Chapter> f in m_chapterList.Values)
		{
			foreach(Chapter c in f)
			{
				// Every chapter is unloaded with true, but the chapter lists are kept, so the
				// subject can be loaded again.
				c.Unload(true);
			}
		}
	}

	public void Unload(int f) {
		List<Chapter> chapters = GetChapters(f);
		if (chapters == null)
			return;
        foreach (Chapter c in chapters)
		{
			c.Unload(true);
		}
	}
}
