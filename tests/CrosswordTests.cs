/*
 * Tests a crossword hosted by an external module. OpenPage builds prefabs for letters, word
 * buttons, numbers and hints, plus a page whose controller gets two words crossing at cell (0,0)
 * and generates its grid. It then instantiates that page, wires the word buttons' clicks, records
 * the won and lost events and runs one frame. Type presses and releases keyboard keys; Shown reads
 * back a word's letter texts. Each test clicks the horizontal word, types letters, then checks
 * locking, selection, the events raised and the letters shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CrosswordTests : EngineTest
{
    /// <summary>
    /// Event names land here in the order raised, and tests compare the whole list, so any extra or
    /// repeated event fails them.
    /// </summary>
    readonly List<string> raised = new List<string>();
    CrosswordController crossword;

    [Fact]
    public void WordsTypedOnTheKeysSolveTheCrosswordAndWinIt()
    {
        OpenPage();
        Word cat = crossword.hWords[0], cow = crossword.vWords[0];
        // Both words start at (0,0), one going right and one down, so they share their first
        // letter field: 3 + 3 - 1 gives the 5 fields counted next.
        Assert.Same(cat.wordLetters[0], cow.wordLetters[0]);
        Assert.Equal(5, crossword.myContainer.GetComponentsInChildren<LetterField>().Length);

        Click(cat.myButton);
        Type("CAT");
        // A correct word is locked, and selection moves on to the next word, so the following Type
        // fills cow without another click.
        Assert.True(cat.locked);
        Assert.Equal("CAT", Shown(cat));
        Assert.True(cow.selected);

        Type("COW");

        Assert.True(cow.locked);
        Assert.Equal(new[] { CrosswordController.evGameWon }, raised);
    }

    [Fact]
    public void WrongWordEndsTheGameLostAndShowsTheSolution()
    {
        OpenPage();
        Word cat = crossword.hWords[0], cow = crossword.vWords[0];
        Click(cat.myButton);
        Type("CAT");

        // Every letter of XOX is a key on the keyboard, so only the word's content is wrong here.
        Type("XOX");

        Assert.Equal(new[] { CrosswordController.evGameLost }, raised);
        Assert.Equal("COW", Shown(cow));
        Assert.True(cow.locked);
        // After a loss the keyboard panel is inactive, while the unsolved word shows its solution
        // and is locked.
        Assert.False(crossword.myContainer.KeyboardPanel.activeSelf);
    }

    // The page as its bundle holds it: an external module hosting the crossword whose grid the
    // editor generated (AddWord, UpdateCrossword) before the page was saved.
    void OpenPage()
    {
        GameObject letter = EngineHost.BuildPrefab(() =>
        {
            GameObject go = UiChild(null, "Letter");
            UiChild(go.transform, "Text").AddComponent<Text>();
            go.AddComponent<Image>();
            go.AddComponent<LetterField>().BGobject = go;
            return go;
        });
        GameObject wordButton = EngineHost.BuildPrefab(() =>
        {
            GameObject go = UiChild(null, "WordButton");
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Button>();
            go.AddComponent<WordButtonBehaviour>();
            return go;
        });
        GameObject number = EngineHost.BuildPrefab(() =>
        {
            GameObject go = UiChild(null, "Number");
            UiChild(go.transform, "Text").AddComponent<Text>();
            return go;
        });
        GameObject hint = EngineHost.BuildPrefab(() =>
        {
            GameObject go = UiChild(null, "Hint");
            go.AddComponent<Image>();
            go.AddComponent<HintButtonBehaviour>();
            UiChild(go.transform, "Text").AddComponent<Text>();
            GameObject badge = UiChild(go.transform, "Badge");
            badge.AddComponent<Image>();
            UiChild(badge.transform, "Number").AddComponent<Text>();
            return go;
        });
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            ExternalModuleComponent host = new GameObject("ExternalModule").AddComponent<ExternalModuleComponent>();
            host.transform.SetParent(page.transform, false);
            GameObject module = UiChild(host.transform, "Crossword");
            module.AddComponent<Canvas>();
            module.AddComponent<BoxCollider>();
            CrosswordController controller = module.AddComponent<CrosswordController>();
            controller.hintText = UiChild(module.transform, "HintText").AddComponent<Text>();
            controller.hintList = UiChild(module.transform, "HintList").transform;
            controller.keyboard = UiChild(module.transform, "Keyboard").transform;
            CrosswordContainer container = UiChild(module.transform, "Container").AddComponent<CrosswordContainer>();
            container.myController = controller;
            container.hintText = controller.hintText;
            container.HintList = controller.hintList.gameObject;
            container.KeyboardPanel = controller.keyboard.gameObject;
            container.LetterPrefab = letter;
            container.WordButtonPrefab = wordButton;
            container.WordNumberPrefab = number;
            container.HintButtonPrefab = hint;
            controller.myContainer = container;
            // Only these letters get keys, so Type can spell only words made of them.
            foreach (char c in "ACOTWX")
            {
                GameObject key = UiChild(controller.keyboard, "Key" + c);
                key.AddComponent<Image>();
                KeyboardButtonBehaviour behaviour = key.AddComponent<KeyboardButtonBehaviour>();
                behaviour.outputLetters = new[] { c.ToString() };
                behaviour.CWContainer = container;
            }
            // Both AddWord calls must report INSERTED and UpdateCrossword must succeed while the
            // prefab is built, so the saved page already holds the generated grid.
            Assert.Equal(CrosswordController.AddWordReturns.INSERTED, controller.AddWord(new Word(0, 0, "cat", Word.DIRECTIONS.RIGHT, "A pet that purrs", 1)));
            Assert.Equal(CrosswordController.AddWordReturns.INSERTED, controller.AddWord(new Word(0, 0, "cow", Word.DIRECTIONS.DOWN, "It gives milk", 2)));
            Assert.True(controller.UpdateCrossword());
            // The host is given the module and its controller only after the grid exists.
            host.theObject = module;
            host.objectManager = controller;
            return page;
        });

        // Tests act on this instance, not on the prefab, and the controller is looked up inside
        // it.
        GameObject live = Object.Instantiate(pagePrefab, new GameObject("MasterRoot(Clone)").transform);
        crossword = live.GetComponentInChildren<CrosswordController>();
        // The buttons' persistent onClick calls, as the saved prefab holds them.
        foreach (WordButtonBehaviour button in live.GetComponentsInChildren<WordButtonBehaviour>())
            button.GetComponent<Button>().onClick.AddListener(button.OnClick);
        ExternalModuleComponent module = live.GetComponentInChildren<ExternalModuleComponent>();
        // Only the won and lost events are recorded, so other events from the module never reach
        // raised.
        RecordEvents(raised, module, CrosswordController.evGameWon, CrosswordController.evGameLost);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // One frame lets the instantiated components initialise before any click or key press.
        Frames(1);
    }

    // A short press on each key of the crossword's keyboard.
    void Type(string letters)
    {
        foreach (char c in letters)
        {
            // A letter with no key makes Find return null, and the GetComponent call then throws.
            KeyboardButtonBehaviour key = crossword.keyboard.Find("Key" + c).GetComponent<KeyboardButtonBehaviour>();
            // A frame between press and release, and one after, makes each key a short press
            // handled before the next letter.
            key.onPress();
            Frames(1);
            key.onRelease();
            Frames(1);
        }
    }

    static string Shown(Word word)
    {
        // This joins the first Text under each of the word's letter fields in order, so the shared
        // first field counts in both words.
        return string.Concat(word.wordLetters.Select(l => l.GetComponentInChildren<Text>().text));
    }
}
