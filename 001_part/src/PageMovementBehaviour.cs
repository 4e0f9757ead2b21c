/*
 * Handles touch input for one page in a grid of pages grouped into chapters, and turns drags,
 * flicks and border taps into page or chapter changes. Each page registers with a
 * PageMovementController at a (page, chapter) point. While a finger moves, the code drags the
 * chapter transform for page changes or the master transform for chapter changes, and pulls the
 * drag back where no neighbour exists. On release it picks a flick, a swipe past a size threshold,
 * or no change. touchesBegan, touchesMoved and touchesEnded share per-gesture flags along with the
 * base class's drag fields. Changes go through MoveTo (animated snap), JumpTo (instant placement)
 * or a fade that calls JumpTo later, and each one updates the controller's current segment and
 * raises UserEvent.
 */
using TouchScript;
using UnityEngine;

using System;
using System.Collections.Generic;

public class PageMovementBehaviour : SolnonexDragNDrop
{
    /// <summary>
    /// Controller this page is registered with, assigned only by SetController; JumpTo and MoveTo
    /// return false while it is null.
    /// </summary>
    PageMovementController mController = null;
    public int PageIndex { get; private set; }
    public int ChapterIndex { get; private set; }

    /// <summary>
    /// Drag scale taken from scaleScreenCorrection in touchesBegan before one axis is zeroed;
    /// touchesEnded restores currentTouchScale from it.
    /// </summary>
    private Vector2 originalScale = Vector2.one;
    /// <summary>
    /// Page size in local units, set by SetPageSize from a Vector2, so z stays 0. It is the step
    /// used by CalcOffsetToMove, the base of the swipe threshold, and the pull-back strength when a
    /// drag is clamped.
    /// </summary>
    private Vector3 mPageSize = Vector3.zero;

    /// <summary>
    /// Set true at the start of each gesture, narrowed by the flick settings on release, then
    /// cleared.
    /// </summary>
    private bool flickCanHappen;
    /// <summary>
    /// Set when a gesture begins with two touches under a two-finger mode; on release it picks
    /// pageFlickTwoFinger instead of pageFlickOneFinger.
    /// </summary>
    private bool usingSecondFinger;

    /// <summary>
    /// Screen-space tap zones built in Awake from BorderTapMode: the left rect goes to the previous
    /// page and the right rect to the next; with mode None both stay empty.
    /// </summary>
    Rect BorderTapLeftRect = new Rect();
    Rect BorderTapRightRect = new Rect();

    /// <summary>
    /// When all three modes are None, isTouchEnabled turns every touch handler off.
    /// </summary>
    MasterData.NavigationSwipeEnum pageSwipeMode;
    MasterData.NavigationFlickEnum pageFlickOneFinger;
    MasterData.NavigationFlickEnum pageFlickTwoFinger;

    /// <summary>
    /// True from touchesBegan until the first accepted move, so the swipe-mode check and the choice
    /// of dragger and snap position run once per gesture.
    /// </summary>
    bool aboutToBeganMove = false;
    /// <summary>
    /// Recomputed on every move from the main axis of the drag, and read on release to choose a
    /// chapter change over a page change.
    /// </summary>
    bool isChapterChanging = false;

    /// <summary>
    /// Fraction of the page size the total drag must exceed to change segment without a flick; at
    /// 0.5 with a page width of 1000 the drag needs more than 500.
    /// </summary>
    private float thresholdToNextSeg = 0.5f; //percentagem in a single page

    /// <summary>
    /// Slack in local units that the dragger may pass its snap position before a missing neighbour
    /// starts the pull-back, e.g. with the snap at x 0 the pull-back starts beyond 50.
    /// </summary>
    private int thresholdPageBoundLimit = 50;

    private float flickMaxTime = 0.4f; //in seconds
    private float flickMinDistance = 0.7f; //cm

    /// <summary>
    /// Id of the last touch that hit a border rect, so the same touch is not handled as a border
    /// tap twice; starts at -10.
    /// </summary>
    int IgnoreTouchId = -10;

    /// <summary>
    /// Both accessors forward to userEventInvoker, which OnChanged and CancelTouches invoke
    /// directly.
    /// </summary>
    public override event EventHandler<UserEventArgs> UserEvent   
    {
        add{
                userEventInvoker += value;
            }
        remove{
                userEventInvoker -= value;
        }
    }

