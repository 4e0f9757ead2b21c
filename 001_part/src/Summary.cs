/*
 * Summaries order by their page's PageNum, so sorting a list of them follows page order.
 */
using System;

public struct Summary : System.IComparable<Summary>
{
	public int depth;
	public string title;
	public string guid;
	public Page page;
	public string index;

	public int CompareTo(Summary that)
	{
		return this.page.PageNum - that.page.PageNum;
	}

	public static int Compare(Summary x, Summary y)
	{
		return x.CompareTo(y);
	}
}
