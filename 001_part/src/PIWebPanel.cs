/*
 * Defines a web panel contract that reports progress through PanelStatus callbacks, with short
 * overloads that pass Rect(0, 0, 1, 1) and a toolbar. The desktop version keeps the last URL and
 * callback in static fields, so later show, hide and close calls and lightbox notifications go to
 * the most recent opener across all instances. In a web player it drives a page lightbox through
 * ExternalEval. Elsewhere it opens the URL with the system and reports SHOW at once.
 */
using System;
using UnityEngine;

public abstract class PIWebPanel
{
	public static readonly string[] definedURLSchemes = { "unify" };

	public enum PanelStatus
	{
		LOAD_BEGAN = 0,
		LOAD_COMPLETED = 1,
		ERROR = 2,
		SHOW = 3,
		HIDE = 4,
		DESTROY = 5
	}

	public abstract void OpenPanel(string url, Rect viewport, bool toolbar, Action<PanelStatus> action);
	public abstract void ClosePanel();
	public abstract void ShowPanel();
	public abstract void HidePanel();
	public abstract void OpenFile(string url, Rect viewport, bool toolbar, Action<PanelStatus> action, string mymeType);

	public void OpenPanel(string url, Action<PanelStatus> action)
	{
		OpenPanel(url, new Rect(0f, 0f, 1f, 1f), true, action);
	}

	public void OpenFile(string url, string mymeType, Action<PanelStatus> action)
	{
		OpenFile(url, new Rect(0f, 0f, 1f, 1f), true, action, mymeType);
	}
}

public class PIWebPanel_Desktop : PIWebPanel
{
	private static Action<PanelStatus> action;
	private static string url;
	
	public override void OpenPanel(string url, Rect viewport, bool toolbar, Action<PanelStatus> action)
	{
		PIWebPanel_Desktop.url = url;
		PIWebPanel_Desktop.action = action;

		UnifyDebugger.Log("PIWebPanel_Desktop: OpenPanel on \"" + url + "\"");
		
		// An empty URL reports only ERROR, without LOAD_BEGAN.
		if (!string.IsNullOrEmpty (url))
		{
			if (action != null)
				action(PanelStatus.LOAD_BEGAN);
			
			if (Application.isWebPlayer)
			{
				// Backslashes are doubled before quotes are escaped, so a quote's added backslash
				// is not doubled again: a'b\c becomes a\'b\\c inside the single-quoted argument.
				string escapedUrl = url.Replace("\\", "\\\\").Replace("'", "\\'");
				Application.ExternalEval("lightbox(\'" + escapedUrl + "\')");
			}
			else
			{
				Application.OpenURL(url);

				if (action != null)
					action(PanelStatus.SHOW);
			}
		}
		else
		{
			if (action != null)
				action(PanelStatus.ERROR);
		}
	}
	
	public override void ClosePanel()
	{
		if (Application.isWebPlayer)
		{   
			Application.ExternalEval("closeLightbox()");
		}
		else
		{   
			// Outside the web player, closing reports HIDE and then DESTROY, and the stored action
			// is kept.
			if (action != null) 
			{
				action(PanelStatus.HIDE);
				action(PanelStatus.DESTROY);
			}
		}
	}
	
	public override void ShowPanel()
	{
		UnifyDebugger.Log("PIWebPanel_Desktop: ShowPanel on \"" + url + "\"");
		
		if (!string.IsNullOrEmpty (url))
		{
			if (Application.isWebPlayer)
			{
				string escapedUrl = url.Replace("\\", "\\\\").Replace("'", "\\'");
				Application.ExternalEval("lightbox(\'" + escapedUrl + "\')");
			}
			else
			{
				if (action != null)
					action(PanelStatus.SHOW);
			}
		}
		else
		{
			if (action != null)
				action(PanelStatus.ERROR);
		}
	}
	
	public override void HidePanel()
	{
		if (Application.isWebPlayer)
		{
			Application.ExternalEval("closeLightbox()");
		}
		else
		{   
			if (action != null)
				action(PanelStatus.HIDE);
		}
	}
	
	/// <summary>
	/// The MIME type is dropped, and the call behaves exactly as OpenPanel.
	/// </summary>
	public override void OpenFile(string url, Rect viewport, bool toolbar, Action<PanelStatus> action, string mymeType) 
	{
		UnifyDebugger.Log("PIWebPanel_Desktop: OpenFile");

		OpenPanel(url, viewport, toolbar, action);
	}
	
	public void OnOpenWebLightboxSendMessage()
	{
		UnifyDebugger.Log("PIWebPanel_Desktop: OnOpenWebLightboxSendMessage");

		if (action != null)
			action(PanelStatus.SHOW);
	}

	public void OnCloseWebLightboxSendMessage()
	{
		UnifyDebugger.Log("PIWebPanel_Desktop: OnCloseWebLightboxSendMessage");

		if (action != null)
			action(PanelStatus.HIDE);
	}
}
