/*
 * Turns delimited text rows into quiz records and picks among them. ReadQuizesContents or
 * ParseLine hands CsvParser output to InsertValues, which maps columns by position: tags,
 * difficulty, question, right-answer indices, then answers. The Filter overloads narrow a copy of
 * a list by difficulty, or by tag lists through CheckTagOR and CheckTagAND, and SelectRandom then
 * draws one entry. Imported tags are lowercased, and Filter lowercases filter tags, because the
 * tag checks match exactly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;

[System.Serializable]
public class QuizContent
{
    public List<string> tags = new List<string>();
    public QuizComponent.DifficultyLevel difficultyLevel;
    public string question = string.Empty;
    public List<int> rightAnswerIndices = new List<int>();
    public List<string> answers = new List<string>();

    /// <summary>
    /// Needs at least five values, else returns false; past that check it always returns true, even
    /// when numbers fail to parse. Values are trimmed in the caller's list, and indices and answers
    /// are appended to any existing lists.
    /// </summary>
    public bool InsertValues(List<string> values, bool debug = false)
    {

        if (values.Count <= 4)
        {
            if (debug) UnifyDebugger.Log("csv line has less than 4 columns valuescount=" + values.Count);
            return false;
        }

        for (int i = 0; i < values.Count; i++)
            values[i] = values[i].Trim();

        // Tags may be split by comma or hyphen; "Math-Easy" and "Math, Easy" give ["math","easy"].
        tags = values[0].Split(',', '-').ToList<string>();
        for (int i = 0; i < tags.Count; i++)
            tags[i] = tags[i].Trim().ToLower();

        int _difficult = 0;
        // On failure TryParse leaves 0, so an unreadable level becomes level 0; the cast does no
        // range check.
        if (!int.TryParse(values[1].ToString(), out _difficult))
        {
            if (debug) UnifyDebugger.Message("failed to parse difficult level value=" + values[1] + " Example: 0,1,2,3");
        }
        difficultyLevel = (QuizComponent.DifficultyLevel)_difficult;
        question = values[2];

        // Splits on several separators, and the empty pieces between two of them are dropped, so
        // "1, 3" yields "1" and "3".
        string[] rightAnswerStrings = values[3].Split(new char[] { ',', '/', '-', '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string s in rightAnswerStrings)
        {
            int rightAnswerIndex = 0;
            if (!int.TryParse(s, out rightAnswerIndex))
            {
                if (debug) UnifyDebugger.Log("failed to parse right answer=" + s);
            }
            // Unparseable entries still add 0, so "1, x" gives [1, 0].
            rightAnswerIndices.Add(rightAnswerIndex);
        }

        for (int i = 4; i < values.Count; i++)
        {
            //check if answer is not empty
            if (values[i] != string.Empty)
            {
                // Only empty columns are skipped; embedded newline sequences are removed from the
                // answers that are kept.
                string answer = values[i].Replace(System.Environment.NewLine, string.Empty);
                answers.Add(answer);
            }
        }
        if (rightAnswerIndices.Count == 0)
        {
            if (debug) UnifyDebugger.Log("0 right answer imported");
        }
        return true;
    }

    /// <summary>
    /// Joins tags with no separator: ["math","easy"] gives "matheasy".
    /// </summary>
    public string tagsStr
    {
        get
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string s in tags)
                sb.Append(s);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Untagged quizzes and an empty filter list both pass; otherwise one exact, case-sensitive
    /// match is enough.
    /// </summary>
    public bool CheckTagOR(List<string> tagListOR)
    {

        if (tags == null || tags.Count == 0)
        {
            return true;
        }

        bool found = tagListOR.Count <= 0 || tagListOR.Any(tagOR => tags.Contains(tagOR));
        if (!found) return false;

        return true;
    }

    /// <summary>
    /// Same as CheckTagOR, but every filter tag must be in tags.
    /// </summary>
    public bool CheckTagAND(List<string> tagListAND)
    {
        if (tags == null || tags.Count == 0)
        {
            return true;
        }

        bool found = tagListAND.Count <= 0 || tagListAND.All(tagAND => tags.Contains(tagAND));
        if (!found) return false;
        return true;
    }

    /// <summary>
    /// Only the first parsed record is used; null comes back when there is no record or fewer than
    /// five columns, and an InsertValues failure is only logged.
    /// </summary>
    public static QuizContent ParseLine(string line, char separator, char qualifier)
    {
        List<IList<string>> parsedLineList = CsvParser.Parse(line, separator, qualifier).ToList();
        List<string> values = new List<string>();
        if (parsedLineList.Count > 0)
        {
            values = parsedLineList[0].ToList<string>();
        }
        else
        {
            return null;
        }

        if (values.Count <= 4)
        {
            return null;
        }
        QuizContent _quiz = new QuizContent();
        if (!_quiz.InsertValues(values))
            UnifyDebugger.Log("failed to insert values=" + values.AllToString(" - "));

        return _quiz;
    }

    /// <summary>
    /// ignoredLines holds zero-based record indices, e.g. {0} skips a header row; rows that fail
    /// InsertValues or have an empty question are logged and dropped.
    /// </summary>
    public static List<QuizContent> ReadQuizesContents(TextAsset csvAsset, char separator, char qualifier, int[] ignoredLines = null)
    {
        IEnumerable<IList<string>> parsedLines = CsvParser.Parse(csvAsset.text, separator, qualifier);
        if (parsedLines == null)
        {
            UnifyDebugger.Log("failed to load csv Asset");
            return new List<QuizContent>();
        }
        List<IList<string>> parsedLinesList = parsedLines.ToList();

        List<QuizContent> foundQuizes = new List<QuizContent>();

        for (int i = 0; i < parsedLinesList.Count; i++)
        {
            if (ignoredLines != null && ignoredLines.Contains(i))
            {
                continue;
            }
            QuizContent q = new QuizContent();
            List<string> values = parsedLinesList[i].ToList<string>();
            if (!q.InsertValues(values))
            {
                UnifyDebugger.Log("line ignored=" + i + " caused some parse errors");
                continue;
            }
            // Compared after trimming, so a whitespace-only question is also dropped.
            if (q.question == string.Empty)
            {
                UnifyDebugger.Log("line ignored=" + i + " cause question text is empty");
                continue;
            }
            foundQuizes.Add(q);
        }
        return foundQuizes;
    }

    public static List<QuizContent> Filter(List<QuizContent> _quizes, QuizComponent.DifficultyLevel level)
    {
        // Works on a copy; the caller's list is left as is.
        List<QuizContent> temp = new List<QuizContent>(_quizes);

        int count = temp.RemoveAll(q => !(q.difficultyLevel == level));
        return temp;
    }

    public static List<QuizContent> Filter(List<QuizContent> _quizes, List<string> tagsORimport, List<string> tagsANDimport)
    {
        List<QuizContent> temp = new List<QuizContent>(_quizes);
        int count = 0;

        // Unlike the quiz list, the tag lists are changed in place: empty entries are removed and
        // values lowercased to match imported tags.
        tagsORimport.RemoveAll(s => { return string.IsNullOrEmpty(s); });
        tagsORimport.AllValuesToLower();
        count += temp.RemoveAll(q => !q.CheckTagOR(tagsORimport));

        tagsANDimport.RemoveAll(s => { return string.IsNullOrEmpty(s); });
        tagsANDimport.AllValuesToLower();
        // AND runs on what OR kept; count sums both removals for the log.
        count += temp.RemoveAll(q => !q.CheckTagAND(tagsANDimport));

        UnifyDebugger.Message("filtered=" + count);
        return temp;
    }

    public static QuizContent SelectRandom(List<QuizContent> quizes)
    {
        // An empty list yields a new blank QuizContent.
        if (quizes.Count < 1)
        {
            UnifyDebugger.Message("no quizes to select random");
            return new QuizContent();
        }
        // Reseeds Unity's global generator on every call, which also changes the sequence for
        // other code using UnityEngine.Random.
        UnityEngine.Random.seed = System.DateTime.Now.GetHashCode();
        // Integer Range excludes the maximum, so the index runs from 0 to Count-1.
        int randomIndex = UnityEngine.Random.Range(0, quizes.Count);
        return quizes[randomIndex];
    }
}
