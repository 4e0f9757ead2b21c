/*
 * Rewrites shortcut text into either an ExpressionEvaluator call or a resolved location path.
 * Input of the form protocol:argument becomes {{ALIAS[argument]}} when the protocol is A in any
 * case, and null for any other protocol. A path whose segments include *, +, - or . is resolved
 * against AppController's current location and the current package's description map; other input
 * is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class LangShortcutTranslator
{
    private static LangShortcutTranslator _instance;

    private readonly Regex shortcutRegex;
    private readonly Regex relativeLocationRegex;

    public static readonly string KeepSymbol = "*";
    public static readonly string NextSymbol = "+";
    public static readonly string PreviousSymbol = "-";
    public static readonly string CurrentSymbol = ".";

    public static LangShortcutTranslator instance
    {
        get
        {
            if (_instance == null)
                _instance = new LangShortcutTranslator();

            return _instance;
        }
    }

    public LangShortcutTranslator()
    {
        var options = RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture;

        string protocol =
            @"(?<protocol> [A-Za-z]+ [0-9A-Za-z]*) : \s* (?<arg> .+) \s*";

        shortcutRegex = new Regex(protocol, options);

        // A symbol only counts as a whole segment bounded by / or the string ends: "a/+/b" and "."
        // match, "a+b" does not.
        string relative =
            @"(^|/) (\" + KeepSymbol + " | \\" + NextSymbol + " | \\" + PreviousSymbol + " | \\" + CurrentSymbol +
            ") (/|$)";
        relativeLocationRegex = new Regex(relative, options);
    }

    public bool IsProtocol(string input)
    {
        return shortcutRegex.IsMatch(input);
    }

    public bool HaveLocationSymbols(string input)
    {
        return relativeLocationRegex.IsMatch(input);
    }

    public string Translate(string input)
    {
        if (IsProtocol(input))
        {
            Match m = shortcutRegex.Match(input);

            string protocol = m.Groups["protocol"].Value.ToUpper();
            string argument = m.Groups["arg"].Value;

            switch (protocol)
            {
                case "A":
                    return "{{ALIAS[" + argument + "]}}";

                default:
                    UnifyDebugger.LogError("Unrecognized protocol: '" + protocol + "'");

                    return null;
            }
        }

        if (HaveLocationSymbols(input))
        {
            return SymbolTranslate(input);
        }

        return input;
    }

    private string SymbolTranslate(string input)
    {
        HierarchyNode package = AppController.CurrentPackage;

        // Without an open package there is nothing to resolve against, so the result is empty.
        if (package == null)
            return string.Empty;

        NodeDescriptionMap packageDescriptionMap = package.description.packageDescriptionMap;

        int packageMaxDepth = packageDescriptionMap.GetMaxDepth();
        string relativeUrlTranslated = input;

        if (input.StartsWith(KeepSymbol))
        {
            //Remove any / in the middle of the URL being processed to get the deepness
            string[] notKeepArguments =
                input.Split('/').Where(s => s != KeepSymbol).ToArray();

            int notKeepCount = notKeepArguments.Count();
            int appliableCount = packageMaxDepth - notKeepCount;

            relativeUrlTranslated = string.Empty;

            for (int i = 0; i < appliableCount; i++)
                relativeUrlTranslated += GetRelativeURLElementForIndex(packageDescriptionMap, i) + "/";

            for (int i = 0; i < notKeepCount; i++)
                relativeUrlTranslated += notKeepArguments[i] + "/";

            if (relativeUrlTranslated.EndsWith("/"))
                relativeUrlTranslated = relativeUrlTranslated.Remove(relativeUrlTranslated.Length - 1);
        }

        if (!HaveLocationSymbols(relativeUrlTranslated))
        {
            return relativeUrlTranslated;
        }

        string finalTranslate = string.Empty;

        string[] elements = relativeUrlTranslated.Split('/');

        // The segment position i is passed on as the depth, so "+" at position 3 asks for the next
        // node of whatever type depth 4 has in the package map.
        for (int i = 0; i < elements.Length; i++)
        {
            // A * that did not lead the input matches none of the branches below and is dropped
            // from the result.
            if (!HaveLocationSymbols(elements[i]))
            {
                finalTranslate += elements[i] + '/';
            }
            else if (elements[i] == NextSymbol)
            {
                finalTranslate += GetRelativeURLElementForIndex(packageDescriptionMap, i, 1) + "/";
            }
            else if (elements[i] == PreviousSymbol)
            {
                finalTranslate += GetRelativeURLElementForIndex(packageDescriptionMap, i, -1) + "/";
            }
            else if (elements[i] == CurrentSymbol)
            {
                finalTranslate += GetRelativeURLElementForIndex(packageDescriptionMap, i, 0) + "/";
            }
        }

        if (finalTranslate.EndsWith("/"))
            finalTranslate = finalTranslate.Remove(finalTranslate.Length - 1);

        return finalTranslate;
    }

    private string GetRelativeURLElementForIndex(NodeDescriptionMap packageDescriptionMap, int index, int relative = 0)
    {
        // Turns the zero-based segment position into the one-based depth the description maps use;
        // the current location is indexed with index - 1 to match.
        index++;

        int minPackageIndex = packageDescriptionMap.GetMinDepth();
        HierarchyNodeDescription.NodeType nodeType;

        // Depths below the package's minimum belong to the app map: only the current segment
        // (relative 0) can be given there, any step gives "<ERROR>".
        if (index < minPackageIndex)
        {
            nodeType = HierarchyManager.instance.appDescriptionMap.Get(index).type;

            if (relative == 0)
                return AppController.CurrentLocation.Split('/')[index - 1];

            return "<ERROR>";
        }

        nodeType = packageDescriptionMap.Get(index).type;

        if (relative == 0)
            return AppController.CurrentLocation.Split('/')[index - 1];

        Chapter current;
        Chapter chapterAux;

        Lesson lesson;
        Lesson lessonAux;

        // Chapter steps return the chapter node's prefix and content steps the lesson's Unit; -1
        // steps back and any other non-zero value forward, and other node types give "<ERROR>".
        switch (nodeType)
        {
            case HierarchyNodeDescription.NodeType.Chapter:
                current = AppController.CurrentChapter.data.chapter;

                chapterAux = null;

                if (relative == -1)
                    chapterAux = current.GetPrevChapter();
                else
                    chapterAux = current.GetNextChapter();

                if (chapterAux == null) return "<ERROR>";

                return chapterAux.chapterNode.data.prefix;

            case HierarchyNodeDescription.NodeType.Content:

                lesson = AppController.CurrentLesson;

                lessonAux = null;

                if (relative == -1)
                    lessonAux = lesson.GetPreviousLesson();
                else
                    lessonAux = lesson.GetNextLesson();

                if (lessonAux == null) return "<ERROR>";

                return lessonAux.Unit;

            default:
                return "<ERROR>";
        }
    }
}
