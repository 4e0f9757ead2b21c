using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

// J6 HUD: the upper bar's favourite button (HUDController, HUDFavorite, favorites.xml) and the
// lesson search (SearchLesson over the notebook XML), on the sample book opened by the start.
public class HudTests : EngineTest
{
    const string NotebookXml =
        "<Notebook><Chapter subject=\"MAT\" front=\"1\" id=\"3\">" +
        "<Lesson title=\"Fractions\" description=\"Parts of a whole\" unit=\"2\" keywords=\"fraction part whole\"/>" +
        "<Lesson title=\"Angles\" description=\"Turns\" unit=\"4\" keywords=\"angle turn part\"/>" +
        "</Chapter></Notebook>";

    [Fact]
    public void FavouriteTapAddsTheLessonToFavoritesXmlAndASecondTapRemovesItAndSearchFindsALesson()
    {
        Start.Build(Start.DefaultContentFolder, Path.Combine(folder, "Persistent"));
        Assert.True(Start.RunUntilOpen(FirstPage, 600));
        HUDUpperBar bar = BuildHud();
        Frames(2);
        string favorites = Path.Combine(Application.persistentDataPath, "favorites.xml");

        TapThroughMainCamera(bar.btFavorite);
        XmlNodeList saved = Favorites(favorites);
        Assert.Single(saved);
        Assert.Equal(FirstPage, saved[0]["location"].InnerText);
        Assert.Equal(AppController.CurrentLesson.Title, saved[0]["title"].InnerText);
        Assert.True(bar.isFavoriteSelected);

        // A new HUD (the next scene or run) reads favorites.xml and shows the lesson as a favourite.
        Object.Destroy(bar.controllerHUD.gameObject);
        bar = BuildHud();
        Frames(2);
        Assert.True(bar.isFavoriteSelected);
        TapThroughMainCamera(bar.btFavorite);
        Assert.Empty(Favorites(favorites));
        Assert.False(bar.isFavoriteSelected);

        // Nothing in the project loads the notebook XML the search reads (AppController.NotebookXml
        // is never assigned), so the test hands it the document the search expects.
        XmlDocument notebook = new XmlDocument();
        notebook.LoadXml(NotebookXml);
        typeof(AppController).GetField("m_XmlNotebookDoc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AppController.instance, notebook);
        SearchLesson[] found = SearchLesson.SearchInCurrentNotebook(" part whole ".Trim().Split(' '));
        Assert.Single(found);
        Assert.Equal("Fractions", found[0].m_Title);
        Assert.Equal("PKG1/MAT/1/3/2/1", found[0].m_Location);
        Assert.Equal(2, SearchLesson.SearchInCurrentNotebook(new[] { "part" }).Length);
    }

    static XmlNodeList Favorites(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        return doc.SelectNodes("Favorites/SingleFavorite");
    }

    /// <summary>The HUD as its prefab holds it, in front of the camera: the controller with its
    /// background, the upper bar with its buttons, and the other panels hidden (inactive).</summary>
    static HUDUpperBar BuildHud()
    {
        GameObject hud = Inactive("HUD");
        hud.transform.SetParent(Camera.main.transform, false);
        hud.transform.localPosition = new Vector3(0f, 0f, 5f);
        hud.AddComponent<BoxCollider>().size = new Vector3(1024f, 1024f, 0f);
        hud.AddComponent<SolnonexButtonBase>();
        HUDController controller = hud.AddComponent<HUDController>();
        controller.background = Quad("Background", hud, new Vector3(0f, 0f, 1f));

        GameObject barObject = Child(hud.transform, "UpperBar");
        barObject.AddComponent<BoxCollider>().enabled = false;
        barObject.AddComponent<SolnonexButtonBase>();
        HUDUpperBar bar = barObject.AddComponent<HUDUpperBar>();
        bar.barBackground = Quad("BarBackground", barObject, new Vector3(0f, 480f, 1f)).GetComponent<MeshRenderer>();
        bar.locationText = Quad("Location", barObject, new Vector3(0f, 480f, 0f)).AddComponent<TextMesh>();
        bar.btMenu = Button("Menu", barObject, -400f);
        bar.btBack = Button("Back", barObject, -300f);
        bar.btForward = Button("Forward", barObject, -200f);
        bar.btMap = Button("Map", barObject, -100f);
        bar.btFavorite = Button("Favorite", barObject, 0f);
        bar.btHelp = Button("Help", barObject, 100f);
        bar.btSearch = Button("Search", barObject, 200f);
        bar.btClose = Button("Close", barObject, 300f);
        bar.closeDialog = Button("CloseDialog", bar.btClose.gameObject, 0f);

        Panel<HUDLowerBar>(hud);
        Panel<HUDMap>(hud);
        Panel<HUDSearch>(hud);
        Panel<HUDFavorite>(hud);
        Panel<HUDHelp>(hud);
        hud.SetActive(true);
        return bar;
    }

    static SolnonexButtonBase Button(string name, GameObject parent, float x)
    {
        GameObject go = Quad(name, parent, new Vector3(x, 400f, -1f));
        go.AddComponent<BoxCollider>().size = new Vector3(80f, 80f, 1f);
        return go.AddComponent<SolnonexButtonBase>();
    }

    static void Panel<T>(GameObject parent) where T : Component
    {
        GameObject go = Inactive(typeof(T).Name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<T>();
    }

    static GameObject Quad(string name, GameObject parent, Vector3 position)
    {
        GameObject go = Child(parent.transform, name);
        go.transform.localPosition = position;
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        return go;
    }
}
