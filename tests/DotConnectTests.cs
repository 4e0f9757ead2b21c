using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DotConnectTests : EngineTest
{
    readonly List<string> raised = new List<string>();
    DotConnectController dots;

    public DotConnectTests()
    {
        // 1 world unit per pixel; the page's origin is at the middle of the screen.
        Screen.SetSize(1000, 1000);
        OnePixelPerUnitCamera(-100);
        AddTouchManager();
    }

    [Theory]
    [InlineData(DotConnectController.DotConnectMode.DRAG)]
    [InlineData(DotConnectController.DotConnectMode.TAP)]
    public void DotsTouchedInOrderCompleteTheFigure(DotConnectController.DotConnectMode mode)
    {
        OpenPage(mode);
        if (mode == DotConnectController.DotConnectMode.DRAG)
        {
            Drag(new Vector2(-200, 0), new Vector2(0, 0), new Vector2(200, 0));
        }
        else
        {
            // Each link is a tap on its start and a tap on its end.
            foreach (Vector2 point in new[] { new Vector2(-200, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(200, 0) })
                Drag(point);
        }

        Assert.Equal(2, dots.GetLinksNumber);
        Assert.Equal(3, dots.lastConnected);
        Assert.Equal(new[] { "Dot Connected", "First Dot Connected", "Dot Connected", "All Dots Connected" }, raised);
    }

    [Fact]
    public void DotOutOfOrderIsRefused()
    {
        OpenPage(DotConnectController.DotConnectMode.DRAG);
        Drag(new Vector2(-200, 0), new Vector2(200, 0));
        Drag(new Vector2(0, 0), new Vector2(200, 0));

        Assert.Equal(0, dots.GetLinksNumber);
        Assert.Empty(raised);
    }

    // Touches down on the first point, moves over the others in turn and lifts on the last.
    void Drag(params Vector2[] points)
    {
        Input.BeginTouch(0, PageToScreen(points[0]));
        Frames(3);
        for (int i = 1; i < points.Length; i++)
        {
            Input.MoveTouch(0, PageToScreen(points[i]));
            Frames(3);
        }
        Input.EndTouch(0);
        Frames(3);
    }

    // The page as its bundle holds it: an external module hosting a sequential figure of three
    // points that the editor placed (AddPoint) before the page was saved.
    void OpenPage(DotConnectController.DotConnectMode mode)
    {
        GameObject dotPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject go = new GameObject("Dot");
            Child(go.transform, "DotImage").AddComponent<RawImage>();
            Child(go.transform, "Label").AddComponent<Text>();
            Child(go.transform, "LineRenderer").AddComponent<LineRenderer>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<DotBehaviour>();
            return go;
        });
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            ExternalModuleComponent host = Child(page.transform, "ExternalModule").AddComponent<ExternalModuleComponent>();
            GameObject module = Child(host.transform, "DotConnect");
            module.AddComponent<Canvas>();
            module.AddComponent<BoxCollider>();
            Child(module.transform, "Background").AddComponent<RawImage>();
            Child(module.transform, "Dots");
            DotConnectController controller = module.AddComponent<DotConnectController>();
            host.theObject = module;
            host.objectManager = controller;
            controller.linkingLineRenederer = Child(module.transform, "LinkingLineRenderer").AddComponent<LineRenderer>();
            controller.dotPrefab = dotPrefab;
            controller.backgroundTexture = new Texture2D(600, 200);
            controller.dotSize = new Vector2(50, 50);
            controller.scalerDotSize = 1;
            controller.scalerColliderDotSize = 1;
            controller.Sequential = true;
            controller.dotConnectMode = mode;
            controller.allowDirectMode = true;
            controller.InitializeMaterials();
            controller.AddPoint(new Vector2(-200, 0));
            controller.AddPoint(new Vector2(0, 0));
            controller.AddPoint(new Vector2(200, 0));
            return page;
        });

        GameObject live = Object.Instantiate(pagePrefab, new GameObject("MasterRoot(Clone)").transform);
        dots = live.GetComponentInChildren<DotConnectController>();
        ExternalModuleComponent hostLive = live.GetComponentInChildren<ExternalModuleComponent>();
        string[] names;
        dots.GetEvents(out names);
        RecordEvents(raised, hostLive, names);
        Frames(3);
    }
}