    /// <summary>
    /// Absolute target stored by FlickMove so that OnFadeInComplete, run later through Invoke, can
    /// still read it.
    /// </summary>
    Point FlickMoveNewIndexedPosition;

    //----------------------------------------------
    // Interface functions
    //----------------------------------------------

    public void SetNavigationModes(MasterData.NavigationSwipeEnum newSwipeMode, MasterData.NavigationFlickEnum newFlickOneFinger, MasterData.NavigationFlickEnum newFlickTwoFinger)
    {
        // Replaces the modes that Awake read from MasterData, with the same rule: dragging is
        // enabled unless the swipe mode is None.
        pageSwipeMode = newSwipeMode;
        pageFlickOneFinger = newFlickOneFinger;
        pageFlickTwoFinger = newFlickTwoFinger;

        // Same setting as in Awake; two-finger gestures are tracked here through
        // usingSecondFinger.
        this.useTwoFingers = false;

        if (pageSwipeMode == MasterData.NavigationSwipeEnum.None)
            this.dragEnabled = false;
        else
            this.dragEnabled = true;
    }

    public PageMovementController GetController()
    {
        return mController;
    }

    /// <summary>
    /// The old registration is removed before PageIndex and ChapterIndex are overwritten, because
    /// RemovePage must receive the old indices. The new controller is then dereferenced without a
    /// check, so it must not be null.
    /// </summary>
    public virtual void SetController(PageMovementController controller, int pageIndex, int chapterIndex)
    {
        //Unregister from the old PageSetController
        if (mController != null)
        {
            mController.RemovePage(PageIndex, ChapterIndex);
        }

        mController = controller;
        this.PageIndex = pageIndex;
        this.ChapterIndex = chapterIndex;

        //set the correct dragger
        this.SetDragger(mController.transform);

        //Register on the new PageSetController
        mController.AddPage(this, pageIndex, chapterIndex);
    }

    /// <summary>
    /// Raises Changed and, when asked, Completed right after it. JumpTo passes true because its
    /// placement is immediate, while MoveTo raises only Changed.
    /// </summary>
    protected virtual void OnChanged(bool sendCompletedAlso)
    {
        if (userEventInvoker != null)
            userEventInvoker.Invoke(this, new UserEventArgs(UserEventType.Changed));
        if (sendCompletedAlso)
        {
            if (userEventInvoker != null)
                userEventInvoker.Invoke(this, new UserEventArgs(UserEventType.Completed));
        }

    }

    protected virtual void OnChanged()
    {
        this.OnChanged(false);
    }

    //----------------------------------------------
    // Unity Callbacks
    //----------------------------------------------

    void Awake()
    {
        // Defaults taken from MasterData; SetNavigationModes can replace them later.
        this.pageSwipeMode = MasterData.SwipeMode;
        this.pageFlickOneFinger = MasterData.FlickOneFinger;
        this.pageFlickTwoFinger = MasterData.FlickTwoFinger;

        this.SetPageSize(MasterData.PageDimensions);

        this.useTwoFingers = false;

        if(pageSwipeMode == MasterData.NavigationSwipeEnum.None)
            this.dragEnabled = false;
        else
            this.dragEnabled = true;

        // flick configurations
        thresholdToNextSeg = MasterData.MinDistanceToNextPage;
        flickMaxTime = MasterData.FlickMaxTime; //in seconds
        flickMinDistance = MasterData.FlickMinDistance; //cm


        snapToTouchInitialPosition = false;

        // Border Tap configurations

        switch(MasterData.BorderTapMode)
        {
            case MasterData.BorderTapModeEnum.None: break;

            case MasterData.BorderTapModeEnum.Sides:
                if (NavController.isHorizontal)
                {
                    BorderTapLeftRect = new Rect(0, 0, Screen.width * MasterData.BorderTapScreenPercentage, Screen.height);
                    BorderTapRightRect = new Rect((1 - MasterData.BorderTapScreenPercentage) * Screen.width, 0, Screen.width * MasterData.BorderTapScreenPercentage, Screen.height);
                }
                else
                {
                    BorderTapLeftRect = new Rect(0, (1 - MasterData.BorderTapScreenPercentage) * Screen.height, Screen.width, Screen.height * MasterData.BorderTapScreenPercentage);
                    BorderTapRightRect = new Rect(0, 0, Screen.width, Screen.height * MasterData.BorderTapScreenPercentage);
                }
                break;
            case MasterData.BorderTapModeEnum.BottomCorner:
                BorderTapLeftRect = new Rect(0, 0, Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage);
                BorderTapRightRect = new Rect((1 - MasterData.BorderTapScreenPercentage) * Screen.width, 0, Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage);
                break;
            case MasterData.BorderTapModeEnum.TopCorner:
                BorderTapLeftRect = new Rect(0, Screen.height - Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage);
                BorderTapRightRect = new Rect((1 - MasterData.BorderTapScreenPercentage) * Screen.width, Screen.height - Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage, Screen.width * MasterData.BorderTapScreenPercentage);
                break;
        }
    }

