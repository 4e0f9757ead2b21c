/*
 * Holds one crossword cell's player letter and answer letter. While unlocked, setting userLetter
 * shows the value upper-cased in the child Text. Once locked, the value is dropped, and any value
 * other than the answer or a single space shakes the cell sideways by half its width for 0.7
 * seconds through iTween. Lock only takes effect when the letters already match, and isCorrect
 * compares the strings exactly, so case matters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[System.Serializable]
public class LetterField : MonoBehaviour
{
    public GameObject BGobject;
    public Sprite NormalLetter;

    public string _userLetter;
    public string userLetter
    {
        get
        {
            return _userLetter;
        }
        set
        {
            if (!locked)
            {
                _userLetter = value;
                GetComponentInChildren<Text>().text = value.ToUpper();
            }
            else
            {
                if (value != _answerLetter && value != " ")
                {
                    Vector3 horizontalShake = new Vector3(this.GetComponent<RectTransform>().rect.width / 2, 0f, 0f);
                    
                    Hashtable args = new Hashtable();
                    args.Add("x", horizontalShake.x);
                    args.Add("y", horizontalShake.y);
                    args.Add("time", .7f);
                    args.Add("islocal", true);
                    iTween.ShakePosition(gameObject, args);
                }
            }
        }
    }

    public string _answerLetter;

    public string answerLetter
    {
        get
        {
            return _answerLetter;
        }
        set
        {
            _answerLetter = value;
        }
    }

    public bool locked = false;

    [SerializeField]
    public int hWord, vWord;
    
    public bool isCorrect()
    {
        return (_userLetter == _answerLetter);
    }

    public void Lock()
    {
        if (isCorrect())
        {
            locked = true;
        }
    }
    
    public bool isLocked()
    {
        return locked;
    }
}
