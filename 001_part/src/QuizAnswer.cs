/*
 * Holds one answer's state along with its UI Text and Toggle; answerText reads and writes the Text
 * component directly, so myText must be assigned before use.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[System.Serializable]
public class QuizAnswer
{
    public string id = null;
    public bool isCorrect = false;
    public bool isSelected = false;
    public bool isAnswered = false;
    public Text myText = null;
    public Toggle myToggle = null;

    public int answerVersion;

    public string answerText
    {
        get
        {
            return myText.text;
        }
        set
        {
            myText.text = value;
        }
    }
}
