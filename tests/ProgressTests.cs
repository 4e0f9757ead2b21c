/*
 * Each test builds a start, registers a "Progress" register slot and a progress group in
 * Resources, and opens the first page. The group is keyed by the MD5 hex of the lesson path. Taps
 * on the page's buttons reach ComponentAccessorManager, which only raises a component's access
 * level and stores its records in PlayerPrefs. The group's register holds the completed share of
 * its behaviours as text. Because the records persist, one written before the start already counts
 * when the package opens.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// Progress: ProgressBehaviour on page components, the groups of the package read from the
// Resources notebook XML (named by the MD5 of the content node's uri), ComponentAccessorManager
// records and the group's progress register.
public class ProgressTests : EngineTest
{
    [Fact]
    public void TouchedComponentsAreRecordedAndTheGroupRegisterHoldsTheCompletedShare()
    {
        Start.Build(Start.DefaultContentFolder, Persistent);
        Resources.Register("RegisterGroups", new TextAsset(
            "<Registers><Slot key=\"prog\" name=\"Progress\" scope=\"APP\" type=\"SIMPLE\"/></Registers>"));
        // The key is the lowercase hex digest of the lesson path, the form that Md5 below
        // produces.
        string notebook = Md5("DEMO/PKG1/CH1/L1");
        Resources.Register(notebook, new TextAsset("<ProgressGroups><ProgressGroup id=\"1\" name=\"Lesson\" register=\"Progress\">" +
            "<ProgressBehaviour guid=\"b1\" type=\"ButtonComponent\"/><ProgressBehaviour guid=\"b2\" type=\"ButtonComponent\"/>" +
            "</ProgressGroup></ProgressGroups>"));
        // The buttons sit 400 units apart, so a tap on one cannot hit the other.
        RegisterFirstPageBundle(page =>
        {
            Button(page, "b1", 200f);
            Button(page, "b2", -200f);
        });
        int completed = 0, updated = 0;
        System.EventHandler<System.EventArgs> onCompleted = (s, e) => completed++, onUpdated = (s, e) => updated++;
        ProgressBehaviour.groupsCompletedEvent += onCompleted;
        ProgressBehaviour.progressChangedEvent += onUpdated;
        try
        {
            Assert.True(Start.RunUntilOpen(FirstPage, 600));
            Assert.Equal((int)BaseComponent.ComponentAcessDescription.VISITED, ComponentAccessorManager.instance.CheckComponentAccessRecord("b1"));
            Assert.Equal("0", RegisterManager.LoadRegisterByName("Progress"));
            // Opening the page raised two progress updates, as many as the group has behaviours,
            // and the register starts at "0".
            Assert.Equal(2, updated);

            Tap("b1");
            Assert.Equal((int)BaseComponent.ComponentAcessDescription.COMPLETED, ComponentAccessorManager.instance.CheckComponentAccessRecord("b1"));
            // One of the two behaviours is completed, 1/2, so the register reads "0.5" and the
            // group is not complete yet.
            Assert.Equal("0.5", RegisterManager.LoadRegisterByName("Progress"));
            Assert.Equal(0, completed);
            // The stored record keeps COMPLETED as accessData="3", together with the page the
            // button is on.
            Assert.Contains("guid=\"b1\" name=\"b1\" type=\"ButtonComponent\" page=\"" + FirstPage + "\" accessData=\"3\"",
                PlayerPrefs.GetString(ComponentAccessorManager.accessedComponentDataKey));

            Tap("b2");
            Assert.Equal("1", RegisterManager.LoadRegisterByName("Progress"));
            Assert.Equal(1, completed);
            // The second tap completes 2/2, giving "1", with one completion event, and brings the
            // update count to 4.
            Assert.Equal(4, updated);
        }
        finally
        {
            // The events are static, so the handlers are removed to keep them from counting in
            // other tests.
            ProgressBehaviour.groupsCompletedEvent -= onCompleted;
            ProgressBehaviour.progressChangedEvent -= onUpdated;
        }
    }

    [Fact]
    public void GroupRegisterTakesTheRecordsOfAnEarlierRunWhenThePackageOpens()
    {
        // An earlier run completed q1, on the second page; q2 is untouched.
        ComponentAccessorManager.instance.OnAccessComponent("Quiz", "QuizComponent", SecondPage, "q1", (int)BaseComponent.ComponentAcessDescription.COMPLETED);
        Start.Build(Start.DefaultContentFolder, Persistent);
        Resources.Register("RegisterGroups", new TextAsset(
            "<Registers><Slot key=\"prog\" name=\"Progress\" scope=\"APP\" type=\"SIMPLE\"/></Registers>"));
        Resources.Register(Md5("DEMO/PKG1/CH1/L1"), new TextAsset("<ProgressGroups><ProgressGroup id=\"1\" name=\"Lesson\" register=\"Progress\">" +
            "<ProgressBehaviour guid=\"q1\" type=\"QuizComponent\"/><ProgressBehaviour guid=\"q2\" type=\"QuizComponent\"/>" +
            "</ProgressGroup></ProgressGroups>"));

        Assert.True(Start.RunUntilOpen(FirstPage, 600));

        // No tap happens in this run; q1's earlier COMPLETED record alone gives 1 of 2.
        Assert.Equal("0.5", RegisterManager.LoadRegisterByName("Progress"));
    }

    [Fact]
    public void AccessLevelsOnlyRiseAndTheRecordsComeBackFromPlayerPrefs()
    {
        ComponentAccessorManager manager = ComponentAccessorManager.instance;
        // The first record at level 2 returns true; a lower or equal level returns false, so a
        // level can only rise.
        Assert.True(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 2));
        Assert.False(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 1));
        Assert.False(manager.OnAccessComponent("Quiz", "QuizComponent", FirstPage, "q1", 2));

        // Destroying the manager makes instance create a new one, which reloads q1 from
        // PlayerPrefs; an unknown guid gives null.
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
        // The tap goes through the main camera, so it must hit the button's collider on the page.
        TapThroughMainCamera(System.Array.Find(Object.FindObjectsOfType<ButtonComponent>(), b => b.guid == guid));
    }

    /// <summary>A button component with a progress behaviour, as the editor leaves it on a page.</summary>
    static void Button(GameObject page, string guid, float y)
    {
        GameObject go = Child(page.transform, guid);
        go.transform.localPosition = new Vector3(0f, y, -1f);
        AddEditorButton(go, guid).identifier = guid;
        go.AddComponent<ProgressBehaviour>();
    }
}