    /// <summary>
    /// The transform's scale is set to the page size with z forced to 1, and the same size is kept
    /// for offset math.
    /// </summary>
    private void SetPageSize(Vector2 size)
    {
        // Set the scale of the page
        Vector3 newScale = (Vector3)size;
        newScale.z = 1;
        this.transform.localScale = newScale;
        mPageSize = (Vector3)size;
    }

    /// <summary>
    /// Touch counts as off only when swiping and both flick kinds are all None.
    /// </summary>
    protected bool isTouchEnabled()
    {
        if (pageSwipeMode == MasterData.NavigationSwipeEnum.None &&
            pageFlickOneFinger == MasterData.NavigationFlickEnum.None &&
            pageFlickTwoFinger == MasterData.NavigationFlickEnum.None)
            return false;

        return true;
    }

    protected override void touchesBegan(IList<TouchPoint> touches)
    {
        if (!isTouchEnabled())
        {
            return;
        }

        // When zoom is enabled, the zoom behaviour sees the touches first, and an active zoom
        // stops paging.
        if(MasterData.UsesZoom)
        {
            PageZoomBehaviour.instance.registerTouches(touches);

            if(PageZoomBehaviour.instance.IsZoomActive)
                return;
        }

        // Border Tap Mode logic
        
        if(MasterData.BorderTapMode != MasterData.BorderTapModeEnum.None)
        {
            // Border taps count only for a single touch that is not the last tapped id. The tap
            // shows the neighbour without animation and moves the background, and returns only if
            // that neighbour exists; otherwise the touch goes on as a normal drag.
            if(TouchManager.Instance.TouchesCount == 1 && IgnoreTouchId != TouchManager.Instance.Touches[0].Id)
            {
                if(BorderTapLeftRect.Contains(TouchManager.Instance.Touches[0].Position))
                {
                    UnifyDebugger.Log("Touched left Rect");
                    IgnoreTouchId = TouchManager.Instance.Touches[0].Id;
                    if(NavController.instance != null)
                        NavController.instance.PreventDoubleTap();
                    if(AppController.CurrentPage != null && AppController.CurrentPage.GetPrevPage() != null)
                    {
                        AppController.CurrentPage.GetPrevPage().Show(false);
                        AppController.CurrentPage.PageBackground.PreviousPage(false);
                        return;
                    }
                }

                if(BorderTapRightRect.Contains(TouchManager.Instance.Touches[0].Position))
                {
                    UnifyDebugger.Log("Touched right Rect");
                    IgnoreTouchId = TouchManager.Instance.Touches[0].Id;
                    if(NavController.instance != null)
                        NavController.instance.PreventDoubleTap();
                    if (AppController.CurrentPage != null && AppController.CurrentPage.GetNextPage() != null)
                    {
                        AppController.CurrentPage.GetNextPage().Show(false);
                        AppController.CurrentPage.PageBackground.NextPage(false);
                        return;
                    }
                }
            }
        }

        // Case its a two finger scroll or pinch
        if (fingerId >= 0 || touches[0].Target != this.transform)
        {
            if (TouchManager.Instance.TouchesCount == 2 && (pageSwipeMode == MasterData.NavigationSwipeEnum.Hybrid
                || pageSwipeMode == MasterData.NavigationSwipeEnum.TwoFinger
                || pageFlickTwoFinger != MasterData.NavigationFlickEnum.None))
            {
                fingerId = -1;
                usingSecondFinger = true;
            }
            else if (TouchManager.Instance.TouchesCount > 1)
            {
                return;
            }
            else
            {
                UnifyDebugger.LogWarning("PageMovementBehaviour: DEAD Touch [" + fingerId + "] in " + gameObject.name);
                fingerId = -1;
            }
        }

        // Verify if there is an animation paused for finish running after a jump
        if (waitToFinish && mController && mController.isSegmentSnapping())
        {
            return;
        }

        // Per-gesture flags are reset before the base class starts the drag.
        aboutToBeganMove = true;
        
        isChapterChanging = false;

        flickCanHappen = true;

        base.touchesBegan(touches);

        // Locks the drag to the navigation axis: horizontal navigation zeroes y, vertical zeroes
        // x, and 2D navigation keeps both.
        originalScale = currentTouchScale = SolnonexDragNDrop.scaleScreenCorrection;
        if (NavController.is2DNavigation)
        {
            //Nothing to do here
        }
        else if (NavController.isHorizontal)
        {
            currentTouchScale.y = 0; // Prohibit vertical dragging
        }
        else //vertical
        {
            currentTouchScale.x = 0; // Prohibit horizontal dragging
        }

        // Starts with the controller as dragger; the first accepted move replaces it with the
        // chapter or master transform.
        SetDragger(mController.transform);

        return;
    }

