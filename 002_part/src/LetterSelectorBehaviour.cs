/*
 * Shows a pop-up of up to four letter panels and tracks which one is chosen.
 * setStringArrayAsLetters hides all four panels, shows one per entry holding that entry's first
 * character, and highlights the first. moveBy shifts the highlight and clamps it into range: with
 * three letters, moving from 1 by +5 stops at 2, and by -4 stops at 0. getSelectedLetter returns
 * the highlighted panel's character.
 */
using UnityEngine;

public class LetterSelectorBehaviour : MonoBehaviour {

    public Color selectedColor;
    public Color unselectedColor;
    public GameObject[] letterPanels = new GameObject[4];
    private char[] currentLetters;
    private int selected;
    
    public void setStringArrayAsLetters(string[] letterList)
    {
        currentLetters = new char[letterList.Length];
        letterPanels[0].SetActive(false);
        letterPanels[1].SetActive(false);
        letterPanels[2].SetActive(false);
        letterPanels[3].SetActive(false);
        for (int i = 0; i < letterList.Length; i++)
        {
            currentLetters[i] = letterList[i].ToCharArray()[0];
            letterPanels[i].SetActive(true);
            letterPanels[i].GetComponentInChildren<UnityEngine.UI.Text>().text = letterList[i];
            letterPanels[i].GetComponent<UnityEngine.UI.Image>().color = unselectedColor;
        }
        selected = 0;
        letterPanels[0].GetComponent<UnityEngine.UI.Image>().color = selectedColor;
        
    }
    
    public char getSelectedLetter()
    {
        return currentLetters[selected];
    }

    public void moveBy(int amount)
    {
        letterPanels[selected].GetComponent<UnityEngine.UI.Image>().color = unselectedColor;
        selected += amount;
        if (selected < 0)
        {
            selected = 0;
        }
        if (selected >= currentLetters.Length)
        {
            selected = currentLetters.Length-1;
        }
        letterPanels[selected].GetComponent<UnityEngine.UI.Image>().color = selectedColor;
    }
}
