// The start's HUD: the objects the HUD prefab held under the running camera and the scene's
// SystemActions (see Program.cs and README).
using UnityEngine;

public static partial class Start
{
    /// <summary>Height of the upper and lower bar (their backgrounds' scale): each waits just out of
    /// sight above or below the page and slides in by this much when shown.</summary>
    const float HudBarHeight = 100f;

    /// <summary>
    /// RuntimeScene's SystemActions (TriggerBehaviour finds it for the "[SYSTEM] " actions) and the
    /// HUD prefab 10 units in front of the camera: HUDController (its collider, off until the HUD
    /// opens, catches background taps) with its faded background, the upper and lower bar out of
    /// sight above and below the page, each leaving the 50-unit strip at its page edge that opens
    /// the HUD (HUDUpperBar/HUDLowerBar.UpdateCollider), the map, search, favourites and help
    /// windows (inactive until shown) and the page number.
    /// </summary>
    static partial void BuildHud(GameObject camera)
    {
        Add<SystemActions>(new GameObject("SystemActions"));

        float top = MasterData.PageDimensions.y * 0.5f;
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        hud.transform.SetParent(camera.transform, false);
        hud.transform.localPosition = new Vector3(0f, 0f, 10f);
        Add<BoxCollider>(hud).size = new Vector3(4f * top, 2f * top, 0f);
        Add<SolnonexButtonBase>(hud);
        HUDController controller = Add<HUDController>(hud);
        controller.background = HudQuad("Background", hud, new Vector3(0f, 0f, 1f), new Vector3(4f * top, 2f * top, 1f), false);

        BuildUpperBar(hud, top);
        BuildLowerBar(hud, top);
        BuildMapWindow(hud);
        BuildSearchWindow(hud);
        BuildFavoriteWindow(hud);
        GameObject help = HudWindow("Help", hud);
        Add<SolnonexScrollableContainer>(help);
        Add<HUDHelp>(help);
        BuildPageNumber(hud);

        hud.SetActive(true);
    }

    static void BuildUpperBar(GameObject hud, float top)
    {
        GameObject barObject = new GameObject("UpperBar");
        barObject.transform.SetParent(hud.transform, false);
        barObject.transform.localPosition = new Vector3(0f, top + HudBarHeight * 0.5f, -1f);
        BoxCollider strip = Add<BoxCollider>(barObject);
        strip.size = new Vector3(1024f, 50f, 0f);
        strip.center = new Vector3(0f, -(50f + HudBarHeight) * 0.5f, 0f);
        Add<SolnonexButtonBase>(barObject);
        HUDUpperBar bar = Add<HUDUpperBar>(barObject);
        bar.barBackground = HudQuad("BarBackground", barObject, Vector3.zero, new Vector3(1024f, HudBarHeight, 1f), false).GetComponent<MeshRenderer>();
        bar.locationText = HudText("Location", barObject, new Vector3(0f, -30f, -1f));
        bar.btMenu = HudButton("Menu", barObject, new Vector3(-420f, 10f, -1f));
        bar.btBack = HudButton("Back", barObject, new Vector3(-300f, 10f, -1f));
        bar.btForward = HudButton("Forward", barObject, new Vector3(-180f, 10f, -1f));
        bar.btMap = HudButton("Map", barObject, new Vector3(-60f, 10f, -1f));
        bar.btFavorite = HudButton("Favorite", barObject, new Vector3(60f, 10f, -1f));
        bar.btHelp = HudButton("Help", barObject, new Vector3(180f, 10f, -1f));
        bar.btSearch = HudButton("Search", barObject, new Vector3(300f, 10f, -1f));
        bar.btClose = HudButton("Close", barObject, new Vector3(420f, 10f, -1f));
        // The quit confirmation: its holder is scaled to zero width until Close is pressed.
        GameObject confirm = new GameObject("CloseDialog");
        confirm.transform.SetParent(barObject.transform, false);
        confirm.transform.localPosition = new Vector3(300f, -100f, -1f);
        bar.closeDialog = HudButton("Confirm", confirm, Vector3.zero);
        bar.closeDialog.GetComponent<Collider>().enabled = false;
    }

