// The start's menu and screen saver scenes: the objects their scene files held (see Program.cs and README).
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Start
{
    /// <summary>
    /// The scenes loaded by name besides Loader, Login and RuntimeScene: MenuManager's default
    /// template "DefaultMenuTemplate", the "SimpleListMenuTemplate" that an app or package XML may
    /// name (menuTemplate attribute), and ScreenSaver's "ScreenSaver". BundleManager fetches a
    /// template's bundle (Bundles/MenuTemplates/&lt;name&gt;.unity3d) before MenuManager loads its
    /// scene: the bundles are registered too (the scene is all they carry).
    /// </summary>
    static partial void RegisterMenuScenes()
    {
        GameObject download = EngineHost.BuildPrefab(BuildMenuDownload);
        DefaultNodeIcon defaultIcon = EngineHost.BuildPrefab(() => BuildDefaultNodeIcon(download)).GetComponent<DefaultNodeIcon>();
        HierarchyDepthMenuObject row = EngineHost.BuildPrefab(BuildHierarchyDepthRow).GetComponent<HierarchyDepthMenuObject>();
        SimpleListNodeIcon listIcon = EngineHost.BuildPrefab(() => BuildSimpleListNodeIcon(download)).GetComponent<SimpleListNodeIcon>();

        RegisterMenuTemplate(DefaultMenuTemplate.templateName, () =>
        {
            GameObject root = MenuCanvas(DefaultMenuTemplate.templateName);
            DefaultMenuTemplate template = Add<DefaultMenuTemplate>(root);
            template.hierarchyDepthMenuObjectPrefab = row;
            template.hierarchyDepthMenuObjectScrollableArea = (RectTransform)UI("Levels", root).transform;
            template.menuIconPrefab = new MenuIconBase[] { defaultIcon };
            root.SetActive(true);
        });
        RegisterMenuTemplate(SimpleListMenuTemplate.templateName, () =>
        {
            GameObject root = MenuCanvas(SimpleListMenuTemplate.templateName);
            SimpleListMenuTemplate template = Add<SimpleListMenuTemplate>(root);
            template.hierarchyDepthNameText = Label("DepthName", root);
            GameObject list = UI("List", root);
            template.nodesScrollRect = Add<ScrollRect>(list);
            template.scrollableArea = (RectTransform)UI("Nodes", list).transform;
            template.nodesScrollRect.content = template.scrollableArea;
            template.menuIconPrefab = new MenuIconBase[] { listIcon };
            root.SetActive(true);
        });
        EngineHost.RegisterScene("ScreenSaver", () =>
        {
            Console.WriteLine("[Start] scene ScreenSaver");
            GameObject root = UI("ScreenSaver", null);
            Add<Canvas>(root);
            Add<RawImage>(UI("Attract", root));
        });
    }

    static void RegisterMenuTemplate(string name, Action build)
    {
        AssetBundle.Register(Application.streamingAssetsPath + "/Bundles/MenuTemplates/" + name + ".unity3d");
        EngineHost.RegisterScene(name, () =>
        {
            Console.WriteLine("[Start] scene " + name);
            build();
        });
    }

    /// <summary>The template's canvas, inactive so that the template's fields are set before its
    /// Awake hands it to the MenuManager.</summary>
    static GameObject MenuCanvas(string name)
    {
        GameObject root = UI(name, null);
        root.SetActive(false);
        Add<Canvas>(root);
        return root;
    }

    /// <summary>A row of the default template: its header and the scrolled area holding the icons.</summary>
    static GameObject BuildHierarchyDepthRow()
    {
        GameObject root = UI("HierarchyDepthMenuObject", null);
        HierarchyDepthMenuObject row = Add<HierarchyDepthMenuObject>(root);
        row.canvasGroup = Add<CanvasGroup>(root);
        row.headerText = Label("Header", root);
        GameObject area = UI("NodesArea", root);
        row.scrollRectArea = (RectTransform)area.transform;
        row.nodesAreaLayoutElement = Add<LayoutElement>(area);
        row.nodesAreaLayoutElement.preferredHeight = 200f;
        row.nodeAreaScrollRect = Add<ScrollRect>(area);
        row.nodesScrollableArea = (RectTransform)UI("Nodes", area).transform;
        row.nodeAreaScrollRect.content = row.nodesScrollableArea;
        row.leftFadeAreaCanvasGroup = Add<CanvasGroup>(UI("LeftFade", area));
        row.rightFadeAreaCanvasGroup = Add<CanvasGroup>(UI("RightFade", area));
        // The class has no parameterless constructor, so its field initializers never run: the
        // prefab holds their values.
        row.nodesAreaAnimationPeriod = 0.27f;
        row.showAnimationPeriod = 0.27f;
        return root;
    }

    /// <summary>The default template's icon: its title, picture, button and download parts.</summary>
    static GameObject BuildDefaultNodeIcon(GameObject download)
    {
        GameObject root = UI("DefaultNodeIcon", null);
        DefaultNodeIcon icon = Add<DefaultNodeIcon>(root);
        icon.downloadComponentPrefab = download.GetComponent<DownloadComponent>();
        icon.nodeButton = Add<Button>(root);
        icon.nodeTitleText = Label("Title", root);
        GameObject image = UI("Image", root);
        icon.nodeImage = Add<RawImage>(image);
        icon.nodeImageAspect = Add<AspectRatioFitter>(image);
        icon.downloadButtonCanvasGroup = MenuDownloadButton(root, out icon.downloadButtonHalfBackground, out icon.downloadButtonFullBackground);
        // Hidden until a template shows it for a package to download.
        icon.ShowDownloadButton(false);
        icon.downloadMeter = MenuDownloadMeter(root);
        return root;
    }

    /// <summary>The list template's icon: its title, button and download parts.</summary>
    static GameObject BuildSimpleListNodeIcon(GameObject download)
    {
        GameObject root = UI("SimpleListNodeIcon", null);
        SimpleListNodeIcon icon = Add<SimpleListNodeIcon>(root);
        icon.downloadComponentPrefab = download.GetComponent<DownloadComponent>();
        icon.nodeButton = Add<Button>(root);
        icon.nodeTitleText = Label("Title", root);
        icon.downloadButtonCanvasGroup = MenuDownloadButton(root, out icon.downloadButtonHalfBackground, out icon.downloadButtonFullBackground);
        // Hidden until a template shows it for a package to download.
        icon.ShowDownloadButton(false);
        icon.downloadMeter = MenuDownloadMeter(root);
        return root;
    }

    /// <summary>An icon's download button: its canvas group and its half and full backgrounds.</summary>
    static CanvasGroup MenuDownloadButton(GameObject icon, out Image half, out Image full)
    {
        GameObject button = UI("DownloadButton", icon);
        half = Add<Image>(UI("HalfBackground", button));
        full = Add<Image>(UI("FullBackground", button));
        return Add<CanvasGroup>(button);
    }

    /// <summary>An icon's download meter: its progress panel with the percentage, and its failure panel.</summary>
    static DownloadMeter MenuDownloadMeter(GameObject icon)
    {
        GameObject go = UI("DownloadMeter", icon);
        DownloadMeter meter = Add<DownloadMeter>(go);
        meter.canvasGroup = Add<CanvasGroup>(go);
        GameObject progress = UI("Progress", go);
        meter.downloadProgressPanelCanvasGroup = Add<CanvasGroup>(progress);
        meter.percentageText = Label("Percentage", progress);
        meter.downloadFailPanelCanvasGroup = Add<CanvasGroup>(UI("Failed", go));
        return meter;
    }

    /// <summary>The download component each menu icon clones and drives (DoTouch): its images and
    /// the button it listens to.</summary>
    static GameObject BuildMenuDownload()
    {
        GameObject go = new GameObject("DownloadComponent");
        Add<BoxCollider>(go);
        Add<SolnonexButtonBase>(go);
        DownloadComponent download = Add<DownloadComponent>(go);
        download.mainImage = ImageChild(go);
        download.spinnerImage = ImageChild(go);
        return go;
    }
}
