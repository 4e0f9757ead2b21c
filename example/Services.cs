// The start's services: the handlers and analytics objects the Loader scene held on the
// AppController object, and the dialog prefabs of Resources/DialogWindows (see Program.cs and README).
using UnityEngine;
using UnityEngine.UI;

public static partial class Start
{
    /// <summary>
    /// On the AppController object, so that they survive the RuntimeScene load with it: the network
    /// check's answer (NCEventHandler, asked by SystemActions.CheckNetworkConnectivity and the
    /// video), the unify:// link handler (URLSchemeEventHandler, handing links to MessageReceiver),
    /// and analytics: AnalyticsManager (page views), the JSON interface AnalyticsBehaviour
    /// serializes through, and AnalyticsSender with its tracker (AnalyticsSender keeps its object
    /// through scene loads itself, so it sits on a root object).
    /// </summary>
    static partial void BuildServices(GameObject app)
    {
        Add<NCEventHandler>(app);
        Add<URLSchemeEventHandler>(app);
        Add<JsonDotNetInterface>(app);
        Add<AnalyticsManager>(app);
        GoogleAnalyticsV4 tracker = Add<GoogleAnalyticsV4>(app);
        Add<AnalyticsSender>(app).googleAnalytics = tracker;
    }

    static partial void RegisterServicePrefabs()
    {
        Resources.Register("DialogWindows/PromptDialog", EngineHost.BuildPrefab(BuildPromptDialog));
        Resources.Register("DialogWindows/FileDialog", EngineHost.BuildPrefab(BuildFileDialog));
    }

    /// <summary>Resources/DialogWindows/PromptDialog (PIDialogBox_Desktop's prompts): title,
    /// message, the plain and the secured field and the button template the dialog clones.</summary>
    static GameObject BuildPromptDialog()
    {
        GameObject root = UI("PromptDialog", null);
        GameObject buttons = UI("Buttons", root), button = UI("Button", buttons);
        Add<Canvas>(root);
        UIPromptDialog dialog = Add<UIPromptDialog>(root);
        dialog.titleText = Label("Title", root);
        dialog.messageText = Label("Message", root);
        dialog.plainInputField = DialogField("Plain", root);
        dialog.securedInputField = DialogField("Secured", root);
        dialog.buttonContainer = (RectTransform)buttons.transform;
        Label("Text", button);
        dialog.buttonBase = Add<Button>(button);
        return root;
    }

    /// <summary>Resources/DialogWindows/FileDialog (FileUploader's file choice): the path and file
    /// fields, the listing in its scroll view and the button templates it clones per folder and
    /// file, in grid and in list view.</summary>
    static GameObject BuildFileDialog()
    {
        GameObject root = UI("FileDialog", null);
        FileDialog dialog = Add<FileDialog>(root);
        GameObject scroll = UI("Scroll", root), content = UI("Content", scroll);
        dialog.folderScroll = Add<ScrollRect>(scroll);
        dialog.folderScroll.verticalScrollbar = Add<Scrollbar>(UI("Scrollbar", scroll));
        dialog.folderContent = (RectTransform)content.transform;
        Add<GridLayoutGroup>(content);
        dialog.pathInput = DialogField("Path", root);
        dialog.fileInput = DialogField("File", root);
        dialog.selectButton = DialogButton("Select", root);
        dialog.directoryButton = DialogButton("DirectoryButton", root);
        dialog.fileButton = DialogButton("FileButton", root);
        dialog.directoryListItem = DialogButton("DirectoryListItem", root);
        dialog.fileListItem = DialogButton("FileListItem", root);
        return root;
    }

    static InputField DialogField(string name, GameObject parent)
    {
        GameObject go = UI(name, parent);
        Text text = Label("Text", go), placeholder = Label("Placeholder", go);
        InputField field = Add<InputField>(go);
        field.textComponent = text;
        field.placeholder = placeholder;
        return field;
    }

    static Button DialogButton(string name, GameObject parent)
    {
        GameObject go = UI(name, parent);
        Label("Text", go);
        return Add<Button>(go);
    }
}
