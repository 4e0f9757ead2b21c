/*
 * Counts wrong presses and unlocks rightButton's touchability at four; ResetCount locks it again.
 */
using UnityEngine;

public class MapBHV : MonoBehaviour {

    public UIButtonComponent rightButton;

    private int count;

    public void WrongButton()
    {
        // The cap keeps count at most four.
        if(count < 4)
        {
            count++;
        }

        if (count >= 4)
            rightButton.SetTouchability(true);
    }

    public void ResetCount ()
    {
        count = 0;
        rightButton.SetTouchability(false);
    }
}
