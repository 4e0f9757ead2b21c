/*
 * Drives the inline, uGUI and fullscreen video components and the desktop media player against one
 * built-in movie, checking event order, seek positions and displayed time. Before the page opens,
 * the constructor writes the movie file into a copied content folder and sets its duration to 2 s,
 * so every test sees a two-second movie. Tests advance time with Frames, and the asserted ranges
 * match about 1000 ms of playback per 60 frames. The two builders assemble the video prefabs in
 * code: the inline one part by part, the uGUI one by reflecting over the component's public
 * fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Video players placed on the page the start opened, touched through its camera and played
/// through the desktop media player.
/// </summary>
public class VideoTests : EngineTest
{
    public VideoTests()
    {
        // The built-in video as a player build ships it: StreamingAssets/video/<Name>.lumiere in
        // the data folder, which is the book's content folder.
        string content = CopySampleContent(master => master);
        string video = Path.Combine(content, "StreamingAssets", "video");
        Directory.CreateDirectory(video);
        File.WriteAllBytes(Path.Combine(video, "Intro.lumiere"), new byte[] { 1, 2, 3 });
        // The duration is registered under the bare name Intro, and players report it in
        // milliseconds, so 2 s appears as GetDuration() == 2000.
        MovieTexture.SetDuration("Intro", 2f);
        OpenPage(content: content);
    }

    [Fact]
    public void InlineVideoPlaysPausesAndEndsThroughTheDesktopPlayer()
    {
        GameObject page = OnPage("Content");
        VideoInlineComponent video = NewInlineVideo(page.transform);
        List<string> events = new List<string>();
        List<int> access = new List<int>();
        video.videoStartedEvent += (s, e) => events.Add("started");
        video.videoPausedEvent += (s, e) => events.Add("paused");
        video.videoResumedEvent += (s, e) => events.Add("resumed");
        video.videoRegisteredCompleteEvent += (s, e) => events.Add("complete");
        video.videoEndedEvent += (s, e) => events.Add("ended");
        video.videoResetedEvent += (s, e) => events.Add("reset");
        video.onAccessComponentEvent += a => access.Add(a);
        page.SetActive(true);
        Frames(70);                                  // the movie loads (the player waits a second)
        Assert.Equal(2000, video.mediaPlayer.GetDuration());

        // Thirty frames after play, the position is expected near 500 ms, between 400 and 600.
        TapOnPage(video.imagePlay);
        Frames(30);
        int position = video.mediaPlayer.GetSeekPosition();
        Assert.InRange(position, 400, 600);
        TapOnPage(video.mainImage);                        // a tap on the picture pauses
        Frames(30);
        // While paused, the position must stay within 50 ms of where it was.
        Assert.InRange(video.mediaPlayer.GetSeekPosition(), position, position + 50);
        TapOnPage(video.mainImage);
        // 150 frames, about 2.5 s, outlast the remaining playback, so the movie runs to its end.
        // The expected order after that is complete, ended, then reset.
        Frames(150);

        Assert.Equal(new[] { "started", "paused", "resumed", "complete", "ended", "reset" }, events);
        // Only the first three access codes are checked, so later accesses may add more.
        Assert.Equal(new[] { 1, 2, 3 }, access.GetRange(0, 3));
        Assert.Equal(0, video.mediaPlayer.GetSeekPosition());
    }

    [Fact]
    public void DesktopPlayerReportsTheEndOfTheMovieOrLoopsIt()
    {
        GameObject go = new GameObject("Player");
        PIMediaPlayer player = PlatformManagerFactory.AddMediaPlayer(go);
        Assert.IsType<PIMediaPlayer_Desktop>(player);
        int ready = 0, ended = 0;
        player.ReadyEvent += (s, e) => ready++;
        // The end handler counts the event and then calls Stop on the player.
        player.StopEvent += (s, e) => { ended++; player.Stop(); };
        player.SetFilePath("video/Intro.mp4");
        player.Play();                               // queued until the movie has loaded
        // Seventy frames cover the load, and ReadyEvent must fire exactly once.
        Frames(70);
        Assert.Equal(1, ready);
        Frames(60);
        // 60 more frames put the position between 1000 and 1300 ms, still short of the 2000 ms
        // end.
        Assert.InRange(player.GetSeekPosition(), 1000, 1300);
        Assert.Equal(0, ended);
        // 80 further frames pass the end, so StopEvent fires once.
        Frames(80);
        Assert.Equal(1, ended);

        player.SetLoop(true);
        player.Play();
        // With looping on, 150 frames wrap past the 2 s end without another StopEvent. That leaves
        // the position about 300-600 ms into the second pass.
        Frames(150);
        Assert.Equal(1, ended);
        Assert.InRange(player.GetSeekPosition(), 300, 600);   // started over after 2 s
    }

    [Fact]
    public void ADesktopPlayerUnloadedWhileLoadingOrPlayingLoadsItsMovieAgainAndStops()
    {
        // Exceptions logged by Unity are collected so the test can assert that neither unload
        // raised one.
        List<string> exceptions = RecordLog(LogType.Exception);
        PIMediaPlayer player = PlatformManagerFactory.AddMediaPlayer(new GameObject("Player"));
        int ready = 0;
        player.ReadyEvent += (s, e) => ready++;
        player.Load("video/Intro.mp4");
        Frames(10);
        player.UnLoad();                             // while the movie loads
        // Loading again right after the unload must give exactly one ReadyEvent, so the abandoned
        // first load is not reported as ready.
        player.Load("video/Intro.mp4");
        Frames(70);
        Assert.Equal(1, ready);

        player.Play();
        Frames(10);
        player.UnLoad();                             // while it plays
        Frames(10);
        // Unloading while playing is expected to reset the seek position to 0.
        Assert.Equal(0, player.GetSeekPosition());
        Assert.Empty(exceptions);
    }

    [Fact]
    public void UiVideoPlayedByItsButtonEndsWhenTheDesktopPlayerReportsTheEnd()
    {
        GameObject page = OnPage("Content");
        UIVideoComponent video = NewUiVideo(page.transform);
        List<string> events = new List<string>();
        video.videoLoadedEvent += (s, e) => events.Add("loaded");
        video.videoStartedEvent += (s, e) => events.Add("started");
        video.videoPausedEvent += (s, e) => events.Add("paused");
        video.videoRegisteredCompleteEvent += (s, e) => events.Add("complete");
        video.videoEndedEvent += (s, e) => events.Add("ended");
        video.videoStoppedEvent += (s, e) => events.Add("stopped");
        page.SetActive(true);
        Frames(1);

        Click(video.playPauseButton);                // not loaded yet: the play waits for it
        Frames(70);
        // The click made before loading is kept: once the movie loads, playback starts without
        // another click.
        Assert.Equal(new[] { "loaded", "started" }, events);
        Frames(30);
        Click(video.playPauseButton);
        // The pause is raised by the click itself, without waiting for a frame.
        Assert.Equal("paused", events[2]);
        Click(video.playPauseButton);
        Frames(150);

        // Resuming raises started again, and the end produces complete, ended and stopped in that
        // order.
        Assert.Equal(new[] { "loaded", "started", "paused", "started", "complete", "ended", "stopped" }, events);
        // After the stop, the time text shows position 00:00 against the 2 s duration, with a
        // space on each side.
        Assert.Equal(" 00:00 / 00:02 ", video.timeText.text);
    }

    [Fact]
    public void FullscreenVideoButtonPlaysTheBuiltInMovie()
    {
        GameObject page = OnPage("Content");
        VideoComponent video = AddFullscreenVideo(Child(page.transform, "Video"), new Vector2(200, 150));
        page.SetActive(true);
        List<string> events = new List<string>();
        video.videoStartedEvent += (s, e) => events.Add("started");
        video.videoFinishedEvent += (s, e) => events.Add("finished");
        Frames(1);

        // A tap raises both started and finished with no frame in between, so the fullscreen path
        // completes at once. The movie handed to Handheld is video/Intro.mp4, though this test
        // sets no path on the component.
        TapOnPage(video.bgImage);
        Assert.Equal("video/Intro.mp4", Handheld.lastMovie);
        Assert.Equal(new[] { "started", "finished" }, events);
        Assert.True(Screen.autorotateToPortrait);     // the movie may turn with the device
    }

    // ---- page setup ----

    /// <summary>The inline video prefab: picture, control bar with play, stop, seek and cursor, and the play icon.</summary>
    private static VideoInlineComponent NewInlineVideo(Transform page)
    {
        GameObject go = Child(page, "VideoInline");
        VideoInlineComponent video = go.AddComponent<VideoInlineComponent>();
        video.mainImage = QuadButton(go.transform, "Picture");
        video.controlBar = Child(go.transform, "ControlBar").transform;
        video.imageBar = Quad(video.controlBar, "Bar");
        video.imageBar.currentSize = new Vector2(440, 40);
        video.imagePlay = QuadButton(video.controlBar, "Play");
        video.imageStop = QuadButton(video.controlBar, "Stop");
        video.imageSeek = Quad(video.controlBar, "Seek");
        // Picture, play, stop and the play icon are tappable quads. Seek gets its own BoxCollider,
        // while the bar and cursor get none.
        video.imageSeek.gameObject.AddComponent<BoxCollider>();
        video.imageCursor = Quad(video.controlBar, "Cursor");
        video.imagePlayOverlay = QuadButton(go.transform, "PlayIcon");
        video.videoPath = "clips/intro.mp4";
        video.storageMode = VideoInlineComponent.StorageMode.BuiltIn;
        // Empty _ranges and _rangesCheck arrays are set together, so the video has no ranges to
        // check.
        SetField(video, "_ranges", new Vector2[0]);
        SetField(video, "_rangesCheck", new bool[0]);
        return video;
    }

    /// <summary>The uGUI video prefab: every part the component names is a child with its UI
    /// component; the play/pause button is wired to TogglePlayPause as the prefab wires it.</summary>
    private static UIVideoComponent NewUiVideo(Transform page)
    {
        GameObject go = UiChild(page, "UIVideo");
        go.AddComponent<Canvas>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<UnityEngine.UI.Image>();      // the fullscreen backdrop
        UIVideoComponent video = go.AddComponent<UIVideoComponent>();
        // Every public instance field is filled by its type. Sprite fields get a fresh 4 by 4
        // sprite, fields of any Component type get a child named after the field, and all other
        // fields are left alone.
        foreach (FieldInfo f in typeof(UIVideoComponent).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(Sprite))
            {
                f.SetValue(video, Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero));
                continue;
            }
            if (!typeof(Component).IsAssignableFrom(f.FieldType)) continue;
            GameObject part = UiChild(go.transform, f.Name);
            // Some parts need other components first. A Button gets an Image, later set as its
            // image, plus a Text; a CanvasGroup part gets an Image; and a Mask gets a RawImage
            // graphic to mask.
            if (f.FieldType == typeof(UnityEngine.UI.Button)) { part.AddComponent<UnityEngine.UI.Image>(); part.AddComponent<UnityEngine.UI.Text>(); }
            if (f.FieldType == typeof(CanvasGroup)) part.AddComponent<UnityEngine.UI.Image>();
            if (f.FieldType == typeof(UnityEngine.UI.Mask)) part.AddComponent<UnityEngine.UI.RawImage>();
            // A RectTransform field takes the child's own transform instead of adding another
            // component.
            Component c = f.FieldType == typeof(RectTransform) ? part.transform : part.AddComponent(f.FieldType);
            if (c is UnityEngine.UI.Button) ((UnityEngine.UI.Button)c).image = part.GetComponent<UnityEngine.UI.Image>();
            f.SetValue(video, c);
        }
        video.videoPath = "clips/intro.mp4";
        SetField(video, "_ranges", new Vector2[0]);
        SetField(video, "_rangesCheck", new bool[0]);
        // imageScalePanel gets a CanvasGroup after the loop, whatever component the loop gave that
        // field.
        video.imageScalePanel.gameObject.AddComponent<CanvasGroup>();
        // The loop only creates the Button, without any click wiring, so TogglePlayPause is
        // attached here.
        video.playPauseButton.onClick.AddListener(video.TogglePlayPause);
        return video;
    }
}
