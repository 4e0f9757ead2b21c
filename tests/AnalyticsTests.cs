/*
 * Runs the sample book from its start with analytics switched on and checks the hits recorded on
 * the GoogleAnalyticsV4 tracker found in the scene. Each test first calls StartApp, which adds the
 * analytics settings to the book's master file, builds the app and steps until the first page is
 * open. The first test checks the page-view and view-time hits under immediate dispatch. The
 * second attaches an AnalyticsBehaviour to the page's button and checks three things: its event
 * hits wait in the queue until the app pauses, and "Disable Trigger" stops them until "Enable
 * Trigger".
 */
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// AnalyticsManager page views and view times and AnalyticsBehaviour hits reach
/// AnalyticsSender's tracker (the GoogleAnalyticsV4 stand-in), from the program's start on the
/// sample book with the analytics objects the start's Loader scene holds.
/// </summary>
public class AnalyticsTests : EngineTest
{
    [Fact]
    public void OpeningAPageSendsItsPageViewAndLeavingItItsViewTimeAtOnceWhenDispatchIsImmediate()
    {
        // With "Immediately" each hit is expected to be dispatched as soon as it is recorded,
        // which the dispatched assertions below rely on.
        GoogleAnalyticsV4 tracker = StartApp("Immediately");

        // Assert.Single checks that opening gave exactly one screen view and returns it; cd and
        // cd1 carry the page name, and cd9 tells a page view from a page view time.
        GoogleAnalyticsV4.Hit view = Assert.Single(tracker.hits.FindAll(h => h.hitType == "screenview"));
        Assert.Equal(FirstPage, view.parameters["cd"]);
        Assert.Equal(FirstPage, view.parameters["cd1"]);
        Assert.Equal("PKG1", view.parameters["cd3"]);
        Assert.Equal("PAGE_VIEW", view.parameters["cd9"]);
        Assert.Equal("UA-1", view.parameters["tid"]);
        Assert.True(view.inSession);
        Assert.True(view.dispatched);

        // The 20 ms sleep is what makes the lower bound on utt, checked below, hold.
        Thread.Sleep(20); // the learner looks at the page
        // Leaving the first page by opening the second is what records the timing hit for the
        // first page and a second screen view.
        Assert.True(global::Start.Open(SecondPage, 600));

        // The timing hit belongs to the page being left: utv and cd1 hold FirstPage, not
        // SecondPage.
        GoogleAnalyticsV4.Hit time = Assert.Single(tracker.hits.FindAll(h => h.hitType == "timing"));
        Assert.Equal("PAGE_VIEW_TIME", time.parameters["utc"]);
        Assert.Equal(FirstPage, time.parameters["utv"]);
        Assert.True(long.Parse(time.parameters["utt"]) >= 20, "view time " + time.parameters["utt"] + " ms");
        Assert.Equal(FirstPage, time.parameters["cd1"]);
        Assert.Equal("PAGE_VIEW_TIME", time.parameters["cd9"]);
        Assert.True(time.dispatched);
        // Screen views are kept in the order the pages opened, so the names must read first page,
        // then second.
        Assert.Equal(new[] { FirstPage, SecondPage }, tracker.hits.FindAll(h => h.hitType == "screenview").ConvertAll(h => h.parameters["cd"]));
    }

    [Fact]
    public void AButtonPressHitWaitsForTheDispatchPeriodUntilTheAppPausesAndStopsWhileDisabled()
    {
        // With "Often" hits are queued rather than sent at once, which the all-undispatched
        // assertion below depends on.
        GoogleAnalyticsV4 tracker = StartApp("Often");
        ButtonComponent button = Object.FindObjectOfType<ButtonComponent>();
        // The host starts inactive so that every field is set before the AnalyticsBehaviour's
        // Awake and OnEnable run on activation.
        GameObject go = Inactive("Analytics");
        go.transform.SetParent(button.transform, false);
        AnalyticsBehaviour analytics = go.AddComponent<AnalyticsBehaviour>();
        // Slot 0 of unifyDataSource names the event that triggers the hit: the button's
        // buttonPressedEvent.
        analytics.unifyDataSource[0].actionReceiver = button;
        analytics.unifyDataSource[0].eventKey = "buttonPressedEvent";
        analytics.triggerSource = (int)AnalyticsBehaviour.TriggerSource.EVENT;
        analytics.dataSource = (int)AnalyticsBehaviour.DataSource.UNIFY;
        analytics.addCustomStringProperty = true; // the button's state, serialized through the JSON interface
        // Slot 4 supplies the custom string property, the button's pressed value, which arrives as
        // cd11 "false" below.
        analytics.unifyDataSource[4].actionReceiver = button;
        analytics.unifyDataSource[4].propertyKey = "pressed";
        analytics.analyticsType = (int)AnalyticsBehaviour.AnalyticsType.EVENT;
        analytics.category = "Lesson";
        analytics.action = "Next pressed";
        go.SetActive(true);

        button.DoTouch();

        // The press is taken as the last hit recorded; cd1 carries the page that was open when the
        // button was pressed.
        GoogleAnalyticsV4.Hit press = tracker.hits[tracker.hits.Count - 1];
        Assert.Equal("event", press.hitType);
        Assert.Equal("Lesson", press.parameters["ec"]);
        Assert.Equal("Next pressed", press.parameters["ea"]);
        Assert.Equal(FirstPage, press.parameters["cd1"]);
        Assert.Equal("false", press.parameters["cd11"]);
        // A button press records no extra screen view.
        Assert.Single(tracker.hits.FindAll(h => h.hitType == "screenview"));
        Assert.True(tracker.hits.TrueForAll(h => !h.dispatched));

        // A trigger's "Disable Trigger" stops the hits until "Enable Trigger".
        analytics.actionsList["Disable Trigger"]();
        // A touch while the trigger is disabled adds no hit, so the count of "Next pressed" events
        // stays at one.
        button.DoTouch();
        Assert.Single(tracker.hits.FindAll(h => h.hitType == "event" && h.parameters["ea"] == "Next pressed"));
        analytics.actionsList["Enable Trigger"]();
        button.DoTouch();
        Assert.Equal(2, tracker.hits.FindAll(h => h.hitType == "event" && h.parameters["ea"] == "Next pressed").Count);

        // Pausing the app flushes the queue: every hit recorded so far, the screen view included,
        // is then dispatched.
        EngineHost.Pause(true);
        Assert.True(tracker.hits.TrueForAll(h => h.dispatched));
    }

    /// <summary>
    /// Starts the sample book with analytics on (property UA-1, the given dispatch frequency) and
    /// steps until the first page is open; returns the start's tracker.
    /// </summary>
    private GoogleAnalyticsV4 StartApp(string frequency)
    {
        // The analytics elements are spliced in just before the closing Settings tag; both
        // property IDs are UA-1, so the tid checked above is UA-1 whichever of them is used.
        string content = CopySampleContent(master => master.Replace("</Settings>",
            "<SendAnalyticsData>True</SendAnalyticsData><AnalyticsPropertyID>UA-1</AnalyticsPropertyID>" +
            "<AnalyticsDevPropertyID>UA-1</AnalyticsDevPropertyID><AnalyticsDispathFrequency>" + frequency +
            "</AnalyticsDispathFrequency></Settings>"));

        global::Start.Build(content, Persistent);
        Assert.True(global::Start.RunUntilOpen(FirstPage, 600));
        // The tracker is fetched only once the first page is open, so it already holds that page's
        // screen view.
        return Object.FindObjectOfType<GoogleAnalyticsV4>();
    }
}
