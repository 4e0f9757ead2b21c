using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

// HUD: the start's HUD (HUDController with its bars, windows and page number under the camera)
// opened from the page edge on the page the start opened: the page number's markers, the upper
// bar's favourite button (favorites.xml) and the lesson search (SearchLesson over the notebook XML).
public class HudTests : EngineTest
{
    const string NotebookXml =
        "<Notebook><Chapter subject=\"MAT\" front=\"1\" id=\"3\">" +
        "<Lesson title=\"Fractions\" description=\"Parts of a whole\" unit=\"2\" keywords=\"fraction part whole\"/>" +
        "<Lesson title=\"Angles\" description=\"Turns\" unit=\"4\" keywords=\"angle turn part\"/>" +
        "</Chapter></Notebook>";

    [Fact]
    public void HudOpensOnAnOpenPageAndItsFavouriteButtonAndSearchWork()
    {
        OpenPage();
        HUDController hud = Object.FindObjectOfType<HUDController>();
        Assert.NotNull(hud);
        HUDUpperBar bar = hud.upperBar;
        string favorites = Path.Combine(Application.persistentDataPath, "favorites.xml");
        // Two markers more than the chapter's pages (its two-page lesson), as the map draws them.
        Assert.Equal(4, hud.GetComponentInChildren<HUDPageNumber>().markersContainer.transform.childCount);

        // Closed, only the strips at the page edges catch a touch: one opens the HUD.
        Assert.False(hud.GetComponent<Collider>().enabled);
        OpenHud();
        Assert.True(bar.isBarShown);
        Assert.True(hud.GetComponent<Collider>().enabled);

        TapThroughMainCamera(bar.btFavorite);
        XmlNodeList saved = Favorites(favorites);
        Assert.Single(saved);
        Assert.Equal(FirstPage, saved[0]["location"].InnerText);
        Assert.Equal(AppController.CurrentLesson.Title, saved[0]["title"].InnerText);
        Assert.True(bar.isFavoriteSelected);

        // A tap on the page around the bars closes the HUD.
        TapOnPage(Vector3.zero);
        Assert.False(bar.isBarShown);
        Assert.False(hud.GetComponent<Collider>().enabled);

        // The next run's HUD reads favorites.xml and shows the lesson as a favourite.
        OpenPage();
        hud = Object.FindObjectOfType<HUDController>();
        bar = hud.upperBar;
        Assert.True(bar.isFavoriteSelected);
        OpenHud();
        TapThroughMainCamera(bar.btFavorite);
        Assert.Empty(Favorites(favorites));
        Assert.False(bar.isFavoriteSelected);

        // Nothing in the project loads the notebook XML the search reads (AppController.NotebookXml
        // is never assigned), so the test hands it the document the search expects.
        XmlDocument notebook = new XmlDocument();
        notebook.LoadXml(NotebookXml);
        typeof(AppController).GetField("m_XmlNotebookDoc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AppController.instance, notebook);
        TapThroughMainCamera(bar.btSearch);
        HUDSearch search = hud.searchWindow;
        TapThroughMainCamera(search.queryBackground);
        Input.AddInputString("part whole");
        Frames(1);
        TapThroughMainCamera(search.buttonSearch);
        Frames(2);
        SearchItemBehaviour[] found = search.resultsContainer.GetComponentsInChildren<SearchItemBehaviour>();
        Assert.Single(found);
        Assert.Equal("Fractions", found[0].titleMesh.text);
        Assert.Equal("PKG1/MAT/1/3/2/1", found[0].location);
        Assert.Equal(2, SearchLesson.SearchInCurrentNotebook(new[] { "part" }).Length);
    }

    /// <summary>A tap on the strip at the top edge of the page, then the frames the bars take to
    /// slide in.</summary>
    static void OpenHud()
    {
        Tap(new Vector2(Screen.width / 2f, Screen.height - 10f));
        Frames(90);
    }

    static XmlNodeList Favorites(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(path);
        return doc.SelectNodes("Favorites/SingleFavorite");
    }
}
