/*
 * Drags, drop areas and fit pieces are built under a page's "Content" child and moved by simulated
 * touch, and each test checks where a piece ends up and which events fire, in order. A test links
 * pieces to their areas or targets, activates the page, waits two frames, then records events into
 * the shared list. DragTo does the touch, the five moves and the release, then waits for the piece
 * to settle. Grouped pieces each sit in their own wrapper under a GroupComponent, whose grouping
 * manager is bound through its Reset method before the page is activated.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drags, drop areas and fit pieces placed on a page as a bundle holds them (grouped ones
/// under a GroupComponent with their grouping manager) and dragged by touch, on the page the start
/// opened, under its camera.
/// </summary>
public class DragDropTests : EngineTest
{
    /// <summary>
    /// Start point for a single piece; the second grouped piece starts at its negation, (0, 200). A
    /// miss must bring the piece back exactly here.
    /// </summary>
    static readonly Vector2 Origin = new Vector2(0, -200);
    /// <summary>
    /// Event names from every recorded component go into this one list, so their relative order can
    /// be asserted. xUnit makes a new instance per test, so each test starts with it empty.
    /// </summary>
    readonly List<string> raised = new List<string>();

    public DragDropTests()
    {
        // Each test gets a freshly opened page to build on.
        OpenPage();
    }

    [Fact]
    public void DraggedOntoItsAreaIsAcceptedRightAndElsewhereReturns()
    {
        GameObject page = OnPage("Content");
        DragBehaviour drag = Image("Apple", page, Origin).gameObject.AddComponent<DragBehaviour>();
        DropAreaComponent basket = Area("Basket", page, new Vector2(300, 0));
        // The link is made on both sides: the area allows the drag and the drag names the area as
        // right. The box gets neither, so a drop there is a miss.
        basket.allowedDragList.Add(drag);
        drag.rightDropAreaList.Add(basket);
        DropAreaComponent box = Area("Box", page, new Vector2(-300, 0));
        page.SetActive(true);
        // Recording starts only after activation and these frames, so anything raised while the
        // page starts up is left out of the asserted lists.
        Frames(2);
        RecordEvents(raised, drag, DragBehaviour.evDragCompletedRight, DragBehaviour.evDragCompletedWrong, DragBehaviour.evDragReseted);
        RecordEvents(raised, basket, DropAreaComponent.evAreaCompletedRight);

        // A drop on the unlinked box sends the piece back to Origin and raises only the reset
        // event.
        DragTo(drag.myComponent, box.position);
        Assert.Equal(Origin, drag.myComponent.position);
        Assert.False(drag.isComplete);
        Assert.Equal(new[] { DragBehaviour.evDragReseted }, raised);

        // A drop 40 right and 30 up from the basket's centre still counts, and the piece snaps to
        // the centre itself. The area's completion event comes before the drag's.
        DragTo(drag.myComponent, basket.position + new Vector2(40, 30));
        Assert.Equal(basket.position, drag.myComponent.position);
        Assert.True(drag.isRight);
        Assert.Same(drag, basket.snappedDragList[0]);
        Assert.Equal(new[] { DragBehaviour.evDragReseted, DropAreaComponent.evAreaCompletedRight, DragBehaviour.evDragCompletedRight }, raised);
    }

    [Fact]
    public void GroupOfDragsReportsItsResultOnlyOnceEveryDragIsPlaced()
    {
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        DragBehaviour[] drags = new DragBehaviour[2];
        for (int i = 0; i < 2; i++)
        {
            // Apple starts at (0, -200) with its area at (300, 0); Pear starts at (0, 200) with
            // its area at (-300, 0).
            UIImageComponent image = Image(i == 0 ? "Apple" : "Pear", Wrapper(group).gameObject, i == 0 ? Origin : -Origin);
            image.isGrouped = true;
            drags[i] = image.gameObject.AddComponent<DragBehaviour>();
            drags[i].OnAdd();
            DropAreaComponent area = Area(image.name + "Area", page, new Vector2(i == 0 ? 300 : -300, 0));
            area.allowedDragList.Add(drags[i]);
            drags[i].rightDropAreaList.Add(area);
        }
        DragGroupingManager manager = group.GetComponent<DragGroupingManager>();
        // Binding happens before activation, while both drags are already in the group.
        BindToGroup(manager);
        page.SetActive(true);
        Frames(2);
        RecordEvents(raised, manager, DragGroupingManager.evDragsCompletedRight);
        RecordEvents(raised, drags[0], DragBehaviour.evAllCompleted_ThisRight);

        DragTo(drags[0].myComponent, new Vector2(300, 0));
        // One drag placed right is not enough: neither the manager nor the drag reports yet.
        Assert.Empty(raised);

        DragTo(drags[1].myComponent, new Vector2(-300, 0));
        // With both placed, the drag's own all-completed event fires before the manager's.
        Assert.Equal(new[] { DragBehaviour.evAllCompleted_ThisRight, DragGroupingManager.evDragsCompletedRight }, raised);
    }

    [Fact]
    public void FitPieceSnapsWithinItsRadiusAndOtherwiseReturns()
    {
        GameObject page = OnPage("Content");
        FitBehaviour fit = Image("Apple", page, Origin).gameObject.AddComponent<FitBehaviour>();
        fit.completePosition = new Vector2(300, 0);
        fit.radius = 100;
        page.SetActive(true);
        Frames(2);
        RecordEvents(raised, fit, FitBehaviour.evSnappedRight, FitBehaviour.evReseted);

        // 200 straight above the target is twice the radius of 100, so the piece returns to
        // Origin.
        DragTo(fit.myComponent, fit.completePosition + new Vector2(0, 200));
        Assert.Equal(Origin, fit.myComponent.position);
        Assert.False(fit.isComplete);

        // The offset (-50, 60) is about 78.1 from the target (√6100), inside the radius, so the
        // piece snaps exactly onto completePosition.
        DragTo(fit.myComponent, fit.completePosition + new Vector2(-50, 60));
        Assert.Equal(fit.completePosition, fit.myComponent.position);
        Assert.True(fit.isRight);
        Assert.Equal(new[] { FitBehaviour.evReseted, FitBehaviour.evSnappedRight }, raised);
    }

    [Fact]
    public void GroupedFitPiecesAtTheirLayerDepthAreDraggedOntoTheirTargets()
    {
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        FitBehaviour[] fits = new FitBehaviour[2];
        for (int i = 0; i < 2; i++)
        {
            UIImageComponent image = Image(i == 0 ? "Apple" : "Pear", Wrapper(group).gameObject, i == 0 ? Origin : -Origin);
            image.isGrouped = true;
            fits[i] = image.gameObject.AddComponent<FitBehaviour>();
            fits[i].completePosition = new Vector2(i == 0 ? 300 : -300, 0);
            fits[i].radius = 100;
            fits[i].OnAdd();
        }
        FitGroupingManager manager = group.GetComponent<FitGroupingManager>();
        BindToGroup(manager);
        page.SetActive(true);
        Frames(2);
        RecordEvents(raised, manager, FitGroupingManager.evCompletedRight);
        // LayerManager put the pieces in layer 1, far in front of the page.
        Assert.Equal(-2000f, fits[0].transform.localPosition.z);

        // About 78.1 from the target, inside the radius: the piece snaps, but the group stays
        // silent until the second piece is in place.
        DragTo(fits[0].myComponent, new Vector2(300, 0) + new Vector2(-50, 60));
        Assert.Equal(new Vector2(300, 0), fits[0].myComponent.position);
        Assert.True(fits[0].isRight);
        Assert.Empty(raised);

        // The offset (40, -30) is 50 from the target, so the second piece snaps and the manager
        // reports once.
        DragTo(fits[1].myComponent, new Vector2(-300, 0) + new Vector2(40, -30));
        Assert.Equal(new Vector2(-300, 0), fits[1].myComponent.position);
        Assert.True(fits[1].isRight);
        Assert.Equal(new[] { FitGroupingManager.evCompletedRight }, raised);
    }

    // Touches the item, drags it in steps to the page point and lifts, then lets it settle.
    static void DragTo(BaseComponent item, Vector2 target)
    {
        // The start is read before touching, so each step is interpolated from where the piece
        // actually is.
        Vector2 from = item.position;
        Input.BeginTouch(0, PageToScreen(from));
        Frames(2);
        for (int i = 1; i <= 5; i++)
        {
            // Steps land at 1/5 through 5/5 of the way; from (0, -200) to (300, 0) the first is
            // (60, -160) and the last is the target itself.
            Input.MoveTouch(0, PageToScreen(Vector2.Lerp(from, target, i / 5f)));
            Frames(2);
        }
        Input.EndTouch(0);
        // Sixty frames after the release give the return or snap time to finish before positions
        // are asserted.
        Frames(60);
    }

    // The editor's Reset message, sent when the manager was added, binds it to its group.
    static void BindToGroup(BaseGroupingManager manager)
    {
        // Reset is non-public on BaseGroupingManager, so it is found and called through
        // reflection.
        typeof(BaseGroupingManager).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
    }

    static UIImageComponent Image(string name, GameObject parent, Vector2 position)
    {
        GameObject go = UiChild(parent.transform, name);
        go.transform.localPosition = position;
        UIImageComponent image = go.AddComponent<UIImageComponent>();
        // The UI Image and the BoxCollider are assigned to the component's own fields, not just
        // added to the object.
        image.mainImage = go.AddComponent<Image>();
        image.col = go.AddComponent<BoxCollider>();
        return image;
    }

    static DropAreaComponent Area(string name, GameObject page, Vector2 position)
    {
        // Areas are plain children of the page, unlike pieces, which are made with UiChild.
        GameObject go = Child(page.transform, name);
        go.transform.localPosition = position;
        return go.AddComponent<DropAreaComponent>();
    }
}
