/*
 * Exercises audio players, their AudioManager groups, sound effects and the voice recorder on the
 * page opened in the constructor. Each test builds its players inactive under a page object
 * through NewAudio or NewUiAudio, activates the page and steps frames. It then drives the players
 * by tapping their buttons, clicking uGUI buttons or firing trigger actions. Results are checked
 * on the component's state and on the AudioSource that SourceOf finds through the component's
 * AudioComponentUtil. The timings assumed throughout make 30 frames about half a second: a 1 s
 * clip's progress bar is near 0.5 after 30 frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Audio players, AudioManager groups, SFX and the voice recorder, placed on the page the start
/// opened and touched through its camera.
/// </summary>
public class AudioTests : EngineTest
{
    public AudioTests()
    {
        // AudioManager is a process-wide singleton whose sources died with the last test's objects.
        typeof(AudioManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // Microphone is reset together with AudioManager, so a test does not start with state left
        // by an earlier one.
        Microphone.Reset();
        // The page is opened only after both resets, so anything it creates starts from the
        // cleared state.
        OpenPage();
    }

    [Fact]
    public void TappingPlayOnASecondBackgroundMusicStopsTheFirst()
    {
        // The page object is activated only after its players and event handlers are in place, so
        // no start-up event is missed.
        GameObject page = OnPage("Content");
        AudioComponent a = NewAudio("A", -300, Group(AudioManager.SoundType.BGM), Clip("a", 2f), page.transform);
        AudioComponent b = NewAudio("B", 300, Group(AudioManager.SoundType.BGM), Clip("b", 2f), page.transform);
        List<string> events = new List<string>();
        a.audioStartedEvent += (s, e) => events.Add("A started");
        a.audioResetedEvent += (s, e) => events.Add("A reset");
        b.audioStartedEvent += (s, e) => events.Add("B started");
        b.audioPausedEvent += (s, e) => events.Add("B paused");
        page.SetActive(true);
        // One frame lets the activated players finish their start-up before the first tap.
        Frames(1);

        TapOnPage(a.imagePlayStop);
        Frames(30);
        Assert.True(a.isPlaying);
        Assert.True(SourceOf(a).isPlaying);
        // Background music loops, so the BGM source is expected to have loop set.
        Assert.True(SourceOf(a).loop);

        // Tapping play on the second BGM player stops the first without any frame being stepped:
        // only one BGM player plays at a time.
        TapOnPage(b.imagePlayStop);
        Assert.False(a.isPlaying);
        Assert.False(SourceOf(a).isPlaying);
        Assert.True(SourceOf(b).isPlaying);

        TapOnPage(b.imagePause);
        Assert.False(SourceOf(b).isPlaying);
        // The order shows that the first player is reset, not paused, when another BGM starts,
        // while the second's own pause button raises its paused event.
        Assert.Equal(new[] { "A started", "A reset", "B started", "B paused" }, events);
    }

    [Fact]
    public void TheSameBackgroundTrackStartedElsewhereGoesOnWithoutRestarting()
    {
        // Both players here share one AudioClip instance; the next test uses two clips that only
        // share the name.
        AudioClip clip = Clip("theme", 4f);
        GameObject page = OnPage("Content");
        AudioComponent a = NewAudio("A", -300, Group(AudioManager.SoundType.BGM), clip, page.transform);
        AudioComponent b = NewAudio("B", 300, Group(AudioManager.SoundType.BGM), clip, page.transform);
        page.SetActive(true);
        Frames(1);
        a.FireAction("Play Audio");
        // At 30 frames per half second, 60 frames is about one second, hence the 0.9 to 1.1 s
        // range checked on the second player.
        Frames(60);

        b.FireAction("Play Audio");
        Assert.True(b.isPlaying);
        Assert.False(a.isPlaying);
        Assert.True(SourceOf(b).isPlaying);
        // The second source's time and timeCount are near one second, so playback went on from the
        // first player's position instead of starting at zero.
        Assert.InRange(SourceOf(b).time, 0.9f, 1.1f);
        Assert.InRange(b.timeCount, 0.9f, 1.1f);
    }

    [Fact]
    public void TheSameBackgroundTrackAutoplayedByANewPlayerKeepsPlaying()
    {
        GameObject page = OnPage("Content");
        AudioComponent a = NewAudio("A", -300, Group(AudioManager.SoundType.BGM), Clip("theme", 4f), page.transform);
        page.SetActive(true);
        Frames(1);
        a.FireAction("Play Audio");
        Frames(30);

        // A second page object, activated later, gives a player that appears while the theme is
        // already playing.
        GameObject later = OnPage("Later");
        AudioComponent b = NewAudio("B", 300, Group(AudioManager.SoundType.BGM), Clip("theme", 4f), later.transform);
        // autoPlay makes the new player start by itself on activation; five frames give it time to
        // do so.
        b.autoPlay = true;
        later.SetActive(true);
        Frames(5);
        Assert.True(b.isPlaying);
        Assert.True(SourceOf(b).isPlaying);
        // The check is on the clip name, since the new player holds its own clip instance named
        // theme.
        Assert.Equal("theme", SourceOf(b).clip.name);
    }

    [Fact]
    public void SoundEffectEndsOnItsOwnAndItsAutotriggeredSfxStopsWhenThePageCloses()
    {
        GameObject page = OnPage("Content");
        // The voice clip lasts 0.5 s, less than the 40 frames stepped below, so it ends on its own
        // during them.
        AudioComponent voice = NewAudio("Voice", 0, Group(AudioManager.SoundType.SFX), Clip("voice", 0.5f), page.transform);
        SFXBehaviour sfx = voice.gameObject.AddComponent<SFXBehaviour>();
        sfx.audioClip = Clip("ding", 5f);
        // The SFX autotriggers on the voice's audioEndedEvent, looked up by reflection as an
        // event, so the ding plays only once the voice has ended.
        sfx.autotriggerEventSource = new SuperTriggerDataSource { obj = voice, key = "audioEndedEvent", reflectionType = SuperTriggerReflectionType.EVENT };
        int ended = 0, played = 0;
        voice.audioEndedEvent += (s, e) => ended++;
        sfx.playedSFXEvent += (s, e) => played++;
        page.SetActive(true);
        Frames(1);

        TapOnPage(voice.imagePlayStop);
        // Right after the tap nothing has ended yet, so the ding has not played.
        Assert.Equal(0, played);
        Frames(40);
        Assert.Equal(1, ended);
        Assert.False(voice.isPlaying);
        Assert.False(SourceOf(voice).isPlaying);
        Assert.Equal(1, played);
        // The ding's source is found by its clip; Single also asserts that exactly one source
        // holds it.
        AudioSource ding = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.clip == sfx.audioClip);
        Assert.True(ding.isPlaying);
        Assert.False(ding.loop);

        // Opening the next page closes this one, and that must stop the 5 s ding long before it
        // would end by itself.
        Assert.True(Start.Open(SecondPage, 600));     // the learner turns to the next page
        Assert.False(ding.isPlaying);
    }

    [Fact]
    public void UiAudioPlayButtonTogglesAndOneUiBackgroundMusicPlaysAtATime()
    {
        GameObject page = OnPage("Content");
        UIAudioComponent first = NewUiAudio("First", Clip("one", 1f), Group(AudioManager.SoundType.BGM), page.transform);
        UIAudioComponent second = NewUiAudio("Second", Clip("two", 1f), Group(AudioManager.SoundType.BGM), page.transform);
        int stopped = 0;
        first.audioStoppedEvent += (s, e) => stopped++;
        page.SetActive(true);
        Frames(1);

        // Click goes through the button's onClick, which NewUiAudio wired to OnPlayClick.
        Click(first.playButton);
        Frames(30);
        Assert.True(first._isPlaying);
        // 30 frames into a 1 s clip is about half way: the label still shows 00:00, since half a
        // second is not yet a whole second, and the bar sits near 0.5.
        Assert.Equal("00:00 / 00:01", first.timeLabel.text);
        Assert.InRange(first.progressBar.value, 0.45f, 0.55f);

        Click(second.playButton);
        Assert.False(first._isPlaying);
        Assert.Equal(1, stopped);
        // The stopped player's progress bar is set back to zero, and its audioStoppedEvent fired
        // once.
        Assert.Equal(0f, first.progressBar.value);
        Assert.True(second._isPlaying);

        // A second click on a playing UI player stops it and puts back the play sprite.
        Click(second.playButton);
        Assert.False(second._isPlaying);
        Assert.Same(second.playSprite, second.playButton.image.sprite);
    }

    [Fact]
    public void RecordedVoiceIsSavedAsWavAndPlaysBackWithTheSameSamples()
    {
        GameObject page = OnPage("Content");
        GameObject go = Child(page.transform, "Recorder");
        AudioRecorderComponent recorder = go.AddComponent<AudioRecorderComponent>();
        // The guid names the recorder's folder: the saved file's path must contain
        // AudioRecorder/recorder-1.
        recorder.guid = "recorder-1";
        recorder.mainImage = Quad(go.transform, "Image");
        // The playback player is built as a prefab with no group, clip or parent; the recorder
        // makes its player from it, and that player is later found as its child.
        recorder.audioComponentPrefab = (AudioComponent)EngineHost.BuildPrefab(
            () => NewAudio("Player", 0, null, null, null).gameObject).GetComponent<AudioComponent>();
        page.SetActive(true);
        List<string> events = new List<string>();
        recorder.eventsList[AudioRecorderComponent.evStoppedRecording] += (s, e) => events.Add("recorded");
        recorder.eventsList[AudioRecorderComponent.evLoadedRecording] += (s, e) => events.Add("loaded");
        recorder.eventsList[AudioRecorderComponent.evStartedPlayback] += (s, e) => events.Add("playing");
        Frames(1);

        recorder.FireAction("Start Recording");
        // 4000 samples of a sine at amplitude 0.5 make half a second at the 8 kHz that the WAV
        // header must report.
        float[] voice = new float[4000];     // half a second at 8 kHz
        for (int i = 0; i < voice.Length; i++) voice[i] = 0.5f * (float)Math.Sin(i * 0.05);
        // Five steps of 0.1 s each feed 800 samples apiece, so both the frame time and the fed
        // samples add up to 0.5 s, or 4000 samples.
        for (int f = 0; f < 5; f++)
        {
            Microphone.Feed(voice.Skip(f * 800).Take(800).ToArray());
            EngineHost.Step(0.1f);
        }
        recorder.FireAction("Stop Recording");

        // record_0.wav is searched for in every folder under persistentDataPath; Single requires
        // exactly one match.
        string file = Directory.GetFiles(Application.persistentDataPath, "record_0.wav", SearchOption.AllDirectories).Single();
        Assert.Contains(Path.Combine("AudioRecorder", "recorder-1"), file);
        byte[] wav = File.ReadAllBytes(file);
        // The canonical WAV header is 44 bytes, and at 2 bytes per sample n counts the samples: a
        // full recording is 8044 bytes, giving (8044 - 44) / 2 = 4000.
        int n = (wav.Length - 44) / 2;
        // One sample of slack allows for rounding of the recorded length.
        Assert.InRange(n, 3999, 4000);     // half a second of frame time at 8 kHz
        // Byte 24 of the canonical WAV header holds the sample rate.
        Assert.Equal(8000, BitConverter.ToInt32(wav, 24));

        recorder.FireAction("Load Recorded Audio");   // forget the clip in memory: the next play reads the file
        recorder.FireAction("Play Audio");
        Frames(3);
        AudioComponent player = recorder.GetComponentInChildren<AudioComponent>();
        Assert.True(player.isPlaying);
        AudioClip loaded = player.audioClip;
        // The played clip has as many samples as the file. Every 97th sample is then compared to
        // three decimal places, which 16-bit storage easily keeps.
        Assert.Equal(n, loaded.samples);
        float[] back = new float[n];
        loaded.GetData(back, 0);
        for (int i = 0; i < n; i += 97) Assert.Equal(voice[i], back[i], 3);
        // Two loaded events come before playing: one from Load Recorded Audio and one as Play
        // Audio reads the file.
        Assert.Equal(new[] { "recorded", "loaded", "loaded", "playing" }, events);

        // Toggle Play/Stop on a playing recorder stops both its player and that player's source.
        recorder.FireAction("Toggle Play/Stop");
        Assert.False(player.isPlaying);
        Assert.False(SourceOf(player).isPlaying);
    }

    // ---- page setup ----

    private static AudioGroup Group(AudioManager.SoundType type)
    {
        // The group as a bundle carries it: its own guid, found again by its default name.
        return new AudioGroup(Guid.NewGuid().ToString(), "Default " + type, 1f, type);
    }

    private static AudioClip Clip(string name, float seconds)
    {
        // A mono clip at 8 kHz with seconds * 8000 samples: 2 s gives 16000.
        AudioClip clip = AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false, false);
        return clip;
    }

    private static AudioSource SourceOf(AudioComponent c)
    {
        // Each AudioComponent plays through an AudioSource on the AudioComponentUtil that points
        // back at it; Single fails if none or more than one does.
        return UnityEngine.Object.FindObjectsOfType<AudioComponentUtil>().Single(u => u.audioComponent == c).GetComponent<AudioSource>();
    }

    /// <summary>The audio player prefab: body, progress bar, time text and its buttons and backgrounds.</summary>
    private static AudioComponent NewAudio(string name, float x, AudioGroup group, AudioClip clip, Transform parent)
    {
        // The player is built inactive so that every reference is assigned before its Awake and
        // OnEnable run on activation.
        GameObject go = Inactive(name);
        go.transform.SetParent(parent, false);
        // Players are set apart on x (-300 and 300 in the tests), so that a tap on one player's
        // buttons does not land on another's.
        go.transform.localPosition = new Vector3(x, 0, 0);
        AudioComponent audio = go.AddComponent<AudioComponent>();
        audio.guid = Guid.NewGuid().ToString();
        audio.body = Child(go.transform, "Body");
        audio.progressBar = Child(audio.body.transform, "Progress");
        audio.timeMesh = Child<TextMesh>(audio.body.transform, "Time");
        audio.timeMesh.gameObject.AddComponent<MeshRenderer>();
        audio.imagePlayStop = Button("PlayStop", go.transform, -50);
        audio.imagePause = Button("Pause", go.transform, 0);
        audio.imageLoop = Button("Loop", go.transform, 50);
        audio.imageSpeed = Button("Speed", go.transform, 100);
        audio.imageBackground = Quad(audio.body.transform, "Background");
        // The background quads get colliders, so touches on them can be found.
        audio.imageBackground.gameObject.AddComponent<BoxCollider>();
        audio.imageBackground2 = Quad(audio.body.transform, "Background2");
        audio.imageBackground2.gameObject.AddComponent<BoxCollider>();
        audio.imageProgressEmpty = Quad(audio.progressBar.transform, "Empty");
        audio.imageProgressFill = Quad(audio.progressBar.transform, "Fill");
        audio.audioGroup = group;
        audio.audioClip = clip;
        go.SetActive(true);
        return audio;
    }

    private static Image3D Button(string name, Transform parent, float x)
    {
        // Buttons are touchable quads, set 50 units apart on x and at z -1 from the player.
        Image3D image = QuadButton(parent, name);
        image.transform.localPosition = new Vector3(x, 0, -1);
        return image;
    }

    /// <summary>The uGUI audio player prefab, its buttons wired to the component as the prefab wires them.</summary>
    private static UIAudioComponent NewUiAudio(string name, AudioClip clip, AudioGroup group, Transform parent)
    {
        GameObject go = Inactive(name);
        go.transform.SetParent(parent, false);
        UIAudioComponent ui = go.AddComponent<UIAudioComponent>();
        ui.guid = Guid.NewGuid().ToString();
        // The canvas carries a GraphicRaycaster, through which uGUI finds the buttons for clicks.
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.transform.SetParent(go.transform, false);
        ui.canvasRect = canvas.GetComponent<RectTransform>();
        ui.backgroundImage = canvas.AddComponent<Image>();
        ui.playButton = UiChild<UnityEngine.UI.Button>(canvas.transform, "Play");
        // Each button's image is set explicitly; the toggle test compares playButton.image.sprite
        // with playSprite.
        ui.playButton.image = ui.playButton.gameObject.AddComponent<Image>();
        ui.stopButton = UiChild<UnityEngine.UI.Button>(canvas.transform, "Stop");
        ui.stopButton.image = ui.stopButton.gameObject.AddComponent<Image>();
        ui.timeLabel = UiChild<Text>(canvas.transform, "Time");
        ui.progressBar = UiChild<Slider>(canvas.transform, "Progress");
        ui.sliderBackground = UiChild<Image>(ui.progressBar.transform, "SliderBackground");
        ui.sliderFill = UiChild<Image>(ui.progressBar.transform, "SliderFill");
        ui.col = go.AddComponent<BoxCollider>();
        // Two separate 4x4 sprites let the test tell the play state from the pause state.
        ui.playSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        ui.pauseSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        ui.audioClip = clip;
        ui.audioGroup = group;
        // Only the play button gets a listener; the stop button is left unwired here.
        ui.playButton.onClick.AddListener(ui.OnPlayClick);
        go.SetActive(true);
        return ui;
    }
}