    protected override void touchesMoved(IList<TouchPoint> touches)
    {
        // An active zoom cancels paging for this gesture by raising Canceled.
        if (MasterData.UsesZoom)
        {
            PageZoomBehaviour.instance.touchesMoved(touches);
            if (PageZoomBehaviour.instance.IsZoomActive)
            {
                this.CancelTouches();
                return;
            }
        }

        //dealing with two fingers
        if (fingerId != touches[0].Id)
            return;

        if (!isTouchEnabled())
            return;

        // If you are moving the page
        base.touchesMoved(touches);

        if (!isMoving)
            return;

        // Once the drag leaves the double-tap radius (centimetres converted to pixels, using 150
        // dpi when Screen.dpi is 0), the last touch id is cleared so that it does not pair into a
        // double tap.
        if(beginMovedOffset.magnitude > MasterData.DoubleTapZoomRadius * NavController.CmToInch * (Screen.dpi != 0 ? Screen.dpi : 150))
        {
            NavController.instance.ClearLastTouchId();
        }

        Vector2 newSnapDirections = Vector2.zero;

        //decides if a chapter is changing
        isChapterChanging = false;
        // A chapter change is a drag mostly across the page axis: mainly horizontal in vertical
        // navigation, or mainly vertical in horizontal navigation. Equal components count as a
        // page change.
        if((Mathf.Abs(beginMovedOffset.x) > Mathf.Abs(beginMovedOffset.y) && NavController.isVertical) ||
            (Mathf.Abs(beginMovedOffset.x) < Mathf.Abs(beginMovedOffset.y) && NavController.isHorizontal))
        {
            isChapterChanging = true;
        }

        // A rejected finger count sets isMoving to false and leaves aboutToBeganMove true, so the
        // check runs again on the next move.
        if (aboutToBeganMove)
        {
            // Let us know what kind of movement is allowed in this page
            switch(pageSwipeMode)
            {
                case MasterData.NavigationSwipeEnum.None:
                    isMoving = false;
                    return;
                case MasterData.NavigationSwipeEnum.OneFinger:
                    if (TouchManager.Instance.TouchesCount != 1)
                    {
                        isMoving = false;
                        return;
                    }
                    break;
                case MasterData.NavigationSwipeEnum.TwoFinger:
                    if (TouchManager.Instance.TouchesCount != 2)
                    {
                        isMoving = false;
                        return;
                    }
                    break;
                case MasterData.NavigationSwipeEnum.Hybrid:
                    if ((isChapterChanging && TouchManager.Instance.TouchesCount == 1) || (!isChapterChanging && TouchManager.Instance.TouchesCount != 1))
                    {
                        //one finger moves only the Page, more fingers move only the Chapter
                        isMoving = false;
                        return;
                    }
                    break;
            }

            // A chapter change drags the master and snaps to this chapter's master position; a
            // page change drags this chapter's transform and snaps to this page's position in it.
            if (isChapterChanging)
            {
                SetDragger(mController.GetMasterTransform());
                SetSnapPosition(mController.CalcMasterPosition(ChapterIndex));
            }
            else
            {
                SetDragger(mController.GetChapterTransform(ChapterIndex));
                SetSnapPosition(mController.CalcChapterPosition(PageIndex, ChapterIndex));
            }
            aboutToBeganMove = false;
        }

        //verifying current chapter for pages at left/right or up/down
        int pageCurrentIndex = mController.currentPageIndex;
        int chapterCurrentIndex = mController.currentChapterIndex;

        Point leftPagePlusOne = new Point(pageCurrentIndex - 1, chapterCurrentIndex);
        Point rightPagePlusOne = new Point(pageCurrentIndex + 1, chapterCurrentIndex);
        if (isChapterChanging)
        {
            leftPagePlusOne = new Point(0, chapterCurrentIndex - 1);
            rightPagePlusOne = new Point(0, chapterCurrentIndex + 1);
        }

        //prevents a drag of a null object
        if (Mathf.Abs(beginMovedOffset.x) > Mathf.Abs(beginMovedOffset.y))
        {
            if (NavController.isVertical && !NavController.is2DNavigation)
                return;

            //movement horizontal
            currentTouchScale.y = 0;

            //move to right
            if (touchDeltaPosition.x > 0)
            {
                if (dragger.localPosition.x > (snapPosition.x + thresholdPageBoundLimit)  )
                {
                    if (mController && !mController.HasPageAt(leftPagePlusOne))
                    {
                        //if page does not exist on left, we prevent scroll in that direction
                        newSnapDirections.x = mPageSize.x;
                    }
                }
            }
            //move to left
            if (touchDeltaPosition.x < 0)
            {
                if (dragger.localPosition.x < (snapPosition.x - thresholdPageBoundLimit))
                {
                    if (mController && !mController.HasPageAt(rightPagePlusOne))
                    {
                        //if page does not exist on right, we prevent scroll in that direction
                        newSnapDirections.x = mPageSize.x;
                    }
                }
            }
        }
        else if (Mathf.Abs(beginMovedOffset.x) < Mathf.Abs(beginMovedOffset.y))
        {
            if (NavController.isHorizontal && !NavController.is2DNavigation)
                return;

            //movement vertical
            currentTouchScale.x = 0;

            //move down
            if (touchDeltaPosition.y < 0)
            {
                if (dragger.localPosition.y < (snapPosition.y - thresholdPageBoundLimit))
                {
                    if (mController && !mController.HasPageAt(leftPagePlusOne))
                    {
                        //if page does not exist on left, we prevent scroll in that direction
                        newSnapDirections.y = mPageSize.y;
                    }
                }
            }
            //move up
            if (touchDeltaPosition.y > 0)
            {
                if (dragger.localPosition.y > (snapPosition.y + thresholdPageBoundLimit))
                {
                    if (mController && !mController.HasPageAt(rightPagePlusOne))
                    {
                        //if page does not exist on right, we prevent scroll in that direction
                        newSnapDirections.y = mPageSize.y;
                    }
                }
            }
        }

        //prevents page to pass more than limit.
        //sliding page back to original position...
        if (newSnapDirections.sqrMagnitude > 0)
        {
            Vector3 newPosition = dragger.localPosition;

            if (newSnapDirections.x != 0)
                newPosition.x = snapPosition.x;
            if (newSnapDirections.y != 0)
                newPosition.y = snapPosition.y;

            //Calculate delay to return to original position, taking in consideration distance
            float smoothTime = Time.smoothDeltaTime * newSnapDirections.magnitude / Vector3.Distance(dragger.localPosition, newPosition);
            dragger.localPosition = Vector3.SmoothDamp(dragger.localPosition, newPosition,
                                    ref snapVelocity, smoothTime);
        }
    }

