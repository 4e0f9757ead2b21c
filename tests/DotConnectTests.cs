using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A connect-the-dots figure hosted by an external module on the page the start opened from its
/// bundle, its dots touched and dragged through the start's camera.
/// </summary>
public class DotConnectTests : EngineTest
{
    readonly List<string> raised = new List<string>();
    DotConnectController dots;

    [Theory]
    [InlineData(DotConnectController.DotConnectMode.DRAG)]
    [InlineData(DotConnectController.DotConnectMode.TAP)]
    public void DotsTouchedInOrderCompleteTheFigure(DotConnectController.DotConnectMode mode)
    {
        PlaceFigure(mode, false);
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
        Assert.NotNull(dots.dotTexture);
        Assert.Same(dots.dotTexture, dots.GetDotsBehaviours[0].dotRawImage.texture); // the start's placeholder art
        Assert.Equal(new[] { "Dot Connected", "First Dot Connected", "Dot Connected", "All Dots Connected" }, raised);
    }

    // A drag from the first dot through the others and back through the first, lifted beside it;
    // the same drag begun beside the first dot (no dot holds the touch: only the controller's check
    // each frame follows it), and with another finger resting on the page first (that check follows
    // the resting finger: only the gesture of the dot the drag began on follows the drag).
    [Theory]
    [InlineData("from the first dot")]
    [InlineData("from beside the first dot")]
    [InlineData("with another finger resting on the page")]
    public void DragBackThroughTheFirstDotClosesACircuit(string how)
    {
        PlaceFigure(DotConnectController.DotConnectMode.DRAG, true);
        if (how == "with another finger resting on the page")
        {
            Input.BeginTouch(1, PageToScreen(new Vector2(0, -300)));
            Frames(3);
        }
        Vector2 beside = new Vector2(-260, 0);
        if (how == "from beside the first dot")
            Drag(beside, new Vector2(-200, 0), new Vector2(0, 0), new Vector2(200, 0), new Vector2(-200, 0), beside);
        else
            Drag(new Vector2(-200, 0), new Vector2(0, 0), new Vector2(200, 0), new Vector2(-200, 0), beside);

        Assert.Equal(3, dots.GetLinksNumber);
        Assert.Equal(1, dots.lastConnected);
        Assert.Equal(new[] { "Dot Connected", "First Dot Connected", "Dot Connected", "Dot Connected", "All Dots Connected" }, raised);
    }

    [Fact]
    public void DotOutOfOrderIsRefused()
    {
        PlaceFigure(DotConnectController.DotConnectMode.DRAG, false);
        Drag(new Vector2(-200, 0), new Vector2(200, 0));
        Drag(new Vector2(0, 0), new Vector2(200, 0));

        Assert.Equal(0, dots.GetLinksNumber);
        Assert.Empty(raised);
    }

    // Hidden and shown by its visibility, the figure keeps the learner's link; disabled and enabled
    // again, each touch still reaches it once, so the drag finishes the figure.
    [Fact]
    public void AFigureHiddenShownAndEnabledAgainKeepsItsLinksAndIsFinishedByADrag()
    {
        PlaceFigure(DotConnectController.DotConnectMode.DRAG, false);
        ExternalModuleComponent host = Object.FindObjectOfType<ExternalModuleComponent>();
        Drag(new Vector2(-200, 0), new Vector2(0, 0));
        Assert.Equal(1, dots.GetLinksNumber);

        host.visibleSelf = false;
        Assert.False(dots.GetDotsBehaviours[1].lineRenderer.enabled);
        host.visibleSelf = true;
        Frames(3);
        Assert.Equal(1, dots.GetLinksNumber);
        Assert.True(dots.GetDotsBehaviours[1].lineRenderer.enabled);
        Assert.Equal(new[] { "Dot Connected", "First Dot Connected" }, raised);

        host.gameObject.SetActive(false);
        Frames(1);
        host.gameObject.SetActive(true);
        Frames(3);
        List<string> log = RecordLog();
        Drag(new Vector2(0, 0), new Vector2(200, 0));
        Assert.Single(log, "OnTouchBegan=1");
        Assert.Equal(2, dots.GetLinksNumber);
        Assert.Equal(new[] { "Dot Connected", "First Dot Connected", "Dot Connected", "All Dots Connected" }, raised);
    }

    // Unlinking all says once that all are disconnected. In turn-off mode a linked figure is undone
    // by touching a dot, and the drag back onto the first dot, which nothing links into, goes on
    // from that dot.
    [Fact]
    public void UnlinkingAllSaysSoOnceAndUndoingTheFirstLinkKeepsTheDragOnTheFirstDot()
    {
        PlaceFigure(DotConnectController.DotConnectMode.DRAG, false);
        ExternalModuleComponent host = Object.FindObjectOfType<ExternalModuleComponent>();
        Drag(new Vector2(-200, 0), new Vector2(0, 0));
        raised.Clear();
        host.FireAction(DotConnectController.actionTurnOffAllConections);
        Assert.Equal(new[] { "Dot DisConnected", "All Dots Disconnected", "Dot DisConnected" }, raised);

        dots.Sequential = false;
        dots.allowTurnOffDots = true;
        host.FireAction(DotConnectController.actionTurnOnAllConnections);
        Input.BeginTouch(0, PageToScreen(new Vector2(0, 0)));
        Frames(3);
        Input.MoveTouch(0, PageToScreen(new Vector2(-200, 0)));
        Frames(3);
        Assert.Equal(new[] { 0 }, dots.indiceStackInput);
        Input.EndTouch(0);
        Frames(3);
        Assert.Equal(new[] { -1, -1, 1 }, dots.GetDotsBehaviours.Select(d => d.indiceLinked));
    }

    [Fact]
    public void AMovedPointKeepsItsPlaceAndADotForEachPoint()
    {
        PlaceFigure(DotConnectController.DotConnectMode.DRAG, false);
        Assert.True(dots.MovePoint(new Vector2(0, 0), new Vector2(0, 100)));

        Assert.Equal(new[] { "0=-200,0", "1=0,100", "2=200,0" }, dots.GetDotsBehaviours.Select(d => d.name));
    }

    // Touches down on the first page point, moves over the others in turn and lifts on the last.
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

    // Opens the page with its bundle holding, as the editor saved it, an external module hosting a
    // sequential figure of three points placed with AddPoint, a circuit or not.
    void PlaceFigure(DotConnectController.DotConnectMode mode, bool circuit)
    {
        OpenPage(page =>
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
            ExternalModuleComponent host = Child(page.transform, "ExternalModule").AddComponent<ExternalModuleComponent>();
            host.transform.localPosition = new Vector3(0, 0, -1);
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
            controller.allowCircuit = circuit;
            controller.dotConnectMode = mode;
            controller.allowDirectMode = true;
            controller.InitializeMaterials();
            controller.AddPoint(new Vector2(-200, 0));
            controller.AddPoint(new Vector2(0, 0));
            controller.AddPoint(new Vector2(200, 0));
        });
        dots = Object.FindObjectOfType<DotConnectController>();
        string[] names;
        dots.GetEvents(out names);
        RecordEvents(raised, Object.FindObjectOfType<ExternalModuleComponent>(), names);
        Frames(3);
    }
}
