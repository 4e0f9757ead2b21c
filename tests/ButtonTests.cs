using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// C8: buttons and switches placed on a page as a bundle holds them (grouped ones under a
/// GroupComponent with their grouping manager) and driven by touch through TouchScript, or by the
/// uGUI click and pointer calls the prefabs wire.
/// Screen 200x200, ortho size 100: screen point (x, y) is world point (x - 100, y - 100).
/// </summary>
public class ButtonTests : EngineTest
{
    private readonly List<string> exceptions = new List<string>();

    public ButtonTests()
    {
        Application.logMessageReceived += OnLog;
        Screen.SetSize(200, 200);
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        Camera camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 100;
        cam.transform.position = new Vector3(0, 0, -100);
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        base.Dispose();
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) exceptions.Add(condition);
    }

    [Fact]
    public void TouchedToggleButtonsOfAGroupKeepOnlyOneOn()
    {
        GameObject page = Inactive("Page");
        GroupComponent group = Group(page.transform);
        ButtonComponent a = Button3D(Wrapper(group), new Vector3(-50, 0, 0), ButtonComponent.States.TWO);
        ButtonComponent b = Button3D(Wrapper(group), new Vector3(50, 0, 0), ButtonComponent.States.TWO);
        ButtonGroupingManager manager = group.gameObject.AddComponent<ButtonGroupingManager>();
        Set(manager, "groupComponent", group);
        foreach (ButtonComponent button in new[] { a, b })
        {
            button.isGrouped = true;
            button.isManaged = true;
            Set(button, "groupManager", manager);
        }
        List<string> log = new List<string>();
        a.buttonPressedEvent += (s, e) => log.Add("A on");
        a.buttonReleasedEvent += (s, e) => log.Add("A off");
        b.buttonPressedEvent += (s, e) => log.Add("B on");
        b.buttonReleasedEvent += (s, e) => log.Add("B off");
        page.SetActive(true);
        Frames(2);

        Tap(new Vector2(50, 100));
        Assert.True(a.pressed);
        Assert.False(b.pressed);
        Tap(new Vector2(150, 100));
        Assert.False(a.pressed);
        Assert.True(b.pressed);
        Frames(10);
        Tap(new Vector2(150, 100)); // a toggle touched again turns off
        Assert.False(b.pressed);
        Assert.Equal(new[] { "A on", "A off", "B on", "B off" }, log);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void PushButtonPressesOnTouchAndReleasesOnLift()
    {
        GameObject page = Inactive("Page");
        ButtonComponent push = Button3D(page.transform, Vector3.zero, ButtonComponent.States.ONE);
        List<string> log = new List<string>();
        push.buttonPressedEvent += (s, e) => log.Add("pressed");
        push.buttonReleasedEvent += (s, e) => log.Add("released");
        page.SetActive(true);
        Frames(2);

        Input.BeginTouch(0, new Vector2(100, 100));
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
        GameObject page = Inactive("Page");
        ButtonComponent button = Button3D(page.transform, Vector3.zero, ButtonComponent.States.THREE);
        List<string> entered = new List<string>();
        page.SetActive(true);
        Frames(2);
        for (int i = 1; i <= 3; i++)
        {
            string key = ButtonComponent.evStateIn + i;
            button.eventsList[key] += (s, e) => entered.Add(key);
        }

        int start = button.currentState;
        for (int i = 0; i < 3; i++)
        {
            Tap(new Vector2(100, 100));
            Frames(10);
        }
        Assert.Equal(start, button.currentState);
        Assert.Equal(3, entered.Count);
        Assert.Equal(ButtonComponent.evStateIn + ((start + 1) % 3 + 1), entered[0]);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void ClickedUIButtonAdvancesAndResetsTheOtherButtonsOfItsGroup()
    {
        Sprite[] art = { Art(), Art(), Art() };
        GameObject page = Inactive("Page");
        GroupComponent group = Group(page.transform);
        UIButtonComponent a = UIButton(Wrapper(group), art);
        UIButtonComponent b = UIButton(Wrapper(group), art);
        UIButtonGroupingManager manager = group.gameObject.AddComponent<UIButtonGroupingManager>();
        Set(manager, "groupComponent", group);
        foreach (UIButtonComponent button in new[] { a, b })
        {
            button.isGrouped = true;
            button.isManaged = true;
            button.groupManager = manager;
        }
        int changed = 0;
        b.stateChangedEvent += (s, e) => changed++;
        page.SetActive(true);
        Frames(2);

        Click(b.button);
        Click(b.button);
        Assert.Equal(3, b.index);
        Assert.Same(art[2], b.imageComponent.mainImage.sprite);
        Assert.Equal(2, changed);
        Click(b.button); // the loop wraps to the first state
        Assert.Equal(1, b.index);
        Click(b.button);

        Click(a.button);
        Assert.Equal(2, a.index);
        Assert.Equal(1, b.index);
        Assert.Same(art[0], b.imageComponent.mainImage.sprite);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SwitchTogglesOnReleaseOverItAndTurnsTheOthersOfItsGroupOff()
    {
        GameObject page = Inactive("Page");
        GroupComponent group = Group(page.transform);
        UISwitchComponent a = UISwitch(Wrapper(group));
        UISwitchComponent b = UISwitch(Wrapper(group));
        UISwitchGroupingManager manager = group.gameObject.AddComponent<UISwitchGroupingManager>();
        Set(manager, "groupComponent", group);
        foreach (UISwitchComponent s in new[] { a, b })
        {
            s.isGrouped = true;
            s.isManaged = true;
            s.groupManager = manager;
        }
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
        Assert.Equal(1, aOff);
        Press(b, releaseOver: false); // dragged off before the release: no change
        Assert.True(b.isOn);
        Press(b, releaseOver: true);
        Assert.False(b.isOn);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void SolnonexButtonSendsItsMessageOnATapButNotOnASlide()
    {
        GameObject page = Inactive("Page");
        GameObject target = new GameObject("Target");
        target.transform.SetParent(page.transform, false);
        MessageProbe probe = target.AddComponent<MessageProbe>();
        GameObject go = new GameObject("Solnonex Button");
        go.transform.SetParent(page.transform, false);
        go.transform.localScale = new Vector3(60, 60, 1);
        go.AddComponent<BoxCollider>();
        SolnonexSendMessageButton button = go.AddComponent<SolnonexSendMessageButton>();
        button.Activation = SolnonexButtonBase.ButtonActivation.OnTouchBeginAndThenEndWithoutSlide;
        button.SlideTolerance = 10;
        button.target = target;
        button.message = "Ping";
        button.parameter = "hello";
        page.SetActive(true);
        Frames(2);

        Tap(new Vector2(100, 100));
        Assert.Equal(new[] { "hello" }, probe.received);

        Input.BeginTouch(0, new Vector2(90, 100));
        Frames(1);
        Input.MoveTouch(0, new Vector2(110, 100));
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
        Assert.Single(probe.received);
        Assert.Empty(exceptions);
    }

    public class MessageProbe : MonoBehaviour
    {
        public List<string> received = new List<string>();

        public void Ping(string parameter)
        {
            received.Add(parameter);
        }
    }

    // ---- page set-up -------------------------------------------------------------------------

    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GroupComponent Group(Transform parent)
    {
        GameObject go = new GameObject("Group");
        go.transform.SetParent(parent, false);
        return go.AddComponent<GroupComponent>();
    }

    private static Transform Wrapper(GroupComponent group)
    {
        GameObject wrapper = new GameObject("Wrapper");
        wrapper.transform.SetParent(group.transform, false);
        return wrapper.transform;
    }

    private static ButtonComponent Button3D(Transform parent, Vector3 position, ButtonComponent.States states)
    {
        GameObject go = new GameObject("Button");
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.AddComponent<BoxCollider>();
        ButtonComponent button = go.AddComponent<ButtonComponent>();
        GameObject image = new GameObject("Image");
        image.transform.SetParent(go.transform, false);
        image.AddComponent<MeshRenderer>();
        button.mainImage = image.AddComponent<Image3D>();
        GameObject label = new GameObject("Label");
        label.transform.SetParent(go.transform, false);
        label.AddComponent<MeshRenderer>();
        button.labelMesh = label.AddComponent<TextMesh>();
        button.states = states;
        button.showType = ButtonComponent.ShowType.IMAGE;
        button.buttonSize = new Vector2(60, 30);
        return button;
    }

    private static UIButtonComponent UIButton(Transform parent, Sprite[] sprites)
    {
        GameObject go = new GameObject("UI Button");
        go.transform.SetParent(parent, false);
        UIButtonComponent ui = go.AddComponent<UIButtonComponent>();
        ui.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        ui.col = go.AddComponent<BoxCollider>();
        ui.button = go.AddComponent<Button>();
        GameObject text = new GameObject("Text");
        text.transform.SetParent(go.transform, false);
        ui.buttonText = text.AddComponent<Text>();
        ui.imageComponent = UIImage(go.transform, sprites);
        ui.imageComponent.loopType = LoopType.Loop;
        // The prefab's persistent onClick listener.
        ui.button.onClick.AddListener(ui.OnClick);
        return ui;
    }

    private static UIImageComponent UIImage(Transform parent, Sprite[] sprites)
    {
        GameObject go = new GameObject("UI Image");
        go.transform.SetParent(parent, false);
        UIImageComponent image = go.AddComponent<UIImageComponent>();
        image.canvasRect = go.AddComponent<RectTransform>();
        image.col = go.AddComponent<BoxCollider>();
        image.mainImage = go.AddComponent<Image>();
        image.multiImage = true;
        image.count = sprites.Length;
        List<Sprite> list = image.sprites;
        list.Clear();
        list.AddRange(sprites);
        image.mainImage.sprite = sprites[0];
        return image;
    }

    private static UISwitchComponent UISwitch(Transform parent)
    {
        GameObject go = new GameObject("UI Switch");
        go.transform.SetParent(parent, false);
        UISwitchComponent s = go.AddComponent<UISwitchComponent>();
        s.canvasRect = go.AddComponent<RectTransform>();
        go.AddComponent<GraphicRaycaster>();
        s.col = go.AddComponent<BoxCollider>();
        s.button = go.AddComponent<Button>();
        s.image = go.AddComponent<Image>();
        GameObject text = new GameObject("Text");
        text.transform.SetParent(go.transform, false);
        s.text = text.AddComponent<Text>();
        s.switchMode = SwitchMode.Mode3;
        return s;
    }

    private static Sprite Art()
    {
        return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }

    private static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new ArgumentException(field);
    }

    // ---- input -------------------------------------------------------------------------------

    private static void Tap(Vector2 at)
    {
        Input.BeginTouch(0, at);
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
    }

    private static void Click(Button button)
    {
        ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>Pointer enter, down, (exit,) up: the calls the switch prefab's EventTrigger makes.</summary>
    private static void Press(UISwitchComponent s, bool releaseOver)
    {
        s.OnMouseEnterSwitch();
        s.OnMouseDownSwitch();
        if (!releaseOver) s.OnMouseExitSwitch();
        s.OnMouseUpSwitch();
        if (releaseOver) s.OnMouseExitSwitch();
    }
}
