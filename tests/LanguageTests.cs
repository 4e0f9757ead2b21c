/*
 * Localisation is checked against .po files written into a Resources folder inside the test
 * folder. The constructor writes a Spanish and a French file, points Resources there and clears
 * the static language state, and Dispose clears it again. The component tests build an inactive
 * root with AutoLanguage, labels and a textured cover, set the system language, activate the root
 * and check the result after one frame. GetText is also called directly to check fallbacks and
 * repeated ids.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Localisation: TextManager .po files from Resources/Languages, AutoLanguage, TextLang,
// i18nChangeTextMesh, TextureLang.
public class LanguageTests : EngineTest
{
    /// <summary>
    /// Entries may be split by a blank line or none. The second msgstr holds a literal backslash-n,
    /// one msgstr is empty, and "Hello" appears twice with different translations.
    /// </summary>
    const string SpanishPo =
        "# Spanish\n" +
        "msgid \"Hello\"\n" +
        "msgstr \"Hola\"\n" +
        "\n" +
        "msgid \"Two lines\"\n" +
        "msgstr \"Uno\\nDos\"\n" +
        "msgid \"Untranslated\"\n" +
        "msgstr \"\"\n" +
        "msgid \"Hello\"\n" +
        "msgstr \"Buenas\"\n";

    public LanguageTests()
    {
        string resources = Path.Combine(folder, "Resources");
        // The Spanish folder holds language-specific textures, next to the Spanish.po.txt file.
        Directory.CreateDirectory(Path.Combine(resources, "Languages", "Spanish"));
        File.WriteAllText(Path.Combine(resources, "Languages", "Spanish.po.txt"), SpanishPo);
        // French has a file, but AutoLanguage only lists Spanish beside the default, so French is
        // never picked.
        File.WriteAllText(Path.Combine(resources, "Languages", "French.po.txt"), "msgid \"Hello\"\nmsgstr \"Bonjour\"\n");
        Resources.SetFolder(resources);
        // The language table, the debug switch and the texture language are statics of the project.
        TextManager.LoadLanguage(null);
        TextManager.setDebug(false);
        TextureLang.setLanguage(null);
    }

    public override void Dispose()
    {
        // The statics are cleared again so no language or texture setting leaks into later tests.
        TextManager.LoadLanguage(null);
        TextureLang.setLanguage(null);
        base.Dispose();
    }

    [Fact]
    public void SystemLanguageLoadsItsPoFileAndTheLabelsShowTheTranslation()
    {
        Texture2D spanishCover = new Texture2D(2, 2);
        spanishCover.SetPixel(0, 0, Color.red);
        // The 2×2 Spanish cover has a red pixel at (0, 0), which tells it apart from the blank
        // texture the renderer starts with.
        File.WriteAllBytes(Path.Combine(folder, "Resources", "Languages", "Spanish", "cover.png"), spanishCover.EncodeToPNG());
        Application.SetSystemLanguage(SystemLanguage.Spanish);

        GameObject root = AutoLanguageRoot();
        TextMesh label = TranslatedLabel(root);
        GameObject title = Child(root.transform, "Title");
        i18nChangeTextMesh changer = title.AddComponent<i18nChangeTextMesh>();
        // The colour is set on the changer, but it is asserted on the material of the child
        // TextMesh's renderer.
        changer.text_color = Color.green;
        TextMesh titleText = Label(title, "Text", "Two lines");
        GameObject cover = Child(root.transform, "Cover");
        MeshRenderer coverRenderer = cover.AddComponent<MeshRenderer>();
        coverRenderer.material = new Material(Shader.Find("Unlit/Texture"));
        coverRenderer.material.mainTexture = new Texture2D(2, 2) { name = "cover" };
        // The renderer's texture is named "cover", the same as the PNG in the Spanish folder.
        cover.AddComponent<TextureLang>();

        // Activating only after all components are in place lets each one start with the language
        // already chosen.
        root.SetActive(true);
        Frames(1);

        Assert.Equal("Hola", label.text);
        // The file's literal backslash-n is shown as a real line break.
        Assert.Equal("Uno\nDos", titleText.text);
        Assert.Equal(Color.green, titleText.GetComponent<Renderer>().material.color);
        Texture2D shown = (Texture2D)coverRenderer.material.mainTexture;
        Assert.Equal("cover", shown.name);
        // The texture keeps its name but shows the Spanish file's red pixel.
        Assert.Equal(Color.red, shown.GetPixel(0, 0));
    }

    [Fact]
    public void GetTextFallsBackToTheKeyAndKeepsTheFirstOfRepeatedIds()
    {
        Assert.True(TextManager.LoadLanguage("Spanish"));

        Assert.Equal("Hola", TextManager.GetText("Hello"));
        // An unknown id comes back as itself, and so does an id whose msgstr is empty.
        Assert.Equal("Missing", TextManager.GetText("Missing"));
        Assert.Equal("Untranslated", TextManager.GetText("Untranslated"));
        // Even without an entry, a key with a literal backslash-n is returned with a real line
        // break.
        Assert.Equal("a\nb", TextManager.GetText("a\\nb"));

        // An unknown language returns false and leaves the Spanish table in place.
        Assert.False(TextManager.LoadLanguage("Klingon"));
        Assert.Equal("Hola", TextManager.GetText("Hello"));
        // Null also returns false but clears the table, so keys come back untranslated.
        Assert.False(TextManager.LoadLanguage(null));
        Assert.Equal("Hello", TextManager.GetText("Hello"));
    }

    [Theory]
    [InlineData(SystemLanguage.French, SystemLanguage.Unknown, "Hello")]
    [InlineData(SystemLanguage.English, SystemLanguage.Spanish, "Hola")]
    public void AutoLanguageUsesTheDefaultForAnUnlistedLanguageAndTheForcedOneFirst(SystemLanguage system, SystemLanguage forced, string shown)
    {
        Application.SetSystemLanguage(system);
        GameObject root = AutoLanguageRoot();
        root.GetComponent<AutoLanguage>().forceLanguage = forced;
        TextMesh label = TranslatedLabel(root);

        root.SetActive(true);
        Frames(1);

        Assert.Equal(shown, label.text);
    }

    /// <summary>An inactive root whose AutoLanguage picks the system language among English (the
    /// default) and Spanish.</summary>
    static GameObject AutoLanguageRoot()
    {
        // The root starts inactive so AutoLanguage is configured before it runs.
        GameObject root = Inactive("Root");
        AutoLanguage auto = root.AddComponent<AutoLanguage>();
        auto.defaultLang = SystemLanguage.English;
        auto.AdicionalLanguages = new[] { SystemLanguage.Spanish };
        // Without useSystemLang, the system language set by each test would not be consulted.
        auto.useSystemLang = true;
        return root;
    }

    /// <summary>A "Hello" label that TextLang translates.</summary>
    static TextMesh TranslatedLabel(GameObject root)
    {
        TextMesh label = Label(root, "Label", "Hello");
        label.gameObject.AddComponent<TextLang>();
        return label;
    }

    static TextMesh Label(GameObject parent, string name, string text)
    {
        GameObject go = Child(parent.transform, name);
        // The renderer gets a text shader material before the TextMesh is added, so the mesh has a
        // material to draw with.
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
        TextMesh mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }
}
