/*
 * List<string> helpers for joining into log text and lowercasing items in place, as QuizContent
 * uses to normalize filter tags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

public static class MyExtensions
{
    public static string AllToString(this List<string> list, string separator = " - ")
    {
        System.Text.StringBuilder str = new System.Text.StringBuilder();
        foreach (string s in list)
        {
            // The separator follows every item, so ["a","b"] gives "a - b - ".
            str.Append(s + separator);
        }
        return str.ToString();
    }

    public static void AllValuesToLower(this List<string> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            list[i] = list[i].ToLower();
        }
    }
}
