/*
 * Holds metadata for a book and for the notebooks that are packages of it. A Book stores display
 * name, prefix, folder and executable name. A Notebook keeps a reference to its Book and derives
 * Path from the book's folder and Location from the book's prefix. It tracks build and download
 * state and download counters, from which Progress is derived. State changes are plain field or
 * setter writes with no checks on the transition.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Book: includes one or more Notebooks. e.g., "I did this" and "I did that".
/// </summary>
public class Book
{
	public string DisplayName { get { return m_DisplayName; } }
	public string Prefix { get { return m_Prefix; } }
	/// <summary>
	/// Path is the same string as Folder.
	/// </summary>
	public string Path { get { return Folder; } }
	public string Folder { get { return m_Folder; } }
	public string ExecName { get { return m_ExecName; } }

	private string m_DisplayName;
	private string m_Prefix;
	private string m_Folder;
	private string m_ExecName;

	public Book(string displayName, string prefix, string folder, string execName)
	{
		m_DisplayName = displayName;
		m_Prefix = prefix;
		m_Folder  = folder;
		m_ExecName = execName;
	}
}

/// <summary>
/// Notebook: includes one or more Chapters. i.e., "I did this".
/// </summary>
public class Notebook {

	public enum NotebookBuildState { Intern, Download, Unavailable, Hidden };

	public enum NotebookDownloadState { NotReady, Ready, InProgress, Queued, Paused };

	public bool isLoaded;

	public Book Book { get { return m_Book; } }
	public string Name { get { return m_Name; } }
	public string Prefix { get { return m_Prefix; } }
	/// <summary>
	/// Uses the book's folder, while Location below uses the book's prefix.
	/// </summary>
	public string Path { get { return m_Book.Path + "/" + Prefix;} }
	/// <summary>
	/// The notebook is a package of its book's app, so its location starts with the app prefix,
	/// e.g. "DEMO/PKG1".
	/// </summary>
	public string Location { get { return m_Book.Prefix + "/" + Prefix; } }
	public string Acronym { get { return m_Acronym; } set { m_Acronym = value; } }
	public int Version { get { return m_Version; } }
	public string ActiveIcon { get { return m_ActiveIconTexture; } set { m_ActiveIconTexture = value; } }
	public string InactiveIcon { get { return m_InactiveIconTexture; } set { m_InactiveIconTexture = value; } }
	/// <summary>
	/// Returns 0 when the download count is zero, negative or int.MaxValue; otherwise the
	/// downloaded fraction capped at 1. For example 3 of 4 gives 0.75 and 5 of 4 gives 1.
	/// </summary>
	public float Progress { get { if(numLessonsToDownload <= 0) { return 0; } if(numLessonsToDownload == int.MaxValue) { return 0; } return Mathf.Min(1f, lessonsDownloaded / (float)numLessonsToDownload); } }

	private Book m_Book;
	private string m_Name;
	private string m_Prefix;
	private int m_Version;
	/// <summary>
	/// Set only by the five-argument constructor; 0 otherwise.
	/// </summary>
	private int m_LessonsNum;
	private string m_Acronym;
	private string m_ActiveIconTexture;
	private string m_InactiveIconTexture;
	public int m_Time;
	public float m_DownloadProgress;
	public AssetBundle m_AssetBundle;
    public Queue<DownloadItem> contentToDownload;
	public int numLessonsToDownload;
	public int lessonsDownloaded;
	public NotebookBuildState m_BuildState = NotebookBuildState.Intern;
	/// <summary>
	/// Starts NotReady and changes only through SetDownloadState, which accepts any value.
	/// </summary>
	private NotebookDownloadState m_DownloadState = NotebookDownloadState.NotReady;
    public string m_inAppID = string.Empty;

	public bool hasUpdates; // true if this is a copy that has new_*.zip files
	public bool failedToDownload;

	public VideoInlineComponent.DownloadTime downloadMode;

	public Notebook(string name, string prefix, Book book, int version) {
		m_Book = book;
		m_Name = name;
		m_Prefix = prefix;
		m_Version = version;
		m_LessonsNum = 0;
		m_DownloadState = NotebookDownloadState.NotReady;
		m_inAppID = "";
		lessonsDownloaded = 0;
		hasUpdates = false;
		failedToDownload = false;
		contentToDownload = new Queue<DownloadItem>();
	}

	/// <summary>
	/// Runs the four-argument constructor first, then overrides the lesson count it set to 0.
	/// </summary>
	public Notebook(string name, string prefix, Book book, int version, int lessonsNum) : this(name, prefix, book, version) {
		m_LessonsNum = lessonsNum;
	}

	public NotebookDownloadState  GetDownloadState() {
		return m_DownloadState;
	}

	public void SetDownloadState(NotebookDownloadState state) {
		m_DownloadState = state;
	}
}