    static void BuildLowerBar(GameObject hud, float top)
    {
        GameObject barObject = new GameObject("LowerBar");
        barObject.transform.SetParent(hud.transform, false);
        barObject.transform.localPosition = new Vector3(0f, -top - HudBarHeight * 0.5f, -1f);
        BoxCollider strip = Add<BoxCollider>(barObject);
        strip.size = new Vector3(1024f, 50f, 0f);
        strip.center = new Vector3(0f, (50f + HudBarHeight) * 0.5f, 0f);
        Add<SolnonexButtonBase>(barObject);
        Add<MaskWindow>(barObject);
        HUDLowerBar bar = Add<HUDLowerBar>(barObject);
        // Left inactive: the bar belongs to the unfinished subject level (README). Its Start fills
        // the chapter covers from AppController.CurrentSubject, which nothing sets, and its
        // location handler reads a chapter from that level's location form; both throw.
        barObject.SetActive(false);
        bar.barBackground = HudQuad("BarBackground", barObject, Vector3.zero, new Vector3(1024f, HudBarHeight, 1f), false).GetComponent<MeshRenderer>();
        GameObject chapters = new GameObject("Chapters");
        chapters.transform.SetParent(barObject.transform, false);
        chapters.transform.localPosition = new Vector3(0f, 0f, -1f);
        Add<SolnonexScrollableContainer>(chapters);
        bar.chaptersContainer = chapters;
        GameObject pivot = new GameObject("Pivot");
        pivot.transform.SetParent(barObject.transform, false);
        bar.containerPivot = pivot.transform;
        GameObject cover = HudButton("ChapterTemplate", barObject, new Vector3(0f, 0f, -1f)).gameObject;
        Add<LowerItemBehaviour>(cover);
        cover.SetActive(false);
        bar.chapterTemplate = cover.transform;
        bar.chapterTitle = HudText("ChapterTitle", barObject, new Vector3(0f, 40f, -2f));
    }

    static void BuildMapWindow(GameObject hud)
    {
        GameObject window = HudWindow("Map", hud);
        HUDMap map = Add<HUDMap>(window);
        GameObject pages = new GameObject("Pages");
        pages.transform.SetParent(window.transform, false);
        map.pagesContainer = pages;
        map.pageTemplate = HudQuad("PageTemplate", window, Vector3.zero, new Vector3(40f, 50f, 1f), false).transform;
        map.pageTemplate.gameObject.SetActive(false);
        map.chapterNumTemplate = HudText("ChapterNumTemplate", window, Vector3.zero);
        map.chapterNumTemplate.gameObject.SetActive(false);
        map.pageMarkerCurrent = HudQuad("CurrentPage", window, Vector3.zero, new Vector3(44f, 54f, 1f), false).transform;
    }

    static void BuildSearchWindow(GameObject hud)
    {
        GameObject window = HudWindow("Search", hud);
        HUDSearch search = Add<HUDSearch>(window);
        search.queryBackground = HudButton("Query", window, new Vector3(-60f, 300f, -1f), new Vector2(500f, 60f));
        search.textQuery = HudText("QueryText", window, new Vector3(-300f, 300f, -2f));
        search.carriage = HudQuad("Carriage", window, new Vector3(-300f, 300f, -2f), new Vector3(4f, 40f, 1f), false).transform;
        search.carriage.gameObject.SetActive(false);
        search.buttonSearch = HudButton("SearchButton", window, new Vector3(250f, 300f, -1f));
        search.buttonClear = HudButton("ClearButton", window, new Vector3(350f, 300f, -1f));
        search.textResultTitle = HudText("ResultTitle", window, new Vector3(-300f, 220f, -1f));
        search.textResultNum = HudText("ResultNum", window, new Vector3(300f, 220f, -1f));
        search.resultsContainer = HudList(window);
        GameObject row = HudButton("ResultTemplate", window, new Vector3(0f, 0f, -1f), new Vector2(700f, 80f)).gameObject;
        SearchItemBehaviour item = Add<SearchItemBehaviour>(row);
        item.background = HudQuad("Highlight", row, new Vector3(0f, 0f, 0.5f), new Vector3(700f, 80f, 1f), false);
        item.titleMesh = HudText("Title", row, new Vector3(-330f, 20f, -1f));
        item.descriptionMesh = HudText("Description", row, new Vector3(-330f, -20f, -1f));
        row.SetActive(false);
        search.resultTemplate = row.transform;
    }

