/*
 * Lets a page override its navigation modes on Start. Default leaves the page behaviour untouched,
 * None forces the swipe mode and both flick modes to None, and Overwrite passes the inspector-set
 * modes through SetNavigationModes.
 */
using System.Collections.Generic;

using UnityEngine;

public class PagePropertiesBehaviour : MonoBehaviour
{
    public enum PageTouchOverwrite {Default, None, Overwrite}

    public PageTouchOverwrite pageTouchOverwrite = PageTouchOverwrite.Default;
    public MasterData.NavigationSwipeEnum pageSwipeMode;
    public MasterData.NavigationFlickEnum pageFlickOneFinger;
    public MasterData.NavigationFlickEnum pageFlickTwoFinger;

    public List<RegisterData> pageRegisterData = new List<RegisterData>();

    // Use this for initialization
    void Start()
    {
        if (pageTouchOverwrite == PageTouchOverwrite.Default) return;
        // GetComponentInChildren also searches this GameObject itself; with no page behaviour
        // found, nothing is applied.
        PageMovementBehaviour page = GetComponentInChildren<PageMovementBehaviour>();
        if(page == null)return;
        
        if (pageTouchOverwrite == PageTouchOverwrite.None)
        {
            pageSwipeMode = MasterData.NavigationSwipeEnum.None;
            pageFlickOneFinger = MasterData.NavigationFlickEnum.None;
            pageFlickTwoFinger = MasterData.NavigationFlickEnum.None;
        }    

        page.SetNavigationModes(pageSwipeMode, pageFlickOneFinger, pageFlickTwoFinger);
    }
}
