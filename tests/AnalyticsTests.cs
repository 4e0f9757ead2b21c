using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// J12: AnalyticsManager page views and AnalyticsBehaviour hits reach AnalyticsSender's tracker
/// (the GoogleAnalyticsV4 stand-in), from the program's start on the sample book with the analytics
/// objects the start's Loader scene holds.
/// </summary>
public class AnalyticsTests : EngineTest
{
    [Fact]
    public void OpeningAPageSendsItsPageViewAtOnceWhenDispatchIsImmediate()
    {
        GoogleAnalyticsV4 tracker = StartApp("Immediately");

        GoogleAnalyticsV4.Hit view = Assert.Single(tracker.hits.FindAll(h => h.hitType == "screenview"));
        Assert.Equal(FirstPage, view.parameters["cd"]);
        Assert.Equal(FirstPage, view.parameters["cd1"]);
        Assert.Equal("PKG1", view.parameters["cd3"]);
        Assert.Equal("PAGE_VIEW", view.parameters["cd9"]);
        Assert.Equal("UA-1", view.parameters["tid"]);
        Assert.True(view.inSession);
        Assert.True(view.dispatched);
    }

    [Fact]
    public void AButtonPressHitWaitsForTheDispatchPeriodUntilTheAppPauses()
    {
        GoogleAnalyticsV4 tracker = StartApp("Often");
        ButtonComponent button = Object.FindObjectOfType<ButtonComponent>();
        GameObject go = Inactive("Analytics");
        go.transform.SetParent(button.transform, false);
        AnalyticsBehaviour analytics = go.AddComponent<AnalyticsBehaviour>();
        analytics.unifyDataSource[0].actionReceiver = button;
        analytics.unifyDataSource[0].eventKey = "buttonPressedEvent";
        analytics.triggerSource = (int)AnalyticsBehaviour.TriggerSource.EVENT;
        analytics.dataSource = (int)AnalyticsBehaviour.DataSource.LITERAL;
        analytics.analyticsType = (int)AnalyticsBehaviour.AnalyticsType.EVENT;
        analytics.category = "Lesson";
        analytics.action = "Next pressed";
        go.SetActive(true);

        button.DoTouch();

        GoogleAnalyticsV4.Hit press = tracker.hits[tracker.hits.Count - 1];
        Assert.Equal("event", press.hitType);
        Assert.Equal("Lesson", press.parameters["ec"]);
        Assert.Equal("Next pressed", press.parameters["ea"]);
        Assert.Equal(FirstPage, press.parameters["cd1"]);
        Assert.Single(tracker.hits.FindAll(h => h.hitType == "screenview"));
        Assert.True(tracker.hits.TrueForAll(h => !h.dispatched));

        EngineHost.Pause(true);
        Assert.True(tracker.hits.TrueForAll(h => h.dispatched));
    }

    /// <summary>
    /// Starts the sample book with analytics on (property UA-1, the given dispatch frequency) and
    /// steps until the first page is open; returns the start's tracker.
    /// </summary>
    private GoogleAnalyticsV4 StartApp(string frequency)
    {
        string content = CopySampleContent(master => master.Replace("</Settings>",
            "<SendAnalyticsData>True</SendAnalyticsData><AnalyticsPropertyID>UA-1</AnalyticsPropertyID>" +
            "<AnalyticsDevPropertyID>UA-1</AnalyticsDevPropertyID><AnalyticsDispathFrequency>" + frequency +
            "</AnalyticsDispathFrequency></Settings>"));

        global::Start.Build(content, Path.Combine(folder, "Persistent"));
        Assert.True(global::Start.RunUntilOpen(FirstPage, 600));
        return Object.FindObjectOfType<GoogleAnalyticsV4>();
    }
}
