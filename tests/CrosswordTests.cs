using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CrosswordTests : EngineTest
{
    readonly List<string> raised = new List<string>();
    CrosswordController crossword;

    [Fact]
    public void WordsTypedOnTheKeysSolveTheCrosswordAndWinIt()
    {
        OpenPage();
        Word cat = crossword.hWords[0], cow = crossword.vWords[0];
        Assert.Same(cat.wordLetters[0], cow.wordLetters[0]);
        Assert.Equal(5, crossword.myContainer.GetComponentsInChildren<LetterField>().Length);

        Click(cat.myButton.gameObject);
        Type("CAT");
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
        Click(cat.myButton.gameObject);
        Type("CAT");

        Type("XOX");

        Assert.Equal(new[] { CrosswordController.evGameLost }, raised);
        Assert.Equal("COW", Shown(cow));
        Assert.True(cow.locked);
        Assert.False(crossword.myContainer.KeyboardPanel.activeSelf);
    }

    // The page as its bundle holds it: an external module hosting the crossword whose grid the
    // editor generated (AddWord, UpdateCrossword) before the page was saved.
    void OpenPage()
    {
        GameObject letter = EngineHost.BuildPrefab(() =>
        {
            GameObject go = Ui("Letter", null);
            Ui("Text", go).AddComponent<Text>();
            go.AddComponent<Image>();
            go.AddComponent<LetterField>().BGobject = go;
            return go;
        });
        GameObject wordButton = EngineHost.BuildPrefab(() =>
        {
            GameObject go = Ui("WordButton", null);
            go.AddComponent<CanvasGroup>();
            go.AddComponent<Button>();
            go.AddComponent<WordButtonBehaviour>();
            return go;
        });
        GameObject number = EngineHost.BuildPrefab(() =>
        {
            GameObject go = Ui("Number", null);
            Ui("Text", go).AddComponent<Text>();
            return go;
        });
        GameObject hint = EngineHost.BuildPrefab(() =>
        {
            GameObject go = Ui("Hint", null);
            go.AddComponent<Image>();
            go.AddComponent<HintButtonBehaviour>();
            Ui("Text", go).AddComponent<Text>();
            GameObject badge = Ui("Badge", go);
            badge.AddComponent<Image>();
            Ui("Number", badge).AddComponent<Text>();
            return go;
        });
        GameObject pagePrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject page = new GameObject("PageV");
            ExternalModuleComponent host = new GameObject("ExternalModule").AddComponent<ExternalModuleComponent>();
            host.transform.SetParent(page.transform, false);
            GameObject module = Ui("Crossword", host.gameObject);
            module.AddComponent<Canvas>();
            module.AddComponent<BoxCollider>();
            CrosswordController controller = module.AddComponent<CrosswordController>();
            controller.hintText = Ui("HintText", module).AddComponent<Text>();
            controller.hintList = Ui("HintList", module).transform;
            controller.keyboard = Ui("Keyboard", module).transform;
            CrosswordContainer container = Ui("Container", module).AddComponent<CrosswordContainer>();
            container.myController = controller;
            container.hintText = controller.hintText;
            container.HintList = controller.hintList.gameObject;
            container.KeyboardPanel = controller.keyboard.gameObject;
            container.LetterPrefab = letter;
            container.WordButtonPrefab = wordButton;
            container.WordNumberPrefab = number;
            container.HintButtonPrefab = hint;
            controller.myContainer = container;
            foreach (char c in "ACOTWX")
            {
                GameObject key = Ui("Key" + c, controller.keyboard.gameObject);
                key.AddComponent<Image>();
                KeyboardButtonBehaviour behaviour = key.AddComponent<KeyboardButtonBehaviour>();
                behaviour.outputLetters = new[] { c.ToString() };
                behaviour.CWContainer = container;
            }
            Assert.Equal(CrosswordController.AddWordReturns.INSERTED, controller.AddWord(new Word(0, 0, "cat", Word.DIRECTIONS.RIGHT, "A pet that purrs", 1)));
            Assert.Equal(CrosswordController.AddWordReturns.INSERTED, controller.AddWord(new Word(0, 0, "cow", Word.DIRECTIONS.DOWN, "It gives milk", 2)));
            Assert.True(controller.UpdateCrossword());
            host.theObject = module;
            host.objectManager = controller;
            return page;
        });

        GameObject live = Object.Instantiate(pagePrefab, new GameObject("MasterRoot(Clone)").transform);
        crossword = live.GetComponentInChildren<CrosswordController>();
        // The buttons' persistent onClick calls, as the saved prefab holds them.
        foreach (WordButtonBehaviour button in live.GetComponentsInChildren<WordButtonBehaviour>())
            button.GetComponent<Button>().onClick.AddListener(button.OnClick);
        ExternalModuleComponent module = live.GetComponentInChildren<ExternalModuleComponent>();
        foreach (string ev in new[] { CrosswordController.evGameWon, CrosswordController.evGameLost })
        {
            string name = ev;
            module.eventsList[ev] += (s, e) => raised.Add(name);
        }
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Frames(1);
    }

    // A short press on each key of the crossword's keyboard.
    void Type(string letters)
    {
        foreach (char c in letters)
        {
            KeyboardButtonBehaviour key = crossword.keyboard.Find("Key" + c).GetComponent<KeyboardButtonBehaviour>();
            key.onPress();
            Frames(1);
            key.onRelease();
            Frames(1);
        }
    }

    static string Shown(Word word)
    {
        return string.Concat(word.wordLetters.Select(l => l.GetComponentInChildren<Text>().text));
    }

    static void Click(GameObject go)
    {
        ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    static GameObject Ui(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }
}
