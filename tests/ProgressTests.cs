using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// J11 progress: ProgressBehaviour on page components, the groups of the package read from the
// Resources notebook XML (named by the MD5 of the content node's uri), ComponentAccessorManager
// records and the group's progress register.
public class ProgressTests : EngineTest
{
    const string FirstPage = "DEMO/PKG1/CH1/L1/1";

    [Fact]
    public void TouchedComponentsAreRecordedAndTheGroupRegisterHoldsTheCompletedShare()
    {
        Start.Build(Start.DefaultContentFolder, Path.Combine(folder, "Persistent"));
        Resources.Register("RegisterGroups", new TextAsset(
            "<Registers><Slot key=\"prog\" name=\"Progress\" scope=\"APP\" type=\"SIMPLE\"/></Registers>"));
        string notebook = Md5("DEMO/PKG1/CH1/L1");
        Resources.Register(notebook, new TextAsset("<ProgressGroups><ProgressGroup id=\"1\" name=\"Lesson\" register=\"Progress\">" +
            "<ProgressBehaviour guid=\"b1\" type=\"ButtonComponent\"/><ProgressBehaviour guid=\"b2\" type=\"ButtonComponent\"/>" +
            "</ProgressGroup></ProgressGroups>"));
        AssetBundle.Register(Application.streamingAssetsPath + "/Bundles/PKG1/L1_p1.unity3d", EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            GameObject background = new GameObject("Background");
            background.transform.SetParent(page.transform, false);
            background.AddComponent<MeshFilter>();
            background.AddComponent<MeshRenderer>();
            background.AddComponent<BoxCollider>();
            background.AddComponent<PageMovementBehaviour>();
            Button(page, "b1", 200f);
            Button(page, "b2", -200f);
            return page;
        }));
        int completed = 0, updated = 0;
        System.EventHandler<System.EventArgs> onCompleted = (s, e) => completed++, onUpdated = (s, e) => updated++;
        ProgressBehaviour.groupsCompletedEvent += onCompleted;
        ProgressBehaviour.progressChangedEvent += onUpdated;
        try
        {
            Assert.True(Start.RunUntilOpen(FirstPage, 600));
            Assert.Equal((int)BaseComponent.ComponentAcessDescription.VISITED, ComponentAccessorManager.instance.CheckComponentAccessRecord("b1"));
            Assert.Equal("0", RegisterManager.LoadRegisterByName("Progress"));
            Assert.Equal(2, updated);

            Tap("b1");
            Assert.Equal((int)BaseComponent.ComponentAcessDescription.COMPLETED, ComponentAccessorManager.instance.CheckComponentAccessRecord("b1"));
            Assert.Equal("0.5", RegisterManager.LoadRegisterByName("Progress"));
            Assert.Equal(0, completed);
            Assert.Contains("guid=\"b1\" name=\"b1\" type=\"ButtonComponent\" page=\"" + FirstPage + "\" accessData=\"3\"",
                PlayerPrefs.GetString(ComponentAccessorManager.accessedComponentDataKey));

            Tap("b2");
            Assert.Equal("1", RegisterManager.LoadRegisterByName("Progress"));
            Assert.Equal(1, completed);
            Assert.Equal(4, updated);
        }
        finally
        {
            ProgressBehaviour.groupsCompletedEvent -= onCompleted;
            ProgressBehaviour.progressChangedEvent -= onUpdated;
        }
    }

    [Fact]
    public void AccessLevelsOnlyRiseAndTheRecordsComeBackFromPlayerPrefs()
    {
        ComponentAccessorManager manager = ComponentAccessorManager.instance;
        Assert.True(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 2));
        Assert.False(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 1));
        Assert.False(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 2));

        Object.DestroyImmediate(manager.gameObject);
        Assert.Equal(2, ComponentAccessorManager.instance.CheckComponentAccessRecord("q1"));
        Assert.Null(ComponentAccessorManager.instance.CheckComponentAccessRecord("other"));
    }

    static string Md5(string text)
    {
        StringBuilder hex = new StringBuilder();
        foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(text))) hex.Append(b.ToString("x2"));
        return hex.ToString();
    }

    static void Tap(string guid)
    {
        ButtonComponent button = System.Array.Find(Object.FindObjectsOfType<ButtonComponent>(), b => b.guid == guid);
        Vector3 p = Camera.main.WorldToScreenPoint(button.transform.position);
        Input.BeginTouch(0, new Vector2(p.x, p.y));
        Frames(1);
        Input.EndTouch(0);
        Frames(1);
    }

    /// <summary>A button component with a progress behaviour, as the editor leaves it on a page.</summary>
    static void Button(GameObject page, string guid, float y)
    {
        GameObject go = new GameObject(guid);
        go.transform.SetParent(page.transform, false);
        go.transform.localPosition = new Vector3(0f, y, -1f);
        GameObject text = new GameObject("Text");
        text.transform.SetParent(go.transform, false);
        text.AddComponent<MeshRenderer>();
        GameObject image = new GameObject("Image");
        image.transform.SetParent(go.transform, false);
        image.AddComponent<MeshFilter>();
        image.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>();
        ButtonComponent button = go.AddComponent<ButtonComponent>();
        button.labelMesh = text.AddComponent<TextMesh>();
        button.mainImage = image.AddComponent<Image3D>();
        button.guid = guid;
        button.identifier = guid;
        go.AddComponent<ProgressBehaviour>();
    }
}