    protected override void touchesEnded(IList<TouchPoint> touches)
    {
        // During an active zoom the release goes only to the zoom behaviour; otherwise the zoom
        // behaviour still clears these touches before paging logic runs.
        if(MasterData.UsesZoom && PageZoomBehaviour.instance.IsZoomActive)
        {
            PageZoomBehaviour.instance.clearTouches(touches);
            return;
        }
        PageZoomBehaviour.instance.clearTouches(touches);

        // Prevent touches from different sources (if to finger is use this variable is necessary)
        if (fingerId != touches[0].Id)
            return;

        if (!isTouchEnabled())
            return;

        // Both values are measured from the gesture start kept by the base class, as a straight
        // line, whatever path the finger took.
        float lastingTime = Time.time - touchIniTime;
        Vector2 endPosition = touches[0].Position;

        //distance the touch was pressed until now, not currently position
        Vector2 distance = endPosition - touchIniPos;

        int idx = 0; //segment index to move, -1 for previous, 1 for next

        // To be considered a flick movement, needs to have a "swipe" distance of more than
        float distanceNeededForFlickInPixel = flickMinDistance * (Screen.dpi != 0 ? Screen.dpi : 150) / NavController.InchToCm;

        //verifies if flick type is permitted
        if(flickCanHappen)
        {
            if(usingSecondFinger)
            {
                if(isChapterChanging)
                {
                    if(pageFlickTwoFinger != MasterData.NavigationFlickEnum.Chapter && pageFlickTwoFinger != MasterData.NavigationFlickEnum.Both)
                        flickCanHappen = false;
                }
                else
                {
                    if(pageFlickTwoFinger != MasterData.NavigationFlickEnum.Page && pageFlickTwoFinger != MasterData.NavigationFlickEnum.Both)
                        flickCanHappen = false;
                }
            }
            else //one finger
            {
                if(isChapterChanging)
                {
                    if(pageFlickOneFinger != MasterData.NavigationFlickEnum.Chapter && pageFlickOneFinger != MasterData.NavigationFlickEnum.Both)
                        flickCanHappen = false;
                }
                else
                {
                    if(pageFlickOneFinger != MasterData.NavigationFlickEnum.Page && pageFlickOneFinger != MasterData.NavigationFlickEnum.Both)
                        flickCanHappen = false;
                }
            }
        }

        //Maximum time, distance a flick should have
        if (flickCanHappen && lastingTime < flickMaxTime && Mathf.Abs(distance.magnitude) < Mathf.Min(Screen.width, Screen.height) * 0.4f)
        {
            if (snapToSource && Mathf.Abs(distance.x) > distanceNeededForFlickInPixel
                && Mathf.Abs(beginMovedOffset.x) > Mathf.Abs(beginMovedOffset.y))
            {
                //flick in x
                if (distance.x < 0) idx = +1;
                else idx = -1;
            }
            else if (snapToSource && Mathf.Abs(distance.y) > distanceNeededForFlickInPixel
                && Mathf.Abs(beginMovedOffset.x) < Mathf.Abs(beginMovedOffset.y))
            {
                //Flick in y
                if (distance.y > 0) idx = 1;
                else idx = -1;
            }
        }

        //Normal way to snap a page, it probably did not clear the maximum at flick
        bool usedFlickAsReplacementToNormalSwipe = false;
        if (idx == 0)
        {
            if (Mathf.Abs(touchTotalDeltaPosition.x) > (mPageSize.x * thresholdToNextSeg))
            {
                if (touchTotalDeltaPosition.x > 0) idx = -1;
                else idx = 1;

                usedFlickAsReplacementToNormalSwipe = true;
            }
            else if (Mathf.Abs(touchTotalDeltaPosition.y) > (mPageSize.y * thresholdToNextSeg))
            {
                if (touchTotalDeltaPosition.y > 0) idx = 1; 
                else idx = -1;

                usedFlickAsReplacementToNormalSwipe = true;
            }
        }
        
        // If we can move the page much I/N or M, so:
        if (idx != 0)
        {
            if (isChapterChanging)
            {
                if (idx < 0) //previous or up
                {
                    this.PreviousChapter(usedFlickAsReplacementToNormalSwipe);
                }
                else if (idx > 0) //next or down
                {
                    this.NextChapter(usedFlickAsReplacementToNormalSwipe);
                }
            }
            else
            {
                if (idx < 0) //previous or up
                {
                    this.PreviousPage(usedFlickAsReplacementToNormalSwipe);
                }
                else if (idx > 0) //next or down
                {
                    this.NextPage(usedFlickAsReplacementToNormalSwipe);
                }
            }
        }

        // Per-gesture state and the drag scale are reset before the base release runs.
        flickCanHappen = false;
        usingSecondFinger = false;

        // Reset the initial scale
        currentTouchScale = originalScale;

        // Do anything other needed, in this case, return the page to its original position
        base.touchesEnded(touches);
    }



