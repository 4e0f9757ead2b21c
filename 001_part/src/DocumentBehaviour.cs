/*
 * Shows a bundled document to the user. On first open, readDoc downloads the file from the
 * streaming assets "document" folder with WWW, writes it to the persistent data path and opens
 * that copy; later opens use the copy directly. On iPhone the copy is shown as a PDF through a
 * platform web panel, elsewhere through Application.OpenURL. fileName, derived from
 * originalFilePath, names both the source and the copy, and OpenDoc is also the autotrigger
 * action.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

//////////////////////////////////////////////////////////////////////
// DOCUMENT
//////////////////////////////////////////////////////////////////////

public class DocumentBehaviour : BaseBehaviour
{
    private const string persistentFileNamePropertyName = "Persistent File Name";
    private const string persistentFileNamePropertyDesc = "Description for the <b>Persistent File Name</b> property.";
    private const string streamingFileNamePropertyName = "Streaming File Name";
    private const string streamingFileNamePropertyDesc = "Description for the <b>Streaming File Name</b> property.";
    private const string originalFilePathPropertyName = "Priginal File Path";
    private const string originalFilePathPropertyDesc = "Description for the <b>Priginal File Path</b> property.";

    [HideInInspector]
    [SerializeField]
    private string _originalFilePath = string.Empty;
    public string fileName;
    private PIWebPanel webPanel;

    [SuperTriggerProperty(originalFilePathPropertyName, originalFilePathPropertyDesc)]
    public string originalFilePath
    {
        get
        {
            return _originalFilePath;
        }
        set
        {
            _originalFilePath = value;
            // Setting the path also refreshes fileName, so "docs/Guide.pdf" gives "Guide.pdf".
            fileName = Path.GetFileName(_originalFilePath);
        }
    }

    [SuperTriggerProperty(streamingFileNamePropertyName, streamingFileNamePropertyDesc)]
    public string streamingFileName
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return Application.streamingAssetsPath + "/document/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(fileName)) + Path.GetExtension(fileName);
            }
            else
                return "file://" + Application.streamingAssetsPath + "/document/" + ComponentUtils.FormatString(Path.GetFileNameWithoutExtension(fileName)) + Path.GetExtension(fileName);
        }
    }

    [SuperTriggerProperty(persistentFileNamePropertyName, persistentFileNamePropertyDesc)]
    public string persistentFileName
    {
        get
        {
            // The copy uses the raw fileName, while the streaming source passes the name part
            // through ComponentUtils.FormatString, so the two names can differ.
            return Application.persistentDataPath + "/" + fileName;
        }
    }

    void WebPanel()
    {
        if (webPanel == null)
        {
            // The panel is fetched once and reused for later opens.
            webPanel = PlatformManagerFactory.GetWebPanel();
        }
        // Opens the copy with the PDF MIME type; the callback only logs the panel status.
        webPanel.OpenFile(persistentFileName, "application/pdf", (PIWebPanel.PanelStatus status) =>
        {
            UnifyDebugger.Log("PanelStatus: " + status);
        });
    }

    IEnumerator readDoc()
    {
        WWW www = new WWW(streamingFileName);
        yield return www;

        // On a download error the coroutine logs and ends without writing or opening anything.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.error);
            yield break;
        }
        // WriteAllBytes replaces any file already at the target path.
        File.WriteAllBytes(persistentFileName, www.bytes);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            WebPanel();
        }
        else
        {
            Application.OpenURL(persistentFileName);
        }
    }
    //behaviour methods
    public void OpenDoc()
    {
        // An existing copy is opened as is, so the streaming asset is read only while no
        // persistent copy exists.
        bool doesDocExist = File.Exists(persistentFileName);
        if (!doesDocExist)
        {
            StartCoroutine(readDoc());
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                WebPanel();
            }
            else
            {
                Application.OpenURL(persistentFileName);
            }
        }
    }
    public string GetDescription()
    {
        return string.Empty;
    }
    public override SuperTriggerDataSource GetAutotriggerActionSource()
    {
        SuperTriggerDataSource source = new SuperTriggerDataSource();
        source.obj = this;
        // An autotrigger opens the document, using the method name "OpenDoc" as the key.
        source.key = new Action(OpenDoc).Method.Name;
        source.reflectionType = SuperTriggerReflectionType.METHOD;
        return source;
    }

    public override string name
    {
        get
        {
            return "Document";
        }
    }
    public override string description
    {
        get
        {
            return GetDescription();
        }
    }
    /// <summary>
    /// Created empty on first read, so Document offers no trigger actions or events.
    /// </summary>
    public override Dictionary<string, Action> actionsList
    {
        get
        {
            if (_actionsList == null)
            {
                _actionsList = new Dictionary<string, Action>();
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList
    {
        get
        {
            if (_eventsList == null)
            {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>();
            }
            return _eventsList;
        }
    }
}
