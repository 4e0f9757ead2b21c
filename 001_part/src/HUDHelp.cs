/*
 * Shows and hides the help panel. Show activates it and scrolls to position 0. Show and Hide
 * return true only when visibility changes, while ToggleShowHide returns the new state.
 */
using UnityEngine;

public class HUDHelp : MonoBehaviour
{
    bool isShown;

    public bool Show()
    {
        if (!isShown)
        {
            gameObject.SetActive(true);
            scrollContainer.MoveTo(0);
            isShown = true;
            return true;
        }
        return false;
    }

    public bool Hide()
    {
        if (isShown)
        {
            gameObject.SetActive(false);
            isShown = false;
            return true;
        }
        return false;
    }

    public bool ToggleShowHide()
    {
        bool isOk = isShown ? Hide() : Show();
        return isShown;
    }

    SolnonexScrollableContainer scrollContainer
    {
        get
        {
            return GetComponent<SolnonexScrollableContainer>();
        }
    }
}
