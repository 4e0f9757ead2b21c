/*
 * Defines the LAST, NEXT, OPENFILE and PREV functions for ExpressionEvaluator; the string each
 * Execute returns replaces the whole {{NAME[...]}} call in the text. LAST, NEXT and PREV pick a
 * navigation value from AppController by their first argument, matched without regard to case; an
 * unknown argument is logged and gives "<ERROR>", and a call with no arguments gives null, which
 * String.Replace in Evaluate treats as empty, so the call is removed. OPENFILE opens its argument
 * with Application.OpenURL and returns an empty string.
 */
using System;
using System.Linq;

public class LastContentLangFunction : LangFunction
{
    private readonly string name = "LAST";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("LAST LangFunction called with not enough arguments");
            return null;
        }

        // Arguments arrive with spaces already stripped by GetInfo, so {{LAST[ Chapter ]}} selects
        // "chapter".
        string arg = args[0].ToLower();

        switch (arg)
        {
            case "notebook":
                return AppController.LastPackage.data.prefix;

            case "subject":
                return AppController.LastSubject.Prefix;

            case "front":
                int i = AppController.LastFront;
                return i.ToString();

            case "chapter":
                int t = AppController.LastChapter.data.chapter.Id;
                return t.ToString();

            case "lesson":
                return AppController.LastLesson.Unit;
        }

        UnifyDebugger.LogError("LAST LangFunction received unsupported argument: " + arg);

        return "<ERROR>";
    }
}

public class NextContentLangFunction : LangFunction
{
    private readonly string name = "NEXT";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("NEXT LangFunction called with not enough arguments");
            return null;
        }

        string arg = args[0].ToLower();

        switch (arg)
        {
            // NEXT and PREV have no notebook or subject value and return "<ERROR>" for these
            // without logging.
            case "notebook":
                return "<ERROR>";

            case "subject":
                return "<ERROR>";

            case "front":
                // Plain arithmetic on the current front: front 3 gives "4" here and "2" in PREV.
                int i = AppController.CurrentFront + 1;
                return i.ToString();

            case "chapter":
                // On the last chapter there is no next chapter, so this returns "<ERROR>" like
                // the translator.
                var nextChapter = AppController.CurrentChapter.data.chapter.GetNextChapter();
                if (nextChapter == null)
                    return "<ERROR>";
                int t = nextChapter.Id;
                return t.ToString();

            // Unlike chapter, the lesson case returns the lesson's Unit text rather than a numeric
            // id.
            case "lesson":
                var nextLesson = AppController.CurrentLesson.GetNextLesson();
                return nextLesson != null ? nextLesson.Unit : "<ERROR>";
        }

        UnifyDebugger.LogError("NEXT LangFunction received unsupported argument: " + arg);

        return "<ERROR>";
    }
}

public class OpenFileLangFunction : LangFunction
{
    /// <summary>
    /// Name of the function
    /// </summary>
    private readonly string name = "OPENFILE";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("OPENFILE LangFunction called with not enough arguments");
            return null;
        }

        // Only the first argument is used; GetInfo splits arguments on commas and removes spaces,
        // so a URL containing a comma is cut at it.
        string arg = args.First();

        UnityEngine.Application.OpenURL(arg);

        // An empty string makes the call vanish from the evaluated text.
        return string.Empty;
    }
}

public class PrevContentLangFunction : LangFunction
{
    private readonly string name = "PREV";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("PREV LangFunction called with not enough arguments");
            return null;
        }

        string arg = args[0].ToLower();

        switch (arg)
        {
            case "notebook":
                return "<ERROR>";

            case "subject":
                return "<ERROR>";

            case "front":
                int i = AppController.CurrentFront - 1;
                return i.ToString();

            case "chapter":
                var prevChapter = AppController.CurrentChapter.data.chapter.GetPrevChapter();
                // A null previous chapter gives "<ERROR>", mirroring NEXT.
                if (prevChapter == null)
                    return "<ERROR>";
                int t = prevChapter.Id;
                return t.ToString();

            case "lesson":
                var prevLesson = AppController.CurrentLesson.GetPreviousLesson();
                return prevLesson != null ? prevLesson.Unit : "<ERROR>";
        }

        UnifyDebugger.LogError("PREV LangFunction received unsupported argument: " + arg);

        return "<ERROR>";
    }
}