    static void BuildFavoriteWindow(GameObject hud)
    {
        GameObject window = HudWindow("Favorites", hud);
        HUDFavorite favorites = Add<HUDFavorite>(window);
        favorites.textFavoriteTitle = HudText("Title", window, new Vector3(-300f, 300f, -1f));
        favorites.textFavoriteNum = HudText("Count", window, new Vector3(300f, 300f, -1f));
        favorites.resultsContainer = HudList(window);
        GameObject row = HudButton("FavoriteTemplate", window, new Vector3(0f, 0f, -1f), new Vector2(700f, 80f)).gameObject;
        FavoriteItemBehaviour item = Add<FavoriteItemBehaviour>(row);
        item.background = HudQuad("Highlight", row, new Vector3(0f, 0f, 0.5f), new Vector3(700f, 80f, 1f), false);
        item.titleMesh = HudText("Title", row, new Vector3(-330f, 20f, -1f));
        item.descriptionMesh = HudText("Description", row, new Vector3(-330f, -20f, -1f));
        item.editButton = HudButton("Edit", row, new Vector3(300f, 0f, -1f));
        item.removeButton = HudButton("Remove", row, new Vector3(220f, 0f, -1f));
        item.removeButton.GetComponent<Collider>().enabled = false;
        item.blocker = HudButton("Blocker", row, new Vector3(0f, 0f, -0.5f), new Vector2(700f, 80f));
        item.blocker.GetComponent<Collider>().enabled = false;
        row.SetActive(false);
        favorites.resultTemplate = row.transform;
    }

    static void BuildPageNumber(GameObject hud)
    {
        GameObject column = new GameObject("PageNumber");
        column.transform.SetParent(hud.transform, false);
        column.transform.localPosition = new Vector3(MasterData.PageDimensions.x * 0.5f - 40f, 0f, -1f);
        HUDPageNumber number = Add<HUDPageNumber>(column);
        GameObject markers = new GameObject("Markers");
        markers.transform.SetParent(column.transform, false);
        number.markersContainer = markers;
        number.pageMarkerTemplate = HudQuad("MarkerTemplate", column, Vector3.zero, new Vector3(16f, 24f, 1f), false).transform;
        number.pageMarkerTemplate.gameObject.SetActive(false);
        number.pageMarkerCurrent = HudQuad("CurrentMarker", column, new Vector3(0f, 0f, -1f), new Vector3(20f, 28f, 1f), false).transform;
        number.pageMarkerNumber = HudText("Number", column, new Vector3(0f, 0f, -1f));
    }

    /// <summary>A window of the HUD, in front of its background, inactive until shown.</summary>
    static GameObject HudWindow(string name, GameObject hud)
    {
        GameObject window = new GameObject(name);
        window.SetActive(false);
        window.transform.SetParent(hud.transform, false);
        window.transform.localPosition = new Vector3(0f, 0f, -1f);
        return window;
    }

    /// <summary>A window's list: the scroll container the rows go in, inside its clipping mask.</summary>
    static GameObject HudList(GameObject window)
    {
        GameObject mask = new GameObject("Results");
        mask.transform.SetParent(window.transform, false);
        mask.transform.localPosition = new Vector3(0f, 150f, -1f);
        Add<MaskWindow>(mask);
        GameObject list = new GameObject("List");
        list.transform.SetParent(mask.transform, false);
        Add<SolnonexScrollableContainer>(list);
        return list;
    }

    /// <summary>A quad with its own material at a local position and scale (its collider, when
    /// touchable, a unit box).</summary>
    static GameObject HudQuad(string name, GameObject parent, Vector3 position, Vector3 scale, bool touchable)
    {
        GameObject go = Quad(name, parent, touchable);
        go.transform.localPosition = position;
        go.transform.localScale = scale;
        return go;
    }

    /// <summary>A touchable quad with a SolnonexButtonBase (80x80 unless sized).</summary>
    static SolnonexButtonBase HudButton(string name, GameObject parent, Vector3 position, Vector2? size = null)
    {
        GameObject go = Quad(name, parent, true);
        go.transform.localPosition = position;
        go.GetComponent<BoxCollider>().size = size.HasValue ? new Vector3(size.Value.x, size.Value.y, 1f) : new Vector3(80f, 80f, 1f);
        return Add<SolnonexButtonBase>(go);
    }

    /// <summary>A text mesh with its own material.</summary>
    static TextMesh HudText(string name, GameObject parent, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        Add<MeshRenderer>(go).sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        return Add<TextMesh>(go);
    }
}
