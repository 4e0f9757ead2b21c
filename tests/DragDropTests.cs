using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DragDropTests : EngineTest
{
    static readonly Vector2 Start = new Vector2(0, -200);
    readonly List<string> raised = new List<string>();

    public DragDropTests()
    {
        // 1 world unit per pixel; the page's origin is at the middle of the screen.
        Screen.SetSize(1000, 1000);
        OnePixelPerUnitCamera(-100);
        AddTouchManager();
    }

    [Fact]
    public void DraggedOntoItsAreaIsAcceptedRightAndElsewhereReturns()
    {
        GameObject page = OpenPage(fit: false);
        DragBehaviour drag = page.GetComponentInChildren<DragBehaviour>();
        DropAreaComponent basket = page.transform.Find("Basket").GetComponent<DropAreaComponent>();
        DropAreaComponent box = page.transform.Find("Box").GetComponent<DropAreaComponent>();
        RecordEvents(raised, drag, DragBehaviour.evDragCompletedRight, DragBehaviour.evDragCompletedWrong, DragBehaviour.evDragReseted);
        RecordEvents(raised, basket, DropAreaComponent.evAreaCompletedRight);

        DragTo(drag.myComponent, box.position);
        Assert.Equal(Start, drag.myComponent.position);
        Assert.False(drag.isComplete);
        Assert.Equal(new[] { DragBehaviour.evDragReseted }, raised);

        DragTo(drag.myComponent, basket.position + new Vector2(40, 30));
        Assert.Equal(basket.position, drag.myComponent.position);
        Assert.True(drag.isRight);
        Assert.Same(drag, basket.snappedDragList[0]);
        Assert.Equal(new[] { DragBehaviour.evDragReseted, DropAreaComponent.evAreaCompletedRight, DragBehaviour.evDragCompletedRight }, raised);
    }

    [Fact]
    public void GroupOfDragsReportsItsResultOnlyOnceEveryDragIsPlaced()
    {
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            GroupComponent group = new GameObject("Group").AddComponent<GroupComponent>();
            group.transform.SetParent(page.transform, false);
            foreach (string name in new[] { "Apple", "Pear" })
            {
                GameObject wrapper = Child(group.transform, name + "Wrapper");
                UIImageComponent image = Image(name, wrapper, name == "Apple" ? Start : -Start);
                image.isGrouped = true;
                DragBehaviour drag = image.gameObject.AddComponent<DragBehaviour>();
                drag.OnAdd();
                DropAreaComponent area = Area(name + "Area", page, new Vector2(name == "Apple" ? 300 : -300, 0));
                area.allowedDragList.Add(drag);
                drag.rightDropAreaList.Add(area);
            }
            // The editor's Reset message, sent when the manager was added, binds it to the group.
            typeof(BaseGroupingManager).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(group.GetComponent<DragGroupingManager>(), null);
            return page;
        });
        GameObject page = Object.Instantiate(pagePrefab, new GameObject("MasterRoot(Clone)").transform);
        Frames(2);
        DragGroupingManager manager = page.GetComponentInChildren<DragGroupingManager>();
        RecordEvents(raised, manager, DragGroupingManager.evDragsCompletedRight);
        RecordEvents(raised, page.GetComponentInChildren<DragBehaviour>(), DragBehaviour.evAllCompleted_ThisRight);
        BaseComponent apple = page.transform.Find("Group/AppleWrapper/Apple").GetComponent<BaseComponent>();
        BaseComponent pear = page.transform.Find("Group/PearWrapper/Pear").GetComponent<BaseComponent>();

        DragTo(apple, new Vector2(300, 0));
        Assert.Empty(raised);

        DragTo(pear, new Vector2(-300, 0));
        Assert.Equal(new[] { DragBehaviour.evAllCompleted_ThisRight, DragGroupingManager.evDragsCompletedRight }, raised);
    }

    [Fact]
    public void FitPieceSnapsWithinItsRadiusAndOtherwiseReturns()
    {
        GameObject page = OpenPage(fit: true);
        FitBehaviour fit = page.GetComponentInChildren<FitBehaviour>();
        RecordEvents(raised, fit, FitBehaviour.evSnappedRight, FitBehaviour.evReseted);

        DragTo(fit.myComponent, fit.completePosition + new Vector2(0, 200));
        Assert.Equal(Start, fit.myComponent.position);
        Assert.False(fit.isComplete);

        DragTo(fit.myComponent, fit.completePosition + new Vector2(-50, 60));
        Assert.Equal(fit.completePosition, fit.myComponent.position);
        Assert.True(fit.isRight);
        Assert.Equal(new[] { FitBehaviour.evReseted, FitBehaviour.evSnappedRight }, raised);
    }

    // Touches the item, drags it in steps to the page point and lifts, then lets it settle.
    static void DragTo(BaseComponent item, Vector2 target)
    {
        Vector2 from = item.position;
        Input.BeginTouch(0, PageToScreen(from));
        Frames(2);
        for (int i = 1; i <= 5; i++)
        {
            Input.MoveTouch(0, PageToScreen(Vector2.Lerp(from, target, i / 5f)));
            Frames(2);
        }
        Input.EndTouch(0);
        Frames(60);
    }

    // The page as its bundle holds it: an image with a drag behaviour whose right area is the
    // basket (the box does not take it), or an image with a fit behaviour aimed at (300, 0).
    static GameObject OpenPage(bool fit)
    {
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            UIImageComponent image = Image("Apple", page, Start);
            if (fit)
            {
                FitBehaviour piece = image.gameObject.AddComponent<FitBehaviour>();
                piece.completePosition = new Vector2(300, 0);
                piece.radius = 100;
            }
            else
            {
                DragBehaviour drag = image.gameObject.AddComponent<DragBehaviour>();
                DropAreaComponent basket = Area("Basket", page, new Vector2(300, 0));
                basket.allowedDragList.Add(drag);
                drag.rightDropAreaList.Add(basket);
                Area("Box", page, new Vector2(-300, 0));
            }
            return page;
        });
        GameObject live = Object.Instantiate(pagePrefab, new GameObject("MasterRoot(Clone)").transform);
        Frames(2);
        return live;
    }

    static UIImageComponent Image(string name, GameObject parent, Vector2 position)
    {
        GameObject go = UiChild(parent.transform, name);
        go.transform.localPosition = position;
        UIImageComponent image = go.AddComponent<UIImageComponent>();
        image.mainImage = go.AddComponent<Image>();
        image.col = go.AddComponent<BoxCollider>();
        return image;
    }

    static DropAreaComponent Area(string name, GameObject page, Vector2 position)
    {
        GameObject go = Child(page.transform, name);
        go.transform.localPosition = position;
        return go.AddComponent<DropAreaComponent>();
    }
}
