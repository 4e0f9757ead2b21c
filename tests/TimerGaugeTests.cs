/*
 * Drives timer, delay, gauge, slider and touch-map components on an opened page and checks their
 * events, state and displayed values. Each test builds its component tree in code with the shared
 * helpers, activates the page, then advances the engine with Frames or EngineHost.Step. The timer
 * tests move timeStamp backwards rather than waiting, so elapsed wall time is simulated and the
 * following frames only let the timer read it again. Wire joins one component's event to another's
 * method through a SuperTriggerBehaviour, which the timer and delay tests use to chain starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Timer, delay, gauge, slider and touch map placed as a bundle places them on the page the
/// start opened, and touched through its camera.
/// </summary>
public class TimerGaugeTests : EngineTest
{
    public TimerGaugeTests()
    {
        // Every test needs an opened page. xUnit builds a fresh instance for each Fact, so this
        // constructor opens one page per test.
        OpenPage();
    }

    [Fact]
    public void TimerStartedByTriggerCountsDownAndFiresTimeIsUpOnce()
    {
        GameObject page = OnPage("Content");
        TimerComponent timer = NewTimer(page.transform, 3);
        DelayBehaviour delay = timer.gameObject.AddComponent<DelayBehaviour>();
        delay.delayTime = 0.5f;
        // The timer's start event starts the delay, so the delay's countdown can begin only once
        // actionStart fires below.
        Wire(timer, "TimeStartedEvent", delay, "StartCountdown");
        int up = 0, delayed = 0;
        timer.TimerIsUpEvent += (s, e) => up++;
        delay.countdownFinishedEvent += (s, e) => delayed++;
        page.SetActive(true);
        // One frame after activation, the idle timer is expected to show its full 3 s as 00:03.
        Frames(1);
        Assert.Equal("00:03", timer.label.text);

        timer.FireAction(TimerComponent.actionStart);
        Frames(1);
        Assert.Equal(TimerComponent.TimerState.RUNNING, timer.currentState);
        Assert.Equal("00:03", timer.label.text);
        // Moving timeStamp 1.5 s earlier makes 1.5 s look elapsed. The remaining 1.5 s is expected
        // to display as 00:02, so a partial second shows as a whole one.
        timer.timeStamp = timer.timeStamp.AddSeconds(-1.5);    // wall time goes on
        Frames(1);
        Assert.Equal("00:02", timer.label.text);
        Assert.Equal(0, up);

        // Another 2 s brings elapsed time to 3.5 s, past the 3 s length. After three frames, up
        // must be exactly 1, so time-is-up fires once and the timer stops at 00:00.
        timer.timeStamp = timer.timeStamp.AddSeconds(-2);
        Frames(3);
        Assert.Equal(1, up);
        Assert.Equal(TimerComponent.TimerState.STOPPED, timer.currentState);
        Assert.Equal("00:00", timer.label.text);

        // The delay the timer started finishes after its own 0.5 s of frame time.
        Assert.Equal(0, delayed);
        // With 0.1 s steps, three steps give 0.3 s, short of the 0.5 s delay, and three more give
        // 0.6 s, which passes it.
        for (int i = 0; i < 3; i++) EngineHost.Step(0.1f);
        Assert.Equal(0, delayed);
        for (int i = 0; i < 3; i++) EngineHost.Step(0.1f);
        Assert.Equal(1, delayed);
    }

    [Fact]
    public void ADelayThatItsOwnFinishRestartsStartsAndFinishesAgain()
    {
        GameObject go = OnPage("Delay");
        DelayBehaviour delay = go.AddComponent<DelayBehaviour>();
        delay.delayTime = 0.25f;
        // Wiring the delay's finish back to its own StartCountdown makes it restart itself each
        // time it ends.
        Wire(delay, "countdownFinishedEvent", delay, "StartCountdown");
        int started = 0, finished = 0;
        delay.countdownStartedEvent += (s, e) => started++;
        delay.countdownFinishedEvent += (s, e) => finished++;
        go.SetActive(true);
        Frames(1);

        delay.FireAction("Start Countdown");
        // 0.3 s of steps passes the 0.25 s delay once. The finish restarts the countdown, so
        // started counts the action plus that restart.
        for (int i = 0; i < 3; i++) EngineHost.Step(0.1f);
        Assert.Equal(1, finished);
        Assert.Equal(2, started);
        // Another 0.3 s finishes the restarted countdown, which restarts it again: two finishes
        // and three starts.
        for (int i = 0; i < 3; i++) EngineHost.Step(0.1f);
        Assert.Equal(2, finished);
        Assert.Equal(3, started);
    }

    [Fact]
    public void LoopingTimerRestartsUntilItsLastLoop()
    {
        GameObject page = OnPage("Content");
        TimerComponent timer = NewTimer(page.transform, 2);
        timer.loop = true;
        // maxLoop 2 allows two countdowns, and the all-loops-over event is expected only after the
        // second.
        timer.maxLoop = 2;
        int up = 0, over = 0;
        timer.TimerIsUpEvent += (s, e) => up++;
        timer.TimerAllLoopsAreOverEvent += (s, e) => over++;
        page.SetActive(true);
        Frames(1);
        timer.StartTimer();

        // 2.5 s elapsed ends the first 2 s loop. The extra 0.5 s is carried into the next loop,
        // leaving 1.5 s, which shows as 00:02.
        timer.timeStamp = timer.timeStamp.AddSeconds(-2.5);
        Frames(3);
        Assert.Equal(1, up);
        Assert.Equal(TimerComponent.TimerState.RUNNING, timer.currentState);
        Assert.Equal("00:02", timer.label.text);    // the next loop started half a second in

        // Two more seconds end the second loop, which reaches maxLoop. The timer then raises both
        // events and stops instead of restarting.
        timer.timeStamp = timer.timeStamp.AddSeconds(-2);
        Frames(1);
        Assert.Equal(2, up);
        Assert.Equal(1, over);
        Assert.Equal(TimerComponent.TimerState.STOPPED, timer.currentState);
    }

    [Fact]
    public void PausedTimeIsNotCounted()
    {
        GameObject page = OnPage("Content");
        TimerComponent timer = NewTimer(page.transform, 10);
        page.SetActive(true);
        Frames(1);
        timer.StartTimer();
        // 3.2 s of a 10 s timer leaves 6.8 s, shown as 00:07.
        timer.timeStamp = timer.timeStamp.AddSeconds(-3.2);
        Frames(1);
        timer.FireAction(TimerComponent.actionPause);
        // The minute taken off timeStamp while paused must not be counted, so the label stays at
        // 00:07.
        timer.timeStamp = timer.timeStamp.AddSeconds(-60);     // a minute away while paused
        Frames(1);
        Assert.Equal("00:07", timer.label.text);

        // Resuming continues from the remaining time rather than restarting from 10 s.
        timer.FireAction(TimerComponent.actionStart);
        Frames(1);
        Assert.Equal(TimerComponent.TimerState.RUNNING, timer.currentState);
        Assert.Equal("00:07", timer.label.text);

        // Paused after more than a day, and shown with hours before it resumes.
        TimerComponent longTimer = NewTimer(page.transform, 2 * 24 * 3600);
        longTimer.guid = "long";
        Frames(1);
        longTimer.StartTimer();
        // 86403.2 s elapsed of 172800 leaves 86396.8 s, which HH:mm:ss shows as 23:59:57. The
        // elapsed span is just over a day, and timeSpan is expected to report Days as 1.
        longTimer.timeStamp = longTimer.timeStamp.AddSeconds(-(24 * 3600 + 3.2));
        Frames(1);
        longTimer.FireAction(TimerComponent.actionPause);
        // The format is switched while paused, so the resume must render with hours instead of the
        // mm:ss that NewTimer set.
        longTimer.formatTimer = "HH:mm:ss";
        longTimer.FireAction(TimerComponent.actionStart);
        Frames(1);
        Assert.Equal("23:59:57", longTimer.label.text);
        Assert.Equal(1, longTimer.timeSpan.Days);
    }

    [Fact]
    public void GaugeIncrementsTurnThePointerToTheValuesAngle()
    {
        GameObject page = OnPage("Content");
        GameObject go = Child(page.transform, "Gauge");
        GaugeComponent gauge = go.AddComponent<GaugeComponent>();
        gauge.backgroundImage = Quad(go.transform, "Background");
        GameObject pivot = Child(go.transform, "PointerPivot");
        gauge.pointerImage = Quad(pivot.transform, "Pointer");
        GameObject ghost = Child(go.transform, "Ghost");
        Child(ghost.transform, "Tip");
        gauge.pointerGhost = ghost.transform;
        gauge.incrementValue = 7;      // max 70, angles 113 .. -113 (authored defaults)
        page.SetActive(true);
        Frames(1);

        // Seven increments of 7 give 49, which is 0.7 of the 70 maximum. The angle runs from 113
        // down to -113, so 113 - 226 * 0.7 = -45.2. Repeat maps that to 314.8 to match the 0..360
        // range of localEulerAngles.
        for (int i = 0; i < 7; i++) gauge.FireAction("Increment");
        Frames(60);
        Assert.Equal(49f, gauge.currentValue);
        Assert.Equal(Mathf.Repeat(113f - 226f * 0.7f, 360f), pivot.transform.localEulerAngles.z, 1);

        // Twenty more increments would reach 189, but the value is expected to clamp at 70. One
        // decrement then gives 63, which is 0.9 of the range, so the angle is 113 - 203.4 = -90.4,
        // or 269.6.
        for (int i = 0; i < 20; i++) gauge.FireAction("Increment");
        gauge.FireAction("Decrement");
        Frames(60);
        Assert.Equal(63f, gauge.currentValue);     // held at 70, then one step down
        Assert.Equal(Mathf.Repeat(113f - 226f * 0.9f, 360f), pivot.transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void SliderMovedByTheUserSnapsToItsStepAndReportsTheChange()
    {
        GameObject page = OnPage("Content");
        GameObject go = Child(page.transform, "Slider");
        SliderComponent comp = go.AddComponent<SliderComponent>();
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.transform.SetParent(go.transform, false);
        comp.canvasRect = canvas.GetComponent<RectTransform>();
        GameObject sliderGo = UiChild(canvas.transform, "Slider");
        comp.sliderRect = sliderGo.GetComponent<RectTransform>();
        comp.slider = sliderGo.AddComponent<Slider>();
        comp.background = UiChild<Image>(sliderGo.transform, "Background");
        comp.fill = UiChild<Image>(sliderGo.transform, "Fill");
        comp.handle = UiChild<Image>(sliderGo.transform, "Handle");
        comp.col = go.AddComponent<BoxCollider>();
        comp.slider.maxValue = 100;
        // With doStep and stepSize 10 over 0..100, a moved value should snap to the nearest
        // multiple of 10.
        comp.doStep = true;
        comp.stepSize = 10;
        comp.slider.onValueChanged.AddListener(v => comp.OnValueChanged());   // the bundle's wiring
        page.SetActive(true);
        int changed = 0;
        comp.valueChangedEvent += (s, e) => changed++;
        Frames(1);

        // 37 snaps to 40, and the snapped value is written back to the slider. The uGUI Slider
        // clamps 150 to its maxValue of 100 before OnValueChanged sees it.
        comp.slider.value = 37;     // the handle dragged to 37
        Assert.Equal(40f, comp.value);
        Assert.True(changed > 0);
        Assert.Equal(40f, comp.slider.value);
        comp.slider.value = 150;
        Assert.Equal(100f, comp.value);
    }

    [Fact]
    public void TouchMapReportsTheColourUnderTheTouch()
    {
        GameObject page = OnPage("Content");
        GameObject go = Child(page.transform, "TouchMap");
        TouchMapComponent map = go.AddComponent<TouchMapComponent>();
        map.mainImage = Quad(go.transform, "Image_mainImage");
        map.mainImage.gameObject.AddComponent<BoxCollider>();
        Texture2D tex = new Texture2D(8, 8);
        Color[] pixels = new Color[64];
        // SetPixels fills row by row, so i % 8 is the column. Columns 0-5 are red and 6-7 blue in
        // every row, giving red 48 pixels and blue 16.
        for (int i = 0; i < 64; i++) pixels[i] = (i % 8) < 6 ? Color.red : Color.blue;
        tex.SetPixels(pixels);
        tex.Apply();
        map.SetMapTexture(tex, new UserData(8, 8, false));   // as the editor does when authoring
        // numColors 2 gives two colour events: red is expected as #1 and blue as #2.
        map.numColors = 2;
        // With a 200-unit width centred on the object, page x maps to u = (x + 100) / 200. So -60
        // gives 0.2 (column 1.6) and 80 gives 0.9 (column 7.2).
        map.size = new Vector2(200, 200);
        page.SetActive(true);
        List<string> events = new List<string>();
        map.eventsList["Touched Color #1"] += (s, e) => events.Add("#1");
        map.eventsList["Touched Color #2"] += (s, e) => events.Add("#2");
        map.maskTouchedEvent += (s, e) => events.Add("mask");
        Frames(1);

        Tap(PageToScreen(new Vector3(-60, 0, 0)));     // u = 0.2: red, the larger region
        // Each tap is expected to raise its colour's own event before maskTouchedEvent.
        Assert.Equal(new[] { "#1", "mask" }, events);
        Assert.Equal(1, map.touchedColorIndex);
        Tap(PageToScreen(new Vector3(80, 0, 0)));      // u = 0.9: blue
        Assert.Equal(new[] { "#1", "mask", "#2", "mask" }, events);
        Assert.Equal(Color.blue, map.touchedColor);

        // Ignoring colour 2 makes a tap on blue raise nothing, so the list stays at four entries.
        map.ignoredColor = 2;
        Tap(PageToScreen(new Vector3(80, 0, 0)));
        Assert.Equal(4, events.Count);
    }

    // ---- page setup ----

    private static TimerComponent NewTimer(Transform page, int seconds)
    {
        GameObject go = Child(page, "Timer");
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(120, 40);
        go.AddComponent<BoxCollider>();
        Child<Text>(go.transform, "Label");
        TimerComponent timer = go.AddComponent<TimerComponent>();
        // Length, format and visibility are set through SetField on their backing fields before
        // the page is activated. The label they drive is the Text child created above.
        SetField(timer, "seconds", seconds);
        SetField(timer, "_formatTimer", "mm:ss");
        SetField(timer, "_showTime", true);
        return timer;
    }

    /// <summary>A SuperTrigger from an event to an action, as BaseBehaviour's autotrigger builds it.</summary>
    private static void Wire(ActionReceiver source, string eventName, ActionReceiver target, string method)
    {
        // The trigger is added to the source's GameObject. Both ends are named by string, EVENT
        // for the source's event and METHOD for the target's method.
        SuperTriggerBehaviour trigger = source.gameObject.AddComponent<SuperTriggerBehaviour>();
        trigger.SetTrigger(
            new SuperTriggerDataSource { obj = source, key = eventName, reflectionType = SuperTriggerReflectionType.EVENT },
            new SuperTriggerDataSource { obj = target, key = method, reflectionType = SuperTriggerReflectionType.METHOD });
    }
}