    /// <summary>
    /// Only raises Canceled; it resets none of the gesture flags itself.
    /// </summary>
    public void CancelTouches()
    {
        if (userEventInvoker != null)
            userEventInvoker.Invoke(this, new UserEventArgs(UserEventType.Canceled));
    }

    //----------------------------------------------
    // Public Functions
    //----------------------------------------------
    public bool JumpToMyself()
    {
        return JumpTo(this.PageIndex, this.ChapterIndex);
    }

    /// <summary>
    /// Places the controller at an absolute segment with no animation. It checks the controller and
    /// the target, stops any running snap, moves the master (in 2D navigation, when the chapter
    /// differs), sets the chapter transform and updates the current segment. Choosing the current
    /// segment still resets the segment, but returns false and raises no event.
    /// </summary>
    public bool JumpTo(int pageIndex, int chapterIndex)
    {
        if (mController == null)
        {
            UnifyDebugger.LogError("PageMovementBehaviour.JumpTo(): Missing Controller in Page", this.gameObject);
            return false;
        }

        Point newPosition = new Point(pageIndex, chapterIndex);

        if(mController.HasPageAt(newPosition) == false)
        {
            UnifyDebugger.LogError("PageMovementBehaviour.JumpTo(): There isn't page index " + pageIndex + "on chapter index " + chapterIndex);
            return false;
        }

        mController.SetSegmentTouched(this);

        int currentChapter = mController.currentChapterIndex;
        int currentPage = mController.currentPageIndex;

        bool changedSegment = false;
        bool invalidChangedSegment = false;

        if (chapterIndex == currentChapter && pageIndex == currentPage)
        {
            invalidChangedSegment = true;
        }

        //Stop any previous snaping, so only the current one will happen and we dont get a work in progress state
        this.InterruptSnap();

        //move the master
        if (chapterIndex != currentChapter && NavController.is2DNavigation)
        {
            mController.transform.localPosition = mController.CalcMasterPosition(chapterIndex);
        }

        // Always move the chapter, because we can change the current page on the same chapter
        if (chapterIndex != currentChapter || pageIndex != currentPage)
        {
            mController.GetChapterTransform(chapterIndex).localPosition = mController.CalcChapterPosition(pageIndex, chapterIndex);
        }

        mController.SetCurrentSegment(newPosition);
        changedSegment = true;
        if(invalidChangedSegment)
        {
            changedSegment = false;
        }

        // Do an onChanged call passing complete arg, only when the segment really changed
        if (changedSegment)
            this.OnChanged(true);

        return changedSegment;
    }

