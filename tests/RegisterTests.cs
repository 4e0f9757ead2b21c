/*
 * These tests check the register store and the expression evaluator together. Each test writes
 * resource files into the build's Resources folder with UseResources and saves values through
 * RegisterManager. It then reads them back by evaluating brace expressions with Evaluate, which
 * fails the test if evaluation fails. The current location is static on AppController, so the
 * constructor records it and Dispose writes it back, keeping each test's AtLocation moves out of
 * the other tests. ReloadPlayerPrefs stands in for a fresh run, so an assertion made after it
 * reads what was persisted.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Registers (RegisterManager through PlayerPrefs and its file util) and expressions.</summary>
public class RegisterTests : EngineTest
{
    /// <summary>
    /// Five declared slots, with r1 to r3 covering the SIMPLE, LIST and MATRIX shapes under APP
    /// scope, and r4 and r5 covering the PAGE and CONTENT scopes that the location test relies on.
    /// </summary>
    private const string Groups = "<Registers>"
        + "<Slot key=\"r1\" name=\"score\" scope=\"APP\" type=\"SIMPLE\"/>"
        + "<Slot key=\"r2\" name=\"answers\" scope=\"APP\" type=\"LIST\" lines=\"1\" columns=\"3\"/>"
        + "<Slot key=\"r3\" name=\"grid\" scope=\"APP\" type=\"MATRIX\" lines=\"2\" columns=\"2\"/>"
        + "<Slot key=\"r4\" name=\"visits\" scope=\"PAGE\" type=\"SIMPLE\"/>"
        + "<Slot key=\"r5\" name=\"unit\" scope=\"CONTENT\" type=\"SIMPLE\"/>"
        + "</Registers>";

    /// <summary>
    /// The field initializer runs before any test moves the location, so it holds the value Dispose
    /// must put back.
    /// </summary>
    private readonly string location = AppController.CurrentLocation;

    public RegisterTests()
    {
        // The opened-URL record starts empty, so the OPENFILE check sees only the URL its own test
        // opened.
        Application.LastOpenedURL.Clear();
    }

    public override void Dispose()
    {
        AtLocation(location);
        base.Dispose();
    }

    [Fact]
    public void SavedRegisterIsReloadedFromThePrefsFileAndReadBackThroughExpressions()
    {
        UseResources("RegisterGroups.xml", Groups);
        RegisterManager.SaveRegisterByName("score", "42");
        RegisterManager.SaveSystemRegister("mode", "quiz");

        ReloadPlayerPrefs();

        // score is reached three ways: REGN by its name, REGK by its key r1, and REGS for the
        // system register mode. The literal pipes keep the three results apart.
        Assert.Equal("42|42|quiz", Evaluate("{{REGN[score]}}|{{REGK[r1]}}|{{REGS[mode]}}"));
    }

    [Fact]
    public void ListAndMatrixIndexesCountFromOneAndUnknownRegistersReadEmpty()
    {
        UseResources("RegisterGroups.xml", Groups);
        RegisterManager.SaveRegisterListByName("answers", "b", 2);
        RegisterManager.SaveRegisterMatrixByName("grid", "x", 2, 1);
        RegisterManager.SaveRegister("undeclared", "lost");

        // Only index 2 of answers was written, so index 1 reads empty. REGK with key r2 and REGN
        // with the name resolve to the same slot.
        Assert.Equal("b,b,", Evaluate("{{REGN[answers,2]}},{{REGK[r2,2]}},{{REGN[answers,1]}}"));
        // The value sits at (2,1), so the swapped (1,2) reads empty, which shows the order of the
        // two indexes matters.
        Assert.Equal("x,", Evaluate("{{REGN[grid,2,1]}},{{REGN[grid,1,2]}}"));
        // A register saved under an undeclared name is not kept. The brackets make each empty
        // result visible in the string.
        Assert.Equal("[][][]", Evaluate("[{{REGK[undeclared]}}][{{REGN[nobody]}}][{{REGS[nothing]}}]"));
    }

    [Fact]
    public void RegistersAreKeptApartByTheLocationOfTheirScope()
    {
        UseResources("RegisterGroups.xml", Groups, "RegisterData.xml",
            "<RegisterData><Reg key=\"r1\"><Data location=\"OTHER\">7</Data></Reg></RegisterData>");
        StartedAppController();
        AtLocation("DEMO/PKG1/CH1/L1/1");
        RegisterManager.SaveRegisterByName("score", "42");
        RegisterManager.SaveRegisterByName("unit", "u1");
        RegisterManager.SaveRegisterByName("visits", "3");

        AtLocation("DEMO/PKG1/CH1/L1/2");
        // L1/2 is another page of the same lesson. The APP and CONTENT values carry over, while
        // the PAGE-scoped visits reads empty.
        Assert.Equal("42|u1|", Evaluate("{{REGN[score]}}|{{REGN[unit]}}|{{REGN[visits]}}"));

        AtLocation("DEMO/PKG1/CH1/L2/1");
        // In another lesson the CONTENT-scoped unit reads empty, but the APP-scoped score still
        // reads 42.
        Assert.Equal("42|", Evaluate("{{REGN[score]}}|{{REGN[unit]}}"));

        // Another app reads the runtime default written for its location.
        AtLocation("OTHER/PKG/CH/L1/1");
        // The 42 saved under DEMO does not appear here; the Data entry for OTHER supplies 7.
        Assert.Equal("7", Evaluate("{{REGN[score]}}"));
    }

    [Fact]
    public void InitValuesFileIsAppliedOnlyOnceWhenLoadOnceIsSet()
    {
        // Besides the value, the file holds a comment line, the LoadOnce flag and a line with no
        // assignment. The expected 7 shows these do not stop the quoted value from loading.
        UseResources("RegisterGroups.xml", Groups, "RegisterValues.txt", "// first values\nLoadOnce=true\nscore = \"7\"\nnot a value\n");

        RegisterManager.InitRegisterDataIfPossible();
        Assert.Equal("7", Evaluate("{{REGN[score]}}"));

        RegisterManager.SaveRegisterByName("score", "8");
        // Because of LoadOnce, a second init does not write 7 back over the 8 saved in between.
        RegisterManager.InitRegisterDataIfPossible();
        Assert.Equal("8", Evaluate("{{REGN[score]}}"));
    }

    [Fact]
    public void InitValuesFileInTheResourcesIsReadOnThePageTheStartedProgramOpens()
    {
        string content = CopySampleContent(master => master);
        File.WriteAllText(Path.Combine(content, "Resources", "RegisterGroups.xml"), Groups);
        // Here the value is unquoted, unlike the first init test.
        File.WriteAllText(Path.Combine(content, "Resources", "RegisterValues.txt"), "LoadOnce=true\nscore = 7\n");

        // No explicit init call is made; the program opening the copied content applies the values
        // file itself.
        OpenPage(null, content);

        Assert.Equal("7", Evaluate("{{REGN[score]}}"));
    }

    [Fact]
    public void AliasGivesTheUserLocationBeforeTheDefaultAndAnUnknownAliasIsRemoved()
    {
        StartedAppController().aliasMap = new Dictionary<string, string> { { "home", "DEMO/PKG1/CH1" } };

        Assert.Equal("DEMO/PKG1/CH1", Evaluate("{{ALIAS[home]}}"));
        // A value set by the user replaces the aliasMap default for the same name.
        RegisterManager.SetAlias("home", "DEMO/PKG1/CH2");
        Assert.Equal("DEMO/PKG1/CH2", Evaluate("{{ALIAS[home]}}"));
        // An unknown alias call is replaced with nothing, leaving the text around it intact.
        Assert.Equal("go:", Evaluate("go:{{ALIAS[nowhere]}}"));
    }

    [Fact]
    public void FunctionsReplaceTheirCallsInPlaceAndNestedCallsAreEvaluatedFirst()
    {
        UseResources("RegisterGroups.xml", Groups);
        RegisterManager.SaveRegisterByName("score", "42");

        Assert.Equal("Hi x!", Evaluate("Hi {{ECHO[x]}}!"));
        // 2*(3+1) gives 8, and 7/2 gives 3.5, so division does not truncate.
        Assert.Equal("8 3.5", Evaluate("{{EVAL[2*(3+1)]}} {{EVAL[7/2]}}"));
        // The inner REGN is resolved to 42 first, and then EVAL computes 42+1 = 43.
        Assert.Equal("43", Evaluate("{{EVAL[{{REGN[score]}}+1]}}"));
        // Malformed arithmetic leaves an empty result, yet the evaluation still succeeds, since
        // the helper asserts true.
        Assert.Equal("[]", Evaluate("[{{EVAL[2+]}}]"));

        // The OPENFILE call leaves no text behind and records its argument as an opened URL.
        Assert.Equal("open", Evaluate("open{{OPENFILE[http://example.test/a.pdf]}}"));
        Assert.Equal(new[] { "http://example.test/a.pdf" }, Application.LastOpenedURL);

        string result;
        // The evaluator is called directly here because the helper would fail on the expected
        // false.
        Assert.False(ExpressionEvaluator.instance.Evaluate("{{NOSUCH[1]}}", out result));

        // A stored value that brings back its own call is evaluated a bounded number of times.
        RegisterManager.SaveSystemRegister("loop", "a{{REGS[loop]}}");
        // Each pass replaces the call with "a" followed by the call again. Once passes stop, at
        // least two a's remain before the unresolved call.
        Assert.Matches(@"^aa+\{\{REGS\[loop\]\}\}$", Evaluate("{{REGS[loop]}}"));
    }

    // ---- helpers ---------------------------------------------------------------------------------

    private static string Evaluate(string expression)
    {
        string result;
        Assert.True(ExpressionEvaluator.instance.Evaluate(expression, out result));
        return result;
    }

    /// <summary>Writes name/content pairs into the Resources folder of the build.</summary>
    private void UseResources(params string[] files)
    {
        string resources = Path.Combine(folder, "Resources");
        Directory.CreateDirectory(resources);
        // Arguments are read as name/content pairs, stepping by two.
        for (int i = 0; i < files.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(resources, files[i]), files[i + 1]);
        }
        Resources.SetFolder(resources);
    }

    /// <summary>Makes PlayerPrefs read its file again, as on the next run of the app.</summary>
    private static void ReloadPlayerPrefs()
    {
        string data = Application.dataPath, streaming = Application.streamingAssetsPath;
        string persistent = Application.persistentDataPath, temp = Application.temporaryCachePath;
        // The HasKey call is an access made while the persistent path points elsewhere. Restoring
        // the path afterwards leaves the next access to read the original file again.
        Application.SetPaths(data, streaming, persistent + "-elsewhere", temp);
        PlayerPrefs.HasKey("any");
        Application.SetPaths(data, streaming, persistent, temp);
    }

    /// <summary>The location OpenLocation last opened.</summary>
    private static void AtLocation(string location)
    {
        // CurrentLocation is static, so it is set by reflection with a null target.
        typeof(AppController).GetProperty("CurrentLocation").SetValue(null, location);
    }
}
