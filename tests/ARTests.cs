/*
 * Tests of AR image-target tracking and of GPS-placed AR objects: each test builds a page
 * hierarchy in code, activates it, runs engine frames and then checks placements, raised events
 * and that no exception was logged. Static state such as the Vuforia-started flag, the last GPS
 * location, sensor support and the cached checkpoint lists lives across tests. For that reason the
 * constructor resets it before each test and Dispose resets it again afterwards. StartVuforiaPage
 * and StartARLocationsPage wire each component's fields by hand, run frames until it is ready, and
 * return it for the test to drive with ReportStatus or fed locations.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

/// <summary>
/// AR image targets (VuforiaComponent, DataSetLoader, VuforiaInterface) on the Vuforia
/// stand-in, and AR locations and GPS, on the page the start opened.
/// </summary>
public class ARTests : EngineTest
{
    /// <summary>
    /// Two image targets with authored sizes as width then height. Stone is 2:1 and Leaf is square,
    /// so a rewritten Stone height shows the proportion being kept.
    /// </summary>
    const string DataSetXml = "<?xml version=\"1.0\"?><QCARConfig><Tracking>"
        + "<ImageTarget name=\"Stone\" size=\"0.2 0.1\" /><ImageTarget name=\"Leaf\" size=\"0.3 0.3\" />"
        + "</Tracking></QCARConfig>";

    /// <summary>
    /// Filled by RecordLog with every exception logged during the test. Each test asserts it is
    /// empty, so an exception a component catches and logs still fails the test.
    /// </summary>
    private readonly List<string> exceptions;

    public ARTests()
    {
        // A static flag, so it would otherwise carry a previous test's value into this one.
        VuforiaComponent.vuforiaStarted = false;
        // A fresh location object, so no fix from an earlier test is taken as the current one.
        GPSServiceController.lastLocation = new CustomLocationInfo();
        exceptions = RecordLog(LogType.Exception);
        OpenPage();
    }

    public override void Dispose()
    {
        // The base teardown runs first; the statics are reset afterwards.
        base.Dispose();
        VuforiaComponent.vuforiaStarted = false;
        SystemInfo.SetSensorSupport(false, false, false);
        GPSServiceController.lastLocation = new CustomLocationInfo();
        // The private static class cache and the public list cache are set to empty lists rather
        // than null, so nothing read later sees this test's checkpoints.
        typeof(GPSCheckpointClass).GetField("_GPSCheckpointClassList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<GPSCheckpointClass>());
        GPSCheckpointList.GPSCheckpointLists = new List<GPSCheckpointList>();
    }

    [Fact]
    public void SightedTargetRaisesFoundAndPlacesItsObjectAndLosingItRaisesLost()
    {
        VuforiaComponent ar = StartVuforiaPage();
        List<string> events = new List<string>();
        ar.targetDetectedEvent += (s, e) => events.Add("detected " + ar.activeTargetName);
        ar.targetLostEvent += (s, e) => events.Add("lost");
        ar.eventsList["Stone Detected"] += (s, e) => events.Add("Stone Detected");
        ar.eventsList["Stone Lost"] += (s, e) => events.Add("Stone Lost");

        // The data set loaded from its XML, written with the authored target width (height kept
        // in proportion): one target object per target, under the component.
        string written = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Cards_vf1.xml"));
        // Width 0.5 comes from TargetData("Stone", 0.5f). The height is 0.5 × 0.1 / 0.2 = 0.25,
        // and both are written with six decimals.
        Assert.Contains("name=\"Stone\" size=\"0.500000 0.250000\"", written);
        TrackableBehaviour stone = Trackable(ar, "Stone");
        // One TrackableBehaviour for each ImageTarget in the XML: Stone and Leaf.
        Assert.Equal(2, ar.GetComponentsInChildren<TrackableBehaviour>().Length);

        // TRACKED raises the general detected event before the per-target "Stone Detected" entry
        // of eventsList. activeTargetName is already "Stone" when the general handler reads it.
        Assert.True(stone.ReportStatus(TrackableBehaviour.Status.TRACKED));
        Assert.Equal(new[] { "detected Stone", "Stone Detected" }, events);
        // The clone of the statue prefab sits under an extra "_Parent" object under the target.
        Transform placed = stone.transform.Find("Statue(Clone)_Parent/Statue(Clone)");
        Assert.NotNull(placed);
        // Scale 0.5 comes from the Stone TargetData; Leaf keeps the default.
        Assert.Equal(0.5f, placed.localScale.x, 3);

        // NOT_FOUND raises the general lost event before "Stone Lost" and clears the active target
        // name.
        Assert.True(stone.ReportStatus(TrackableBehaviour.Status.NOT_FOUND));
        Assert.Equal(new[] { "detected Stone", "Stone Detected", "lost", "Stone Lost" }, events);
        Assert.Equal(string.Empty, ar.activeTargetName);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void DataSetSizesAreReadAndWrittenWithADotOnADeviceWithACommaDecimalMark()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // pt-BR uses a comma as its decimal mark, so reading or writing sizes with the current
        // culture would misread "0.15" or write "0,375000".
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            // Stone becomes 0.2 × 0.15, so the rewritten height is 0.5 × 0.15 / 0.2 = 0.375.
            StartVuforiaPage(DataSetXml.Replace("size=\"0.2 0.1\"", "size=\"0.2 0.15\""));

            string written = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Cards_vf1.xml"));
            Assert.Contains("name=\"Stone\" size=\"0.500000 0.375000\"", written);
            Assert.Empty(exceptions);
        }
        finally
        {
            // Restored in finally so a failed assertion cannot leave later tests running under
            // pt-BR.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SetActiveOffStopsTrackingAndOnResumesTheSameDataSet()
    {
        VuforiaComponent ar = StartVuforiaPage();
        TrackableBehaviour leaf = Trackable(ar, "Leaf");

        // Turning the component off clears vuforiaStatus, and tracking reports are refused while
        // it is off.
        ar.SetComponentActive(false);
        Assert.False(ar.vuforiaStatus);
        Assert.False(leaf.ReportStatus(TrackableBehaviour.Status.TRACKED));

        ar.SetComponentActive(true);
        // The restart takes one frame before vuforiaStatus is true again.
        Frames(1);
        Assert.True(ar.vuforiaStatus);
        // The same TrackableBehaviour instance proves the data set was not loaded a second time.
        Assert.Same(leaf, Trackable(ar, "Leaf"));
        Assert.True(leaf.ReportStatus(TrackableBehaviour.Status.TRACKED));
        Assert.Equal("Leaf", ar.activeTargetName);
        Assert.Empty(exceptions);
    }

    // ---- AR locations and GPS ----------------------------------------------------------

    const string CheckpointClasses = "[{\"classIdentifier\":\"flag\",\"threeDPrefabPath\":\"Flag\",\"visibleRange\":{\"x\":0,\"y\":120000}}]";
    /// <summary>
    /// listID 3 matches the checkpointGroupID the page is given. Coordinates are x latitude and y
    /// longitude: "east" is 0.01° east of the origin and "north" 1° north of it.
    /// </summary>
    const string Checkpoints = "[{\"listIdentifier\":\"Walk\",\"listID\":3,\"list\":["
        + "{\"classIdentifier\":\"flag\",\"coordinates\":{\"x\":0.0,\"y\":0.01,\"z\":0.0},\"hasIdentifier\":true,\"checkpointIdentifier\":\"east\"},"
        + "{\"classIdentifier\":\"flag\",\"coordinates\":{\"x\":1.0,\"y\":0.0,\"z\":0.0},\"hasIdentifier\":true,\"checkpointIdentifier\":\"north\"}]}]";

    [Fact]
    public void FedLocationPlacesCheckpointObjectsAtTheirDistanceAndBearingAndRaisesCheckpointEvents()
    {
        ARLocationsComponent ar = StartARLocationsPage();
        List<string> events = new List<string>();
        ar.checkpointActivatedEvent += (s, e) => events.Add("in " + ar.lastActiveCheckpointIdentifiers);
        ar.checkpointDeactivatedEvent += (s, e) => events.Add("out " + ar.lastDeactiveCheckpointIdentifiers);

        // A fix at latitude 0, longitude 0, then ten frames for the service and placement to catch
        // up.
        Input.SetLocation(0f, 0f, 0f, 5f, 5f);
        Frames(10);
        // East: 0.01 degree of longitude on the equator, bearing 90 (+x); north: one degree of
        // latitude (~111 km), bearing 0 (+z).
        Transform east = ar.virtualObjectManager.virtualObjects[0].gameObject.transform;
        Transform north = ar.virtualObjectManager.virtualObjects[1].gameObject.transform;
        Assert.Same(ar.transform, east.parent);
        // 0.01° of longitude on the equator is about 111,195 m × 0.01 ≈ 1111.95 m along +x.
        AssertNear(new Vector3(1111.95f, 0f, 0f), east.localPosition, 0.5f);
        AssertNear(new Vector3(0f, 0f, 111194.9f), north.localPosition, 5f);
        // Both checkpoints are within 120 km of the origin, so each raises an activation in list
        // order.
        Assert.Equal(new[] { "in east", "in north" }, events);

        // Walking to (1, 0.5): the north flag lies ~55.6 km due west, the east one (~124 km) beyond
        // the 120 km visible range.
        Input.SetLocation(1f, 0.5f, 0f, 5f, 5f);
        Frames(10);
        // From (1, 0.5) the north flag at (1, 0) is 0.5° west: 0.5 × 111,195 × cos 1° ≈ 55,589 m
        // along −x. The east flag is about 1.114° away, roughly 124 km.
        AssertNear(new Vector3(-55589f, 0f, 0f), north.localPosition, 60f);
        // Leaving the visible range deactivates the object and raises "out east"; north stays
        // active.
        Assert.False(east.gameObject.activeSelf);
        Assert.True(north.gameObject.activeSelf);
        Assert.Equal(new[] { "in east", "in north", "out east" }, events);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void AfterTheUserTurnsLocationOffAndOnTheObjectsFollowTheNewFix()
    {
        ARLocationsComponent ar = StartARLocationsPage();
        // Records only the two named GPS events of the component.
        List<string> events = RecordEvents(ar, "GPS Signal Lost", "GPS Signal Returned");
        Input.SetLocation(0f, 0f, 0f, 5f, 5f);
        Frames(10);
        Transform north = ar.virtualObjectManager.virtualObjects[1].gameObject.transform;
        AssertNear(new Vector3(0f, 0f, 111194.9f), north.localPosition, 5f);

        // Turning location off for two frames raises "GPS Signal Lost". Turning it back on with a
        // new fix raises "GPS Signal Returned".
        Input.SetLocationEnabledByUser(false);
        Frames(2);
        Input.SetLocationEnabledByUser(true);
        Input.SetLocation(1f, 0.5f, 0f, 5f, 5f);
        Frames(10);
        Assert.Equal(new[] { "GPS Signal Lost", "GPS Signal Returned" }, events);
        Assert.Equal(LocationServiceStatus.Running, GPSServiceController.status);
        // The same position as after the walk in the previous test, so the objects were placed
        // again from the new fix.
        AssertNear(new Vector3(-55589f, 0f, 0f), north.localPosition, 60f);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void MapMarkersArePlacedFromTheReferencePointsNearestTheFixAndFromPointsOnOneLatitude()
    {
        Input.SetLocationEnabledByUser(true);
        // An empty list rather than null, so no checkpoint files are loaded for this page.
        GPSCheckpointList.GPSCheckpointLists = new List<GPSCheckpointList>();    // a book without checkpoints
        // An authored map: 1 unit per 0.001 degree, x east and y north. The first reference point
        // is far away and placed inexactly; the five near ones are exact.
        GameObject map = OnPage("Map");
        GameObject marker = Child(map.transform, "Marker");
        marker.AddComponent<GroupComponent>();
        GPSLocationBehaviour located = marker.AddComponent<GPSLocationBehaviour>();
        located.showPrecision = false;
        located.SetReferencePoint(new Vector2(80f, 20f), new DoubleVector3(0.05, 0.05, 0));
        // Each map point is (longitude × 1000, latitude × 1000). The first point, (80, 20) for
        // (0.05, 0.05), should be (50, 50), so a result using it would be off.
        foreach (double[] p in new[] { new[] { 0.001, 0.0 }, new[] { 0.002, 0.003 }, new[] { -0.001, 0.002 }, new[] { 0.003, -0.002 }, new[] { -0.002, -0.001 } })
            located.SetReferencePoint(new Vector2((float)(p[1] * 1000), (float)(p[0] * 1000)), new DoubleVector3(p[0], p[1], 0));
        // A second marker on three exact points, the two nearest on one latitude.
        GameObject second = Child(map.transform, "Second");
        second.AddComponent<GroupComponent>();
        GPSLocationBehaviour onOneLatitude = second.AddComponent<GPSLocationBehaviour>();
        onOneLatitude.showPrecision = false;
        // The two points nearest the fix, (0, 0) and (0, 0.002), both lie on latitude 0. The
        // expected (1, 0.5) needs a north offset those two cannot give alone, so the third point
        // has to count.
        foreach (double[] p in new[] { new[] { 0.0, 0.0 }, new[] { 0.0, 0.002 }, new[] { 0.002, 0.0 } })
            onOneLatitude.SetReferencePoint(new Vector2((float)(p[1] * 1000), (float)(p[0] * 1000)), new DoubleVector3(p[0], p[1], 0));
        // Activated only after all reference points are set.
        map.SetActive(true);

        // Fix at latitude 0.0005, longitude 0.001. Exact map coordinates are (0.001 × 1000, 0.0005
        // × 1000) = (1, 0.5).
        Input.SetLocation(0.0005f, 0.001f, 0f, 5f, 5f);
        Frames(3);

        Assert.Equal(0.0005, located.location.x, 6);
        AssertNear(new Vector3(1f, 0.5f, 0f), located.transform.localPosition, 0.01f);
        AssertNear(new Vector3(1f, 0.5f, 0f), onOneLatitude.transform.localPosition, 0.01f);
        Assert.Empty(exceptions);
    }

    /// <summary>The checkpoint files in Resources, then the AR locations component on the open
    /// page, set up through the start's CardboardManager and JSON interface (camera
    /// view, virtual object manager, UI panel, GPS and sensor messages, camera parent, the flag
    /// prefab for the "Flag" path); frames run until the component has set up.</summary>
    ARLocationsComponent StartARLocationsPage()
    {
        // Sensors and user location are enabled before the component starts.
        SystemInfo.SetSensorSupport(true, true, true);
        Input.SetLocationEnabledByUser(true);
        Resources.Register("gps_checkpoint_classes", new TextAsset(CheckpointClasses));
        Resources.Register("gps_checkpoints", new TextAsset(Checkpoints));
        // Clears the caches so the two files just registered are read instead of lists kept from
        // an earlier test.
        ForgetCheckpointFiles();

        GameObject flag = EngineHost.BuildPrefab(() => new GameObject("Flag"));
        GameObject content = OnPage("Content");
        GameObject root = UiChild(content.transform, "ARLocations");
        root.AddComponent<Canvas>();
        DeviceCameraService cameraWindow = CameraWindow(root.transform);
        GameObject panel = UiChild(root.transform, "UIPanel");
        VirtualObjectManager manager = Child(root.transform, "VirtualObjects").AddComponent<VirtualObjectManager>();
        manager.targetPanel = (RectTransform)panel.transform;
        GameObject virtualImage = UiChild(root.transform, "VirtualCameraImage");
        virtualImage.AddComponent<AspectRatioFitter>();
        ARLocationsComponent ar = root.AddComponent<ARLocationsComponent>();
        ar.guid = "ar-page1";
        // Selects the "Walk" list, whose listID is 3.
        ar.checkpointGroupID = 3;
        ar.deviceCameraService = cameraWindow;
        ar.virtualObjectManager = manager;
        ar.cameraWindow = (RectTransform)cameraWindow.transform;
        ar.virtualObjecsUIElementsPanel = panel.AddComponent<CanvasGroup>();
        ar.loadingImage = Child(root.transform, "Loading");
        ar.virtualCameraImage = virtualImage.AddComponent<RawImage>();
        ar.cameraParentTransform = Child(root.transform, "CameraParent").transform;
        // prefabPaths and prefabDependences are parallel lists; "Flag" matches the class's
        // threeDPrefabPath and pairs with the flag prefab at index 0.
        ar.prefabPaths = new List<string> { "Flag" };
        ar.prefabDependences = new List<GameObject> { flag };
        ar.arMessageToggleAnimation = MessageToggle(root.transform);
        content.SetActive(true);
        Frames(1);
        // One frame is enough for the manager to reach RUNNING.
        Assert.Equal(VirtualObjectManagerStatus.RUNNING, ar.virtualObjectManager.status);
        return ar;
    }

    /// <summary>The sliding GPS and sensor messages of the AR prefab, each a 200 x 50 panel.</summary>
    static ARMessageToggleAnimation MessageToggle(Transform parent)
    {
        GameObject go = UiChild(parent, "Messages");
        ARMessageToggleAnimation toggle = go.AddComponent<ARMessageToggleAnimation>();
        toggle.targetGPSMessagePanel = Panel(go.transform, "GPSMessage");
        toggle.targetGPSMessageResizablePanel = Panel(toggle.targetGPSMessagePanel, "Resizable");
        toggle.targetSensorMessagePanel = Panel(go.transform, "SensorMessage");
        toggle.targetSensorMessageResizablePanel = Panel(toggle.targetSensorMessagePanel, "Resizable");
        return toggle;
    }

    static RectTransform Panel(Transform parent, string name)
    {
        RectTransform panel = UiChild<RectTransform>(parent, name);
        panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200f);
        panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50f);
        return panel;
    }

    /// <summary>The checkpoint files are read once and kept; make the next read load them again.</summary>
    static void ForgetCheckpointFiles()
    {
        // Null rather than empty, so the next access reloads from Resources.
        typeof(GPSCheckpointClass).GetField("_GPSCheckpointClassList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GPSCheckpointList.GPSCheckpointLists = null;
    }

    /// <summary>The scene's VuforiaInterface with the Vuforia prefab (AR camera, scene camera,
    /// DataSetLoader), then the VuforiaComponent on the open page (page 1 of L1, the one open);
    /// frames run until the data set (DataSetXml unless another is given) is loaded.</summary>
    VuforiaComponent StartVuforiaPage(string dataSetXml = DataSetXml)
    {
        GameObject statue = EngineHost.BuildPrefab(() =>
        {
            GameObject go = new GameObject("Statue");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        });
        GameObject vuforia = EngineHost.BuildPrefab(() =>
        {
            GameObject root = new GameObject("Vuforia");
            GameObject arCamera = Child(root.transform, "ARCamera");
            arCamera.AddComponent<Camera>();
            VuforiaBehaviour behaviour = arCamera.AddComponent<VuforiaBehaviour>();
            GameObject sceneCamera = Child(root.transform, "SceneCamera");
            SceneCameraImageHandler handler = sceneCamera.AddComponent<SceneCameraImageHandler>();
            handler.vuforiaSceneCamera = sceneCamera.AddComponent<Camera>();
            DataSetLoader loader = root.AddComponent<DataSetLoader>();
            loader.vuforiaBehaviour = behaviour;
            loader.sceneCameraImageHandler = handler;
            return root;
        });
        // The scene-level interface holds the Vuforia prefab that DataSetLoader and the cameras
        // come from.
        new GameObject("VuforiaInterface").AddComponent<VuforiaInterface>().vuforiaGameObjectPrefab = vuforia;

        GameObject content = OnPage("Content");
        GameObject area = UiChild(content.transform, "Area");
        GameObject image = UiChild(area.transform, "CameraImage");
        VuforiaComponent ar = area.AddComponent<VuforiaComponent>();
        ar.targetRawImage = image.AddComponent<RawImage>();
        ar.pageNum = 1;
        ar.lesson = "L1";
        ar.guid = "vf1";
        // The file the tests read back, Cards_vf1.xml, combines this dataSetName with the guid.
        ar.dataSetName = "Cards";
        ar.dataSetXml = new TextAsset(dataSetXml);
        ar.dataSetDat = new TextAsset(new byte[] { 1, 2, 3 });
        // Authored widths: Stone 0.5 with object scale 0.5, and Leaf 0.3 with the default scale.
        ar.targetDataList = new List<VuforiaComponent.TargetData>
        {
            new VuforiaComponent.TargetData("Stone", 0.5f) { objectToInstantiate = statue, scale = 0.5f },
            new VuforiaComponent.TargetData("Leaf", 0.3f) { objectToInstantiate = statue },
        };
        content.SetActive(true);
        // Three frames let the data set load before vuforiaStatus is checked.
        Frames(3);
        Assert.True(ar.vuforiaStatus);
        return ar;
    }

    static TrackableBehaviour Trackable(VuforiaComponent ar, string name)
    {
        // Single throws if no target or more than one target has the name.
        return ar.GetComponentsInChildren<TrackableBehaviour>().Single(t => t.TrackableName == name);
    }
}
