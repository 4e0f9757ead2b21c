/*
 * Keeps the user's favorite locations, saves them as an XML file under the persistent data path,
 * and shows them as a scrollable list of rows. The list is read from disk on first use and
 * rewritten in full after every add or remove; while the window is shown, each change also
 * rebuilds the rows. Show builds the rows in a coroutine and Hide destroys them. A press on a row
 * highlights it, unhighlights the previously pressed row, and opens its location through
 * AppController. On the web player nothing is read or written, so the list lives only in memory.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml;
using System.IO;

public class HUDFavorite : MonoBehaviour
{
    public GameObject resultsContainer;
    public Transform resultTemplate;
    public TextMesh textFavoriteTitle, textFavoriteNum;
    private bool isShown;
    private Vector3 containerStartPos;
    private Vector3 startPos;
    private Vector3 deltaV;
    /// <summary>
    /// Static, so it is shared by every instance; after its row is destroyed, Unity's null check
    /// treats it as null.
    /// </summary>
    private static FavoriteItemBehaviour clickedFavorite;
    private List<SingleFavorite> _favoriteList;
    /// <summary>
    /// Appended to Application.persistentDataPath, hence the leading slash.
    /// </summary>
    private readonly string xmlPath = "/favorites.xml";
    /// <summary>
    /// UTF-8 without a byte order mark, used for both writing and reading.
    /// </summary>
    private readonly System.Text.Encoding encodingUTF8 = new System.Text.UTF8Encoding(false);

    /// <summary>
    /// Returns true only when the state changes; Hide follows the same rule and also destroys all
    /// rows.
    /// </summary>
    public bool Show()
    {
        if (!isShown)
        {
            gameObject.SetActive(true);
            StartCoroutine(FillItemList());
            isShown = true;
            return true;
        }
        return false;
    }

    public bool Hide()
    {
        if (isShown)
        {
            gameObject.SetActive(false);
            ClearItemList();
            isShown = false;
            return true;
        }
        return false;
    }

    public bool ToggleShowHide()
    {
        bool isOk = isShown ? Hide() : Show();
        return isShown;
    }

    List<SingleFavorite> favoriteList
    {
        get
        {
            // Loaded from disk on first access and cached; later changes are made to this list and
            // then written back.
            return _favoriteList ?? (_favoriteList = ReadXML());
        }
    }

    private SolnonexScrollableContainer scrollContainer
    {
        get
        {
            return resultsContainer.GetComponent<SolnonexScrollableContainer>();
        }
    }

    private MaskWindow maskWindow
    {
        get
        {
            return resultsContainer.transform.parent.GetComponent<MaskWindow>();
        }
    }

    void Awake()
    {
        textFavoriteNum.text = string.Empty;
        // Recorded before any scrolling so each rebuild can put the container back at its start.
        containerStartPos = scrollContainer.transform.localPosition;
    }

    // Use this for initialization
    void Start()
    {
        textFavoriteTitle.text = TextManager.GetText("Favorites");
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
    }

    void OnFavoriteItemPress(object sender, EventArgs e)
    {
        if (clickedFavorite != null)
        {
            clickedFavorite.OnClick(false);
        }
        clickedFavorite = (sender as SolnonexButtonBase).GetComponent<FavoriteItemBehaviour>();
        clickedFavorite.OnClick(true);
        maskWindow.ForceRefresh();
        if (AppController.instance != null)
        {
            // Skipped when no AppController exists, leaving only the highlight change.
            AppController.instance.OpenLocation(clickedFavorite.location);
        }
    }

    IEnumerator FillItemList()
    {
        ClearItemList();
        // Destroy takes effect at the end of the frame, so waiting lets the old rows go before new
        // ones are placed.
        yield return new WaitForEndOfFrame();
        textFavoriteNum.text = favoriteList.Count.ToString("F0");
        // The template is active only while cloning, so each clone starts active while the
        // template itself stays hidden.
        resultTemplate.gameObject.SetActive(true);
        startPos.y = 0f;
        // Row pitch is collider height plus container spacing; a height of 80 and spacing of 10
        // put rows at y = 0, -90, -180.
        deltaV.y = (resultTemplate.GetComponent<Collider>() as BoxCollider).size.y + scrollContainer.inBetweenSpace;
        int i = 0;
        foreach (var post in favoriteList)
        {
            var result = Instantiate(resultTemplate.gameObject) as GameObject;
            result.transform.parent = resultsContainer.transform;
            result.transform.localPosition = startPos - (i++ * deltaV);
            result.GetComponent<SolnonexButtonBase>().Activate += OnFavoriteItemPress;
            result.GetComponent<FavoriteItemBehaviour>().Set(this, post);
        }
        resultTemplate.gameObject.SetActive(false);
        scrollContainer.transform.localPosition = containerStartPos;
        scrollContainer.Restart();
        yield return new WaitForEndOfFrame();
        maskWindow.ForceRefresh();
    }

    void ClearItemList()
    {
        foreach (Transform trans in resultsContainer.transform)
        {
            Destroy(trans.gameObject);
        } 
        textFavoriteNum.text = string.Empty;
    }

    public bool IsInFavorites(string location, out SingleFavorite singleFavorite)
    {
        singleFavorite = favoriteList.FirstOrDefault(fav => fav.location == location);
        // The entry is the first with an equal location; the result comes from IsNullOrEmpty on
        // it.
        return !singleFavorite.IsNullOrEmpty();
    }

    public void AddToFavorites()
    {
        if (AppController.instance == null)
        {
            return;
        }
        SingleFavorite singleFavorite;
        // Adding is skipped for a location already in the list.
        if (!IsInFavorites(AppController.CurrentLocation, out singleFavorite))
        {
            singleFavorite = new SingleFavorite(AppController.CurrentLocation, AppController.CurrentLesson.Title, AppController.CurrentLesson.Description);
            favoriteList.Add(singleFavorite);
            WriteXML(favoriteList);
            // Rebuild only while shown; Show rebuilds anyway when opened.
            if (isShown)
            {
                StartCoroutine(FillItemList());
            }
        }
    }

    public void RemoveFromFavorites(string location)
    {
        SingleFavorite singleFavorite;
        if (IsInFavorites(location, out singleFavorite))
        {
            favoriteList.Remove(singleFavorite);
            WriteXML(favoriteList);
            if (isShown)
            {
                StartCoroutine(FillItemList());
            }
        }
    }

    void WriteXML(List<SingleFavorite> favList)
    {
        if (Application.isWebPlayer)
        {
            return;
        }

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.IndentChars = "\t";
        settings.Encoding = encodingUTF8;
        settings.NewLineHandling = NewLineHandling.None;
        using (MemoryStream stream = new MemoryStream())
        {
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                // Empty comments are written between elements and skipped again by ReadXML, since
                // it ignores comments.
                writer.WriteComment(string.Empty);
                writer.WriteStartElement("Favorites");
                writer.WriteComment(string.Empty);
                foreach (var fav in favList)
                {
                    writer.WriteStartElement("SingleFavorite");
                    writer.WriteElementString("location", fav.location);
                    writer.WriteElementString("title", fav.title);
                    writer.WriteElementString("description", fav.description);
                    writer.WriteEndElement();
                    writer.WriteComment(string.Empty);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // The buffer is decoded back to text and written with the same encoding, which has no
            // byte order mark.
            var data = encodingUTF8.GetString(stream.ToArray());
            File.WriteAllText(Application.persistentDataPath + xmlPath, data, encodingUTF8);
        }
    }

    List<SingleFavorite> ReadXML()
    {
        List<SingleFavorite> singleFavList = new List<SingleFavorite>();

        if (Application.isWebPlayer)
        {
            return singleFavList;
        }

        if (!File.Exists(Application.persistentDataPath + xmlPath))
        {
            // A missing file is created holding an empty Favorites element.
            WriteXML(singleFavList);
            return singleFavList;
        }

        string xmlContent = File.ReadAllText(Application.persistentDataPath + xmlPath, encodingUTF8);
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;
        using (StringReader sr = new StringReader(xmlContent))
        {
            using (XmlReader reader = XmlReader.Create(sr, settings))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);
                // Each SingleFavorite needs location, title and description children; a missing
                // one makes SelectSingleNode return null, and reading its InnerText then throws.
                var nodeList = doc.SelectNodes("Favorites/SingleFavorite");
                foreach (XmlNode node in nodeList)
                {
                    singleFavList.Add(new SingleFavorite(node.SelectSingleNode("location").InnerText, node.SelectSingleNode("title").InnerText, node.SelectSingleNode("description").InnerText));
                }
            }
        }
        return singleFavList;
    }
}
