/*
 * Keeps a registry of page behaviours keyed by a two-part Point, plus chapter transforms keyed by
 * chapter index, and routes navigation calls to whichever registered page is current. Each added
 * page's UserEvent is relayed through ProxyUserEvent, so subscribers see this controller as the
 * sender. Awake must run before any AddPage, because it creates the dictionaries and seeds the
 * bounds; Start then makes the page at Point.Zero current. Each frame a watchdog checks the app's
 * current page background. When the background rests away from the origin without snapping or
 * dragging, it restores the master and chapter positions from CalcMasterPosition and
 * CalcChapterPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PageMovementController : MonoBehaviour
{
    public enum AutoPosition
    {
        None,
        TopPivot,
        CenterPivot,
        BottonPivot,
    }
    /// <summary>
    /// Pages by (a, b) position; a later AddPage at the same Point replaces the earlier entry.
    /// </summary>
    private Dictionary<Point, PageMovementBehaviour> segments;
    /// <summary>
    /// Last page reported as touched; SetSegmentTouched interrupts its snap before another page
    /// replaces it.
    /// </summary>
    private PageMovementBehaviour touchedSegment;
    private Dictionary<int, Transform> mChaptersTransform;
    
    public event EventHandler<UserEventArgs> UserEvent
    {
        add { userEventInvoker += value; }
        remove { userEventInvoker -= value; }
    }

    /// <summary>
    /// Backs UserEvent; ProxyUserEvent invokes it with this controller as the sender in place of
    /// the page.
    /// </summary>
    protected EventHandler<UserEventArgs> userEventInvoker;

    /// <summary>
    /// Min and Max hold the smallest and largest a and b ever added, per axis, seeded in Awake with
    /// opposite extremes.
    /// </summary>
    public Point Min { get; private set; }
    public Point Max { get; private set; }

    public int Count { get { return segments.Count; } }

    /// <summary>
    /// Seconds the watched background has stayed idle off the origin; Update zeroes it on any snap,
    /// drag or return to the origin.
    /// </summary>
    private float watchdogTTL;

    public PageMovementBehaviour currentSegment { get; private set; }
    public bool useWatchDog = true;

    protected virtual void ProxyUserEvent(object sender, UserEventArgs e)
    {
        if (userEventInvoker != null)
        {
            userEventInvoker(this, e);
        }
    }

    public int currentPageIndex
    {
        // Falls back to 0 when no segment is current, for example when no page sat at Point.Zero
        // in Start.
        get { return currentSegment == null ? 0 : currentSegment.PageIndex; }
    }

    public int currentChapterIndex
    {
        get { return currentSegment == null ? 0 : currentSegment.ChapterIndex; }
    }

    public bool JumpTo(int pageIndex, int chapterIndex)
    {
        // Without a current segment, navigation reports false instead of throwing.
        if (currentSegment == null) return false;
        return currentSegment.JumpTo(pageIndex, chapterIndex);
    }

    public bool MoveTo(int pageIndex, int chapterIndex, bool snap = true)
    {
        if (currentSegment == null) return false;
        return currentSegment.MoveTo(pageIndex, chapterIndex, snap);
    }

    public void SetSegmentTouched(PageMovementBehaviour touched)
    {
        // The old touched segment's snap is interrupted before the reference is overwritten, since
        // it is unreachable afterwards.
        if (isSegmentSnapping())
        {
            touchedSegment.InterruptSnap();
        }
        touchedSegment = touched;
    }

    public bool SetCurrentSegment(PageMovementBehaviour scr)
    {
        // Only a page already in the registry can become current; ContainsValue scans every entry.
        if (!segments.ContainsValue(scr))
            return false;

        currentSegment = scr;
        return true;
    }

    public bool SetCurrentSegment(Point index)
    {
        if (!HasPageAt(index))
        {
            return false;
        }
        currentSegment = GetPageAt(index);
        return true;
    }

    public bool isSegmentSnapping()
    {
        // Unity's object-to-bool conversion is false for a null or destroyed component, so with no
        // touch yet this returns false.
        return (bool)touchedSegment && touchedSegment.isSnapping;
    }

    public bool isSegmentDragging()
    {
        return (bool)touchedSegment && touchedSegment.isDragging;
    }

    public void AddChapterTransform( Transform chapter, int index )
    {
        // An existing entry for the index is replaced rather than raising a duplicate-key error.
        if ( mChaptersTransform.ContainsKey( index )) mChaptersTransform.Remove( index );
        mChaptersTransform.Add(index, chapter);
    }

    public void RemoveChapterTransform(int index)
    {
        if (mChaptersTransform.ContainsKey(index)) mChaptersTransform.Remove(index);
    }

    public Transform GetChapterTransform(int index)
    {
        // Returns null for an unregistered chapter index; ResetChapter checks for this.
        if (mChaptersTransform.ContainsKey(index)) return mChaptersTransform[index];
        return null;
    }

    public Transform GetMasterTransform()
    {
        return this.transform;
    }

    public void AddPage(PageMovementBehaviour page, int index, int index2)
    {
        Point p = new Point(index, index2);
        // Bounds only grow: adding (3,1) first gives Min = Max = (3,1), then adding (0,2) gives
        // Min (0,1) and Max (3,2); RemovePage leaves them unchanged.
        Min = new Point(Mathf.Min(Min.a, index), Mathf.Min(Min.b, index2));
        Max = new Point(Mathf.Max(Max.a, index), Mathf.Max(Max.b, index2));

        if (segments.ContainsKey(p)) { segments.Remove(p); }

        segments.Add(p, page);
        // Relays this page's events; RemovePage detaches the same handler.
        page.UserEvent += ProxyUserEvent;
    }

    public void AddPage(PageMovementBehaviour page, int index)
    {
        // Single-index overloads place the page at b = 0.
        AddPage(page, index, 0);
    }

    public bool RemovePage(int index, int index2)
    {
        Point p = new Point(index, index2);
        var page = GetPageAt(p);
        if (page == null)
        {
            return false;
        }

        // Detaching before removal stops the page from reaching this controller's subscribers.
        page.UserEvent -= ProxyUserEvent;
        return segments.Remove(p);
    }

    public bool RemovePage(int index)
    {
        return RemovePage(index, 0);
    }

    public bool HasPageAt(int index, int index2)
    {
        return HasPageAt(new Point(index, index2));
    }

    public bool HasPageAt(int index)
    {
        return HasPageAt(index, 0);
    }

    public bool HasPageAt(Point index)
    {
        return segments.ContainsKey(index);
    }

    public PageMovementBehaviour GetPageAt(int index, int index2)
    {
        return GetPageAt(new Point(index, index2));
    }

    public PageMovementBehaviour GetPageAt(int index)
    {
        return GetPageAt(index, 0);
    }

    public PageMovementBehaviour GetPageAt(Point index)
    {
        PageMovementBehaviour segment;
        if (segments.TryGetValue(index, out segment))
        {
            return segment;
        }
        return null;
    }

    void Awake()
    {
        segments = new Dictionary<Point, PageMovementBehaviour>();

        Min = new Point(int.MaxValue, int.MaxValue);
        Max = new Point(int.MinValue, int.MinValue);
        mChaptersTransform = new Dictionary<int, Transform>();
    }

    void Start()
    {
        // Returns false and leaves currentSegment null if no page was registered at (0,0) by this
        // point.
        SetCurrentSegment(Point.Zero);
    }

    void Update()
    {
        if (AppController.CurrentPage == null) return;

        if ( useWatchDog && AppController.instance && AppController.CurrentPage.PageBackground != null )
        {
            Vector2 pos = AppController.CurrentPage.PageBackground.transform.position;
            // Time accumulates only while the background is idle yet off the origin; at 60 fps
            // about 31 such frames push it past 0.5 s.
            if ( !AppController.CurrentPage.PageBackground.isSnapping && !AppController.CurrentPage.PageBackground.isDragging && pos != Vector2.zero )
                watchdogTTL += Time.deltaTime;
            else
                watchdogTTL = 0;

            // Once over 0.5 s, recovery repeats every frame until the background snaps, drags or
            // reaches the origin.
            if ( watchdogTTL > 0.5f )
                FixPagePosition();
        }
    }

    public void FixPagePosition()
    {
        // The master offset comes from the current chapter and the chapter offset from the current
        // page and chapter; both use index 0 when no segment is current.
        transform.localPosition = CalcMasterPosition(currentChapterIndex);
        GetChapterTransform(currentChapterIndex).localPosition = CalcChapterPosition(currentPageIndex, currentChapterIndex);
        UnifyDebugger.LogWarning("FixPagePosition: Recovery Chapter and Page Positions");
    }

    public Vector3 CalcMasterPosition( int chapterIndex )
    {
        Vector3 position = new Vector3();
        position = new Vector3(0.0f, 0.0f, 0.0f);
        // Vertical layout spreads chapters along x: with PageDimensions (1024, 768) and chapter 2,
        // x = -2048; otherwise y = 2 * 768 = 1536.
        if (NavController.isVertical)
        {
            position.x = MasterData.PageDimensions.x * chapterIndex * -1;
        }
        else
        {
            position.y = MasterData.PageDimensions.y * chapterIndex; 
        }
        return position;
    }

    public Vector3 CalcChapterPosition(int pageIndex, int chapterIndex)
    {
        Vector3 position = new Vector3();
        position = new Vector3(0.0f, 0.0f, 0.0f);
        // The chapter term is the negation of CalcMasterPosition's term for the same chapter; the
        // page term is y = height * page when vertical and x = -width * page otherwise, so page 3
        // at width 1024 gives x = -3072.
        if (NavController.isVertical)
        {
            position.x = MasterData.PageDimensions.x * chapterIndex;
            position.y = MasterData.PageDimensions.y * pageIndex;
        }
        else
        {
            position.x = MasterData.PageDimensions.x * pageIndex * -1;
            position.y = MasterData.PageDimensions.y * chapterIndex * -1;
        }
        return position;
    }

    public void ResetChapter( int chapterIndex )
    {
        Transform chapter = GetChapterTransform( chapterIndex );
        if ( chapter != null )
        {
            // Puts the chapter back at page index 0.
            chapter.localPosition = CalcChapterPosition(0, chapterIndex);
        }
        else
        {
            UnifyDebugger.LogWarning("ResetChapter(" + chapterIndex + ") was null!");
        }
    }

    public bool NextChapter()
    {
        // The Unity bool check makes these four return false when no segment is current.
        return currentSegment && currentSegment.NextChapter(false);
    }

    public bool PreviousChapter()
    {
        return currentSegment && currentSegment.PreviousChapter(false);
    }

    public bool NextPage()
    {
        return currentSegment && currentSegment.NextPage(false);
    }

    public bool PreviousPage()
    {
        return currentSegment && currentSegment.PreviousPage(false);
    }
}
