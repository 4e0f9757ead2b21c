using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Scratch-off and trace placed on a page (Image3D quad with its collider) and driven by
/// touches through TouchScript, on the page the start opened, under its camera. The 64x64 image
/// spans page points -32..32, so mask pixel = page point + 32.
/// </summary>
public class ScratchTraceTests : EngineTest
{
    private readonly List<string> exceptions;

    public ScratchTraceTests()
    {
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    [Fact]
    public void ScratchingByTouchRevealsTheMaskAndCompletesAtTheThreshold()
    {
        ScratchOffComponent scratch = BuildScratchOff(ScratchOffComponent.ScratchMode.ERASE);
        int touched = 0, completed = 0;
        scratch.touchedMaskEvent += (s, e) => touched++;
        scratch.completedMaskEvent += (s, e) => completed++;
        Texture2D mask = (Texture2D)scratch.mainImage.texture;

        // One dab in the middle clears a circle only: not enough to complete.
        TapOnPage(Vector3.zero);
        Assert.Equal(1, touched);
        Assert.Equal(0f, mask.GetPixel(32, 32).a);
        Assert.Equal(1f, mask.GetPixel(2, 2).a);
        Assert.Equal(0, completed);

        // Scratching three rows over the whole width passes the 50% threshold on release.
        Drag(new Vector2(-30, -22), new Vector2(30, -22), new Vector2(30, 0), new Vector2(-30, 0), new Vector2(-30, 22), new Vector2(30, 22));
        Assert.Equal(1, completed);
        Frames(30); // the auto-complete fade (0.2 s) clears what is left
        foreach (Color pixel in mask.GetPixels())
            Assert.Equal(0f, pixel.a);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void MagicLineRevealsWhatIsLeftOfTheTouchAndFollowsTheDrag()
    {
        ScratchOffComponent scratch = BuildScratchOff(ScratchOffComponent.ScratchMode.MAGICLINE);
        int completed = 0;
        scratch.completedMaskEvent += (s, e) => completed++;
        Texture2D mask = (Texture2D)scratch.mainImage.texture;
        // It starts at magicStart (0.5): the left half is revealed.
        Assert.Equal(0f, mask.GetPixel(10, 32).a);
        Assert.Equal(1f, mask.GetPixel(50, 32).a);

        // Dragging the line back to a quarter covers the right part again, short of completion.
        Drag(new Vector2(0, 0), new Vector2(-16, 0));
        Assert.Equal(0f, mask.GetPixel(10, 32).a);
        Assert.Equal(1f, mask.GetPixel(30, 32).a);
        Assert.Equal(0, completed);

        // Dragging it to the right edge completes.
        Drag(new Vector2(-16, 0), new Vector2(10, 0), new Vector2(31, 0));
        Assert.Equal(0f, mask.GetPixel(50, 32).a);
        Assert.Equal(1, completed);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TracingAlongThePathCompletesRightOnce()
    {
        TraceComponent trace = BuildTrace();
        int right = 0, wrong = 0;
        trace.completedTraceRightEvent += (s, e) => right++;
        trace.completedTraceWrongEvent += (s, e) => wrong++;

        // The path is the white band of rows 24..39; the finger follows it from end to end.
        Drag(new Vector2(-30, 0), new Vector2(-15, 0), new Vector2(0, 0), new Vector2(15, 0), new Vector2(30, 0));
        Assert.Equal(1, right);
        Assert.Equal(0, wrong);
        Frames(30); // the completion fade fills the whole path
        Texture2D mask = (Texture2D)trace.mainImage.texture;
        Assert.Equal(1f, mask.GetPixel(0, 24).a);
        Assert.Equal(0f, mask.GetPixel(0, 60).a);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void TracingOffThePathCompletesWrong()
    {
        TraceComponent trace = BuildTrace();
        int right = 0, wrong = 0;
        trace.completedTraceRightEvent += (s, e) => right++;
        trace.completedTraceWrongEvent += (s, e) => wrong++;

        Drag(new Vector2(-30, -24), new Vector2(0, -24), new Vector2(30, -24));
        Assert.Equal(0, right);
        Assert.Equal(1, wrong);
        Assert.Empty(exceptions);
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static ScratchOffComponent BuildScratchOff(ScratchOffComponent.ScratchMode mode)
    {
        GameObject root = OnPage("Scratch Off");
        ScratchOffComponent scratch = root.AddComponent<ScratchOffComponent>();
        scratch.mainImage = Quad(root.transform, "Main", true);
        scratch.handleContainer = Child(root.transform, "Handle Container");
        scratch.imageHandle = Quad(scratch.handleContainer.transform, "Handle", true);
        scratch.imageSeparator = Quad(scratch.handleContainer.transform, "Separator", true);
        scratch.radius = 12;
        scratch.softness = 2;
        scratch.scratchMode = mode;
        // What the editor does when the author picks the picture.
        scratch.SetMaskTexture(Filled(64, 64, Color.gray), new UserData(64, 64, true));
        root.SetActive(true);
        Frames(2);
        return scratch;
    }

    private static TraceComponent BuildTrace()
    {
        GameObject root = OnPage("Trace");
        TraceComponent trace = root.AddComponent<TraceComponent>();
        trace.mainImage = Quad(root.transform, "Main", true);
        trace.radius = 8;
        trace.softness = 2;
        Texture2D art = Filled(64, 64, Color.black);
        for (int y = 24; y < 40; y++)
            for (int x = 0; x < 64; x++)
                art.SetPixel(x, y, Color.white);
        art.Apply();
        trace.SetMaskTexture(art, new UserData(64, 64, false));
        root.SetActive(true);
        Frames(2);
        return trace;
    }

    private static Texture2D Filled(int w, int h, Color color)
    {
        Texture2D t = new Texture2D(w, h);
        Color[] pixels = new Color[w * h];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        t.SetPixels(pixels);
        t.Apply();
        return t;
    }

    // ---- touch -------------------------------------------------------------------------------

    /// <summary>One finger down at the first page point, through the others in steps of 4 page
    /// units, then up.</summary>
    private static void Drag(params Vector2[] points)
    {
        Input.BeginTouch(0, PageToScreen(points[0]));
        Frames(1);
        for (int i = 1; i < points.Length; i++)
        {
            Vector2 from = points[i - 1], to = points[i];
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(from, to) / 4f));
            for (int s = 1; s <= steps; s++)
            {
                Input.MoveTouch(0, PageToScreen(Vector2.Lerp(from, to, s / (float)steps)));
                Frames(1);
            }
        }
        Input.EndTouch(0);
        Frames(1);
    }
}