    /// <summary>
    /// These four helpers pass a single unit offset, page (±1, 0) or chapter (0, ±1).
    /// forceAnimation always uses an animated MoveTo; without it FlickMove follows PageChangeMode.
    /// </summary>
    public bool NextChapter(bool forceAnimation = false)
    {
        if (forceAnimation)
        {
            return this.MoveTo(0, 1, true);
        }

        return this.FlickMove(0, 1);
        
    }

    public bool PreviousChapter(bool forceAnimation = false)
    {
        if(forceAnimation)
        {
           return this.MoveTo(0, -1, true);
        }

        
        return this.FlickMove(0, -1);

    }

    public bool NextPage(bool forceAnimation = false)
    {
        if (forceAnimation)
        {
            return this.MoveTo(1, 0, true);
        }
        return this.FlickMove(1, 0);
        
    }

    public bool PreviousPage(bool forceAnimation = false)
    {
        if (forceAnimation)
        {
            return this.MoveTo(-1, 0, true);
        }
        return this.FlickMove(-1, 0);
        
    }

    /// <summary>
    /// The point's a is used as the page offset and b as the chapter offset.
    /// </summary>
    public bool MoveTo(Point p, bool snap = true)
    {
        return this.MoveTo(p.a, p.b, snap);
    }

    /// <summary>
    /// Relative move: exactly one offset must be nonzero, or it logs an error and returns false. A
    /// requested snap is refused while a snap runs under waitToFinish. The dragger and snap base
    /// come from this page's own indices, but the target is the controller's current segment plus
    /// the offsets. If a chapter move lands on a missing page index it falls back to page 0, e.g.
    /// from (3, 1) to (0, 2) when chapter 2 has fewer pages. Only Changed is raised.
    /// </summary>
    public bool MoveTo(int pageOffset, int chapterOffset, bool snap = true)
    {
        if (waitToFinish)
        {
            if (isSnapping)
            {
                if (snap) // If dont snap, so JumpTo() is not been called, and the segment controller should know that there is a snapping in progress
                {
                    UnifyDebugger.LogWarning("PageMovementBehaviour: in MoveTo() is snapping while is to wait to finish.");
                    return false;
                }
            }
        }


        if (!gameObject.activeInHierarchy)
        {
            UnifyDebugger.LogWarning("PageMovementBehaviour: in MoveTo() Gameobject is not active.");
            return false;
        }
        
        if (mController == null)
        {
            UnifyDebugger.LogError("PageMovementBehaviour.MoveTo(): Missing Controller in Page", this.gameObject);
            return false;
        }

        mController.SetSegmentTouched(this);

        //should change dragger if going for next or prev page (dragger should be the chapter) or chapter (dragger should be the master)
        //always need to reset the rotation ot the new dragger because position changes
        if (chapterOffset == 0 && pageOffset != 0)
        {
            //Page Position
            SetDragger(mController.GetChapterTransform(ChapterIndex));
            SetSnapPosition(mController.CalcChapterPosition(PageIndex, ChapterIndex));
        }
        else if (chapterOffset != 0 && pageOffset == 0)
        {
            //Chapter Position
            SetDragger(mController.GetMasterTransform());
            SetSnapPosition(mController.CalcMasterPosition(ChapterIndex));
        }
        else
        {
            UnifyDebugger.LogError("PageMovementBehaviour.MoveTo(): Try to move " + pageOffset + " and " + chapterOffset+ " chapter all together!", this.gameObject);
            return false;
        }


        //Verifies if new position index is valid
        Point newPosition = new Point(mController.currentPageIndex + pageOffset, mController.currentChapterIndex + chapterOffset);
        if (mController.HasPageAt(newPosition) == false)
        {
            if (chapterOffset != 0)
                newPosition.a = 0; //jump to first page
            if (mController.HasPageAt(newPosition) == false)
            {
                UnifyDebugger.Log("PageMovementBehaviour.MoveTo(): There isn't page index " + newPosition.a + " on chapter index " + newPosition.b);
                return false;
            }
        }

        Vector3 newPosToSnap = snapPosition + CalcOffsetToMove(pageOffset, chapterOffset);
        this.SetSnapPosition(newPosToSnap, snap);

        mController.SetCurrentSegment(newPosition);

        this.OnChanged();

        return true;
    }

