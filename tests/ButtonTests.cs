/*
 * Builds 3D buttons, uGUI buttons, uGUI switches and a Solnonex message button on the opened page,
 * then drives them and checks their state and the events they raise. The helpers from EngineTest
 * place the components, and grouped components go under a GroupComponent whose grouping manager
 * ManageGroup registers. Each test subscribes its handlers before it activates the page, except
 * the multi-state test, which subscribes after the first frames. It then runs a couple of frames
 * so the components start before any input. Input comes as simulated touches or as direct calls to
 * the uGUI click and pointer methods. Every test ends by asserting that nothing was written to the
 * exception log.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Buttons and switches placed on a page as a bundle holds them (grouped ones under a
/// GroupComponent with their grouping manager) and driven by touch through TouchScript, or by the
/// uGUI click and pointer calls the prefabs wire, on the page the start opened, under its camera.
/// </summary>
public class ButtonTests : EngineTest
{
    /// <summary>
    /// Filled by RecordLog(LogType.Exception) for this test instance only, because xUnit builds a
    /// new class instance for each test.
    /// </summary>
    private readonly List<string> exceptions;

    public ButtonTests()
    {
        // Recording starts before OpenPage, so exceptions raised while the page opens are also
        // caught.
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    [Fact]
    public void TouchedToggleButtonsOfAGroupKeepOnlyOneOn()
    {
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        // At the default 60 by 30 size, buttons centred at -50 and 50 span -80..-20 and 20..80 on
        // the page, so each tap hits only one of them.
        ButtonComponent a = Button3D(Wrapper(group), new Vector3(-50, 0, 0), ButtonComponent.States.TWO);
        ButtonComponent b = Button3D(Wrapper(group), new Vector3(50, 0, 0), ButtonComponent.States.TWO);
        // Registering both buttons with the manager is what lets a press on one release the other.
        ManageGroup<ButtonGroupingManager>(group, a, b);
        List<string> log = new List<string>();
        a.buttonPressedEvent += (s, e) => log.Add("A on");
        a.buttonReleasedEvent += (s, e) => log.Add("A off");
        b.buttonPressedEvent += (s, e) => log.Add("B on");
        b.buttonReleasedEvent += (s, e) => log.Add("B off");
        page.SetActive(true);
        // The page is activated only after the handlers are attached, and two frames let the
        // buttons start before the first tap.
        Frames(2);

        Tap(PageToScreen(new Vector3(-50, 0, 0)));
        Assert.True(a.pressed);
        Assert.False(b.pressed);
        Tap(PageToScreen(new Vector3(50, 0, 0)));
        Assert.False(a.pressed);
        Assert.True(b.pressed);
        Frames(10);
        Tap(PageToScreen(new Vector3(50, 0, 0))); // a toggle touched again turns off
        Assert.False(b.pressed);
        // The order proves the manager releases A before B's press is reported.
        Assert.Equal(new[] { "A on", "A off", "B on", "B off" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void PushButtonPressesOnTouchAndReleasesOnLift()
    {
        GameObject page = OnPage("Content");
        // A States.ONE button stays pressed only while the touch is held.
        ButtonComponent push = Button3D(page.transform, Vector3.zero, ButtonComponent.States.ONE);
        List<string> log = new List<string>();
        push.buttonPressedEvent += (s, e) => log.Add("pressed");
        push.buttonReleasedEvent += (s, e) => log.Add("released");
        page.SetActive(true);
        Frames(2);

        // The touch is kept down across a frame so the pressed state can be read before the lift.
        Input.BeginTouch(0, PageToScreen(Vector3.zero));
        Frames(1);
        Assert.True(push.pressed);
        Input.EndTouch(0);
        Frames(1);
        Assert.False(push.pressed);
        Assert.Equal(new[] { "pressed", "released" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void MultiStateButtonStepsAndWrapsOnEachTouchRaisingItsStateEvents()
    {
        GameObject page = OnPage("Content");
        ButtonComponent button = Button3D(page.transform, Vector3.zero, ButtonComponent.States.THREE);
        List<string> entered = new List<string>();
        page.SetActive(true);
        Frames(2);
        // Keys run from evStateIn + 1 to evStateIn + 3, and key is declared inside the loop so
        // each handler records its own name.
        for (int i = 1; i <= 3; i++)
        {
            string key = ButtonComponent.evStateIn + i;
            button.eventsList[key] += (s, e) => entered.Add(key);
        }

        int start = button.currentState;
        // Three taps on a three-state button go round once and come back to the starting state.
        for (int i = 0; i < 3; i++)
        {
            Tap(PageToScreen(Vector3.zero));
            Frames(10);
        }
        Assert.Equal(start, button.currentState);
        Assert.Equal(3, entered.Count);
        // The formula treats currentState as zero-based and the keys as one-based: with start 0
        // the first tap enters index 1 (key evStateIn + 2), and with start 2 it wraps to index 0
        // (key evStateIn + 1).
        Assert.Equal(ButtonComponent.evStateIn + ((start + 1) % 3 + 1), entered[0]);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ClickedUIButtonAdvancesAndResetsTheOtherButtonsOfItsGroup()
    {
        // One sprite for each of the three states, shared by both buttons.
        Sprite[] art = { Art(), Art(), Art() };
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        UIButtonComponent a = UIButton(Wrapper(group), art);
        UIButtonComponent b = UIButton(Wrapper(group), art);
        ManageGroup<UIButtonGroupingManager>(group, a, b);
        int changed = 0;
        b.stateChangedEvent += (s, e) => changed++;
        page.SetActive(true);
        Frames(2);

        Click(b.button);
        Click(b.button);
        // The index counts from 1, and state n shows sprite art[n - 1], so two clicks take b from
        // 1 to 3 and show art[2].
        Assert.Equal(3, b.index);
        Assert.Same(art[2], b.imageComponent.mainImage.sprite);
        Assert.Equal(2, changed);
        Click(b.button); // the loop wraps to the first state
        Assert.Equal(1, b.index);
        // This click leaves b at index 2, so the reset checked below is visible.
        Click(b.button);

        // Clicking a moves a from 1 to 2, and the manager puts b back to index 1 with art[0].
        Click(a.button);
        Assert.Equal(2, a.index);
        Assert.Equal(1, b.index);
        Assert.Same(art[0], b.imageComponent.mainImage.sprite);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SwitchTogglesOnReleaseOverItAndTurnsTheOthersOfItsGroupOff()
    {
        GameObject page = OnPage("Content");
        GroupComponent group = Group(page.transform);
        UISwitchComponent a = UISwitch(Wrapper(group));
        UISwitchComponent b = UISwitch(Wrapper(group));
        ManageGroup<UISwitchGroupingManager>(group, a, b);
        int aOff = 0;
        a.turnedOffEvent += (s, e) => aOff++;
        page.SetActive(true);
        Frames(2);

        Press(a, releaseOver: true);
        Assert.True(a.isOn);
        Assert.Equal("On", a.text.text);
        Press(b, releaseOver: true);
        Assert.True(b.isOn);
        Assert.False(a.isOn);
        Assert.Equal("Off", a.text.text);
        // A's off event fires once, when the group turns it off because B turned on.
        Assert.Equal(1, aOff);
        Press(b, releaseOver: false); // dragged off before the release: no change
        Assert.True(b.isOn);
        // B is released over itself while on, so it toggles off.
        Press(b, releaseOver: true);
        Assert.False(b.isOn);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SolnonexButtonSendsItsMessageOnATapButNotOnASlide()
    {
        GameObject page = OnPage("Content");
        GameObject target = Child(page.transform, "Target");
        MessageProbe probe = target.AddComponent<MessageProbe>();
        GameObject go = Child(page.transform, "Solnonex Button");
        go.transform.localScale = new Vector3(60, 60, 1);
        go.AddComponent<BoxCollider>();
        SolnonexSendMessageButton button = go.AddComponent<SolnonexSendMessageButton>();
        // With this activation the message goes out only if the touch ends without sliding past
        // SlideTolerance.
        button.Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEndWithoutSlide;
        button.SlideTolerance = 10;
        button.target = target;
        button.message = "Ping";
        button.parameter = "hello";
        page.SetActive(true);
        Frames(2);

        Tap(PageToScreen(Vector3.zero));
        Assert.Equal(new[] { "hello" }, probe.received);

        // This touch moves 20 page units, from -10 to 10, which the single entry asserted below
        // shows to be past the tolerance.
        Input.BeginTouch(0, PageToScreen(new Vector3(-10, 0, 0)));
        Frames(1);
        Input.MoveTouch(0, PageToScreen(new Vector3(10, 0, 0)));
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
        Assert.Single(probe.received);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Receives the button's message, because the message string "Ping" names this method, and
    /// stores each parameter in order.
    /// </summary>
    public class MessageProbe : MonoBehaviour
    {
        public List<string> received = new List<string>();

        public void Ping(string parameter)
        {
            received.Add(parameter);
        }
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static ButtonComponent Button3D(Transform parent, Vector3 position, ButtonComponent.States states)
    {
        // Uses a 60 by 30 button size for every 3D button in these tests.
        return Button3D(parent, position, states, new Vector2(60, 30));
    }

    /// <summary>
    /// Fills by hand the fields and components that the UI button prefab provides, with a child
    /// Text and a UI image holding the given sprites.
    /// </summary>
    private static UIButtonComponent UIButton(Transform parent, Sprite[] sprites)
    {
        GameObject go = Child(parent, "UI Button");
        UIButtonComponent ui = go.AddComponent<UIButtonComponent>();
        ui.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        ui.col = go.AddComponent<BoxCollider>();
        ui.button = go.AddComponent<Button>();
        ui.buttonText = Child<Text>(go.transform, "Text");
        ui.imageComponent = UIImage(go.transform, sprites);
        // Loop mode is what makes a click past the last state go back to the first.
        ui.imageComponent.loopType = LoopType.Loop;
        // The prefab's persistent onClick listener.
        ui.button.onClick.AddListener(ui.OnClick);
        return ui;
    }

    /// <summary>
    /// Fills by hand the switch prefab's fields: collider, uGUI Button, background Image and a
    /// child Text that shows On or Off.
    /// </summary>
    private static UISwitchComponent UISwitch(Transform parent)
    {
        GameObject go = Child(parent, "UI Switch");
        UISwitchComponent s = go.AddComponent<UISwitchComponent>();
        s.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        s.col = go.AddComponent<BoxCollider>();
        s.button = go.AddComponent<Button>();
        s.image = go.AddComponent<Image>();
        s.text = Child<Text>(go.transform, "Text");
        s.switchMode = SwitchMode.Mode3;
        return s;
    }

    // ---- input -------------------------------------------------------------------------------

    /// <summary>Pointer enter, down, (exit,) up: the calls the switch prefab's EventTrigger makes.</summary>
    private static void Press(UISwitchComponent s, bool releaseOver)
    {
        // With releaseOver set the calls run enter, down, up, exit; without it the exit comes
        // before up, so the release happens off the switch.
        s.OnMouseEnterSwitch();
        s.OnMouseDownSwitch();
        if (!releaseOver) s.OnMouseExitSwitch();
        s.OnMouseUpSwitch();
        if (releaseOver) s.OnMouseExitSwitch();
    }
}
