/*
 * Exercises trigger components end to end: each test configures components on inactive objects,
 * activates them, then fires a hub input or output, an action name or a static event. It then
 * checks opened URLs, output counts, captured log lines or page changes. TriggerBehaviour cases
 * cover timers, cancelling, disabling and a refused location; SuperTriggerBehaviour cases build
 * action trees whose nodes link a static method to its argument by key and parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>TriggerBehaviour, SuperTriggerBehaviour, SystemActions/SystemEvents and EventHubComponent.</summary>
public class TriggerTests : EngineTest
{
    private readonly List<string> logs;

    /// <summary>
    /// xUnit builds a new instance for each test, so clearing the recorded URLs and starting a
    /// fresh log capture here keeps earlier tests' opens and messages out of these assertions.
    /// </summary>
    public TriggerTests()
    {
        Application.LastOpenedURL.Clear();
        logs = RecordLog();
    }

    [Fact]
    public void TriggerOpensItsEvaluatedUrlWhenItsSourceEventFiresAndItsTimerRunsOut()
    {
        GameObject page = Inactive("Hub");
        EventHubComponent hub = Hub(page, new[] { "go" }, new string[0]);
        TriggerBehaviour trigger = page.AddComponent<TriggerBehaviour>();
        trigger.SetURL("http://example.test/{{ECHO[page1]}}");
        trigger.timer = 0.5f;
        trigger.eventSource = hub;
        trigger.eventKey = "go";
        int dispatched = 0;
        trigger.triggerDispatchedEvent += (sender, e) => dispatched++;
        page.SetActive(true);
        Frames(1);

        // The input only starts the 0.5 s timer, so 20 frames fall short of it and nothing is open
        // yet. After 40 frames the URL has opened once, with its ECHO placeholder replaced by
        // page1.
        hub.NotifyInput("go");
        Frames(20);
        Assert.Empty(Application.LastOpenedURL);
        Frames(20);

        Assert.Equal(new[] { "http://example.test/page1" }, Application.LastOpenedURL);
        Assert.Equal(1, dispatched);
    }

    [Fact]
    public void FireActionReachesItsTargetOnlyWhenThePendingTimerIsNotCancelledOrDisabled()
    {
        GameObject page = Inactive("Page");
        EventHubComponent hub = Hub(page, new string[0], new[] { "shown" });
        TriggerBehaviour trigger = page.AddComponent<TriggerBehaviour>();
        trigger.SetAction(null, hub, "shown");
        trigger.timer = 0.2f;
        page.SetActive(true);
        int shown = 0;
        hub.outputDispatchList["shown"] += (sender, e) => shown++;

        // Dispatch waits out the 0.2 s timer, which 20 frames pass; the hub also keeps the last
        // sent output in its static selectedOutputName.
        trigger.FireAction("Dispatch");
        Frames(20);
        Assert.Equal(1, shown);
        Assert.Equal("shown", EventHubComponent.selectedOutputName);

        // Cancel Timer drops the pending dispatch, and Disable Trigger drops one too and also
        // blocks Dispatch Now, so the count stays 1 through these three attempts.
        trigger.FireAction("Dispatch");
        trigger.FireAction("Cancel Timer");
        Frames(20);
        trigger.FireAction("Dispatch");
        trigger.FireAction("Disable Trigger");
        Frames(20);
        trigger.FireAction("Dispatch Now");
        Assert.Equal(1, shown);

        // After re-enabling, Dispatch Now raises the output with no frame stepped, so the count is
        // 2 at once.
        trigger.FireAction("Enable Trigger");
        trigger.FireAction("Dispatch Now");
        Assert.Equal(2, shown);
    }

    [Fact]
    public void OpenLocationTriggerGoesThroughAppControllerWhichRefusesItBeforeTheAppHasStarted()
    {
        AppController app = new GameObject("AppController").AddComponent<AppController>();
        app.enabled = false;
        GameObject page = Inactive("Page");
        page.AddComponent<TriggerBehaviour>().SetLocation("DEMO/CH1/L1/1?from=trigger");
        page.SetActive(true);

        page.GetComponent<TriggerBehaviour>().FireAction("Dispatch Now");

        // The refusal shows in three ways: the localized not-authorized message, the trigger's
        // invalid-location line with the full location, and the from=trigger query never reaching
        // the system register.
        Assert.Contains(TextManager.GetText("OpenLocation command is not authorized yet. You must log in first."), logs);
        Assert.Contains(logs, l => l.Contains("Trigger: Invalid Location: DEMO/CH1/L1/1?from=trigger"));
        Assert.Equal(string.Empty, RegisterManager.LoadSystemRegister("from"));
    }

    [Fact]
    public void SystemActionOfATriggerOnThePageTurnsToTheNextPage()
    {
        OpenPage();
        GameObject content = OnPage("Content");
        ButtonComponent button = Button3D(content.transform, Vector3.zero, ButtonComponent.States.ONE, new Vector2(100, 100));
        TriggerBehaviour trigger = content.AddComponent<TriggerBehaviour>();
        trigger.SetAction(button, null, SystemActions.prefix + "Next Page");
        trigger.eventKey = ButtonComponent.evButtonPressed;
        content.SetActive(true);
        Frames(2);

        // The count is taken before the tap so that RunUntilOpen, limited to 300, waits only for a
        // page change that comes after it.
        int since = Start.PageChanges.Count;
        TapOnPage(button);
        Assert.True(Start.RunUntilOpen(SecondPage, 300, since));
    }

    [Fact]
    public void SuperTriggerOnTheStaticLoginEventRunsAStaticSystemActionWithItsEvaluatedParameter()
    {
        SuperTriggerEvent loginSucceeded = new SuperTriggerEvent { eventSource = Member("SystemEvents", "loginSucceededEvent", SuperTriggerReflectionType.EVENT) };
        // The root node (key 0, parent -1) holds the DebugLog method and its child (key 1, parent
        // 0) holds the literal argument, whose ECHO placeholder evaluates to welcome before the
        // call.
        SuperTrigger(loginSucceeded, Node(Member("SystemActions", "DebugLog", SuperTriggerReflectionType.METHOD), 0, -1), Node(Literal("{{ECHO[welcome]}}"), 1, 0));
        GameObject loginScene = Inactive("Login");
        LoginController login = loginScene.AddComponent<LoginController>();

        SystemEvents.OnLoginSucceeded(login, EventArgs.Empty);

        Assert.Contains("welcome", logs);
    }

    [Fact]
    public void SuperTriggerOnTheStaticHubOutputEventChecksItsConditionAndRunsItsActionTree()
    {
        GameObject page = Inactive("Page");
        EventHubComponent hub = Hub(page, new string[0], new[] { "shown", "hidden" });
        page.SetActive(true);
        // The condition and the action argument both read this source, so both see the output name
        // the hub has just sent.
        SuperTriggerDataSource selectedOutput = Member("EventHubComponent", "GetSelectedOutputName", SuperTriggerReflectionType.METHOD);
        SuperTriggerEvent sentOutput = new SuperTriggerEvent
        {
            eventSource = Member("EventHubComponent", "sentOutputEvent", SuperTriggerReflectionType.EVENT),
            useCondition = true,
            eventConditions = new List<SuperTriggerEventCondition>
            {
                new SuperTriggerEventCondition
                {
                    comparisonSource = Array(Node(selectedOutput, 0, -1)),
                    comparisonTarget = Array(Node(Literal("shown"), 0, -1)),
                    comparisonType = SuperTriggerBehaviour.ComparisonType.EQUAL,
                },
            },
        };
        SuperTriggerBehaviour trigger = SuperTrigger(sentOutput,
            Node(Member("SystemActions", "DebugLog", SuperTriggerReflectionType.METHOD), 0, -1), Node(selectedOutput, 1, 0));
        int dispatched = 0;
        trigger.dispatchedEvent += (sender, e) => dispatched++;

        // hidden fails the EQUAL comparison with the literal shown, so nothing dispatches or logs;
        // shown passes and logs itself.
        hub.NotifyOutput("hidden");
        Assert.Equal(0, dispatched);
        hub.NotifyOutput("shown");

        Assert.Equal(1, dispatched);
        Assert.Contains("shown", logs);
        Assert.DoesNotContain("hidden", logs);
    }

    // ---- helpers ---------------------------------------------------------------------------------

    private static EventHubComponent Hub(GameObject go, string[] inputs, string[] outputs)
    {
        EventHubComponent hub = go.AddComponent<EventHubComponent>();
        hub.inputNames = new List<string>(inputs);
        hub.outputNames = new List<string>(outputs);
        return hub;
    }

    private static SuperTriggerBehaviour SuperTrigger(SuperTriggerEvent triggerEvent, params SuperTriggerActionNode[] action)
    {
        // Activation comes only after the event and action tree are assigned; each call adds a
        // single action array.
        GameObject go = Inactive("SuperTrigger");
        SuperTriggerBehaviour trigger = go.AddComponent<SuperTriggerBehaviour>();
        trigger.triggerEvent = triggerEvent;
        trigger.triggerActions.Add(Array(action));
        go.SetActive(true);
        return trigger;
    }

    private static SuperTriggerActionArray Array(params SuperTriggerActionNode[] nodes)
    {
        return new SuperTriggerActionArray(nodes);
    }

    /// <summary>
    /// key identifies the node within its array and parent holds the key of the node it belongs to,
    /// with -1 for the root.
    /// </summary>
    private static SuperTriggerActionNode Node(SuperTriggerDataSource source, int key, int parent)
    {
        return new SuperTriggerActionNode(source, key, parent);
    }

    /// <summary>A member chosen by type name, as the trigger editor stores a static member (no object).</summary>
    private static SuperTriggerDataSource Member(string type, string key, SuperTriggerReflectionType kind)
    {
        return new SuperTriggerDataSource { objType = type, key = key, reflectionType = kind };
    }

    private static SuperTriggerDataSource Literal(string value)
    {
        // The vault stores the value with its type, string here, and isDataLiteral makes the
        // source hand back that stored value rather than look up a member.
        LiteralPropertyVault vault = new LiteralPropertyVault();
        vault.StoreValue(value, typeof(string));
        return new SuperTriggerDataSource { isDataLiteral = true, literalParameter = vault };
    }
}