    /// <summary>
    /// Calculates the offset to move to the next page/chapter on a 2xN world (horizontal is default for calculations)
    /// </summary>
    /// <returns>The 2D Vector to be added to the master</returns>
    protected Vector3 CalcOffsetToMove(int pages, int chapters)
    {
        pages *= -1;
        Vector3 offsetToMove = new Vector3(pages, chapters, 1);

        if (NavController.isVertical)
        {
            chapters *= -1;
            pages *= -1;
            offsetToMove = new Vector3(chapters, pages, 1);
        }

        return Vector3.Scale(offsetToMove, mPageSize);
    }


    /// <summary>
    /// Unregisters only if the controller still maps these indices to this page, so a newer page in
    /// the same slot is not removed.
    /// </summary>
    void OnDestroy()
    {
        //if this is the last instantiated page with this controller, unregister the page in the page controller
        if (mController && this == mController.GetPageAt(PageIndex, ChapterIndex))
        {
            mController.RemovePage(PageIndex, ChapterIndex);
        }
    }

    /// <summary>
    /// Moves by the offset according to PageChangeMode. Move snaps with animation and Jump places
    /// instantly. Fade starts the camera fade and jumps once the fade time plus 0.1 s has passed,
    /// returning true before the target is checked; a later FlickMove in that time replaces the
    /// stored target. Any other mode returns false.
    /// </summary>
    private bool FlickMove(int pageOffset, int chapterOffset)
    {
        FlickMoveNewIndexedPosition = new Point(mController.currentPageIndex + pageOffset, mController.currentChapterIndex + chapterOffset);

        switch(MasterData.PageChangeMode)
        {
            case MasterData.PageChangeModeEnum.Move:
                return this.MoveTo(pageOffset, chapterOffset, true);
            case MasterData.PageChangeModeEnum.Jump:
                return JumpTo(this.FlickMoveNewIndexedPosition.a, this.FlickMoveNewIndexedPosition.b);
            case MasterData.PageChangeModeEnum.Fade:
                CameraFadeController.instance.DoFade();
                Invoke("OnFadeInComplete", MasterData.PageChangeFadeTime + 0.1f);

                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Reached only through Invoke by its name string, so renaming it breaks the fade path.
    /// </summary>
    private void OnFadeInComplete()
    {
        JumpTo(this.FlickMoveNewIndexedPosition.a, this.FlickMoveNewIndexedPosition.b);
    }
}
