/*
 * Event data that carries a Page and whether it was loaded, opened or closed.
 */
using UnityEngine;
using System;

public class PageChangeEventArgs : EventArgs
{
	public enum PageChangeState
	{
		LOADED,
		OPEN,
		CLOSE
	}
	public PageChangeEventArgs(PageChangeState _state, Page _page)
	{
		state = _state;
		Page = _page;
	}
	public Page Page {get; private set;}
	public PageChangeState state {get; private set;}
}
