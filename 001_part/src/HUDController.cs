/*
 * Coordinates the HUD. It lazily finds its bar and window children, shows or hides the upper and
 * lower bars together, and switches between the map, search, favorites and help windows, with each
 * Show*Window method hiding the other three. The collider on this object serves as the bars-shown
 * flag: ShowBothUL enables it, HideEverything disables it, and ToggleShowHideBothUL reads it. A
 * press on this object's own button hides everything, and favorite calls go straight to the
 * favorites window.
 */
using UnityEngine;
using System.Linq;

public class HUDController : MonoBehaviour
{
    public GameObject background;
    private HUDUpperBar _upperBar;
    private HUDLowerBar _lowerBar;
    private HUDMap _mapWindow;
    private HUDSearch _searchWindow;
    private HUDFavorite _favoriteWindow;
    private HUDHelp _helpWindow;
    private bool isShownBothUL;
    public bool shouldFadeBackground = true;
    public float backgroundFadeLevel = 0.5f;
    public float backgroundFadeTime = 0.5f;

    public HUDUpperBar upperBar
    {
        get
        {
            // Searches children, including inactive ones, and caches the first match; Unity's null
            // check makes a destroyed cached component trigger a fresh search. The other getters
            // follow the same pattern.
            if (_upperBar == null)
            {
                _upperBar = gameObject.GetComponentsInChildren<HUDUpperBar>(true).FirstOrDefault();
            }
            return _upperBar;
        }
    }

    public HUDLowerBar lowerBar
    {
        get
        {
            if (_lowerBar == null)
            {
                _lowerBar = gameObject.GetComponentsInChildren<HUDLowerBar>(true).FirstOrDefault();
            }
            return _lowerBar;
        }
    }

    public HUDMap mapWindow
    {
        get
        {
            if (_mapWindow == null)
            {
                _mapWindow = gameObject.GetComponentsInChildren<HUDMap>(true).FirstOrDefault();
            }
            return _mapWindow;
        }
    }

    public HUDSearch searchWindow
    {
        get
        {
            if (_searchWindow == null)
            {
                _searchWindow = gameObject.GetComponentsInChildren<HUDSearch>(true).FirstOrDefault();
            }
            return _searchWindow;
        }
    }

    public HUDFavorite favoriteWindow
    {
        get
        {
            if (_favoriteWindow == null)
            {
                _favoriteWindow = gameObject.GetComponentsInChildren<HUDFavorite>(true).FirstOrDefault();
            }
            return _favoriteWindow;
        }
    }

    public HUDHelp helpWindow
    {
        get
        {
            if (_helpWindow == null)
            {
                _helpWindow = gameObject.GetComponentsInChildren<HUDHelp>(true).FirstOrDefault();
            }
            return _helpWindow;
        }
    }

    public void ShowBothUL()
    {
        upperBar.Show();
        lowerBar.Show();
        upperBar.RefreshButtons();
        // Enabling the collider marks the bars as shown for ToggleShowHideBothUL.
        GetComponent<Collider>().enabled = true;
        if (shouldFadeBackground)
        {
            iTween.FadeTo(background, backgroundFadeLevel, backgroundFadeTime);
        }
    }

    public void HideEverything()
    {
        upperBar.Hide();
        lowerBar.Hide();
        mapWindow.Hide();
        // Every upper bar flag is cleared before RefreshButtons runs; the favorites window has no
        // flag here.
        upperBar.isMapSelected = false;
        searchWindow.Hide();
        upperBar.isSearchSelected = false;
        favoriteWindow.Hide();
        helpWindow.Hide();
        upperBar.isHelpSelected = false;
        GetComponent<Collider>().enabled = false;
        upperBar.RefreshButtons();
        if (shouldFadeBackground)
        {
            iTween.FadeTo(background, 0f, backgroundFadeTime);
        }
    }

    /// <summary>
    /// Visibility is read from the collider's enabled state, so any other change to that collider
    /// also changes which branch runs.
    /// </summary>
    public void ToggleShowHideBothUL()
    {
        if (!GetComponent<Collider>().enabled)
        {
            ShowBothUL();
        }
        else
        {
            HideEverything();
        }
    }

    public void ShowMapWindow()
    {
        // Hides the lower bar and the other three windows, clearing their upper bar flags; the
        // map's own flag is left as it is. The other Show*Window methods follow the same steps.
        lowerBar.Hide();
        searchWindow.Hide();
        upperBar.isSearchSelected = false;
        favoriteWindow.Hide();
        helpWindow.Hide();
        upperBar.isHelpSelected = false;
        mapWindow.Show();
        upperBar.RefreshButtons();
    }

    public void HideMapWindow()
    {
        // Restores the lower bar but leaves the upper bar flags untouched; the other Hide*Window
        // methods match.
        lowerBar.Show();
        mapWindow.Hide();
    }

    public void ShowSearchWindow()
    {
        lowerBar.Hide();
        mapWindow.Hide();
        upperBar.isMapSelected = false;
        favoriteWindow.Hide();
        helpWindow.Hide();
        upperBar.isHelpSelected = false;
        searchWindow.Show();
        upperBar.RefreshButtons();
    }

    public void HideSearchWindow()
    {
        lowerBar.Show();
        searchWindow.Hide();
    }

    public void ShowFavoriteWindow()
    {
        lowerBar.Hide();
        searchWindow.Hide();
        upperBar.isSearchSelected = false;
        mapWindow.Hide();
        upperBar.isMapSelected = false;
        helpWindow.Hide();
        upperBar.isHelpSelected = false;
        favoriteWindow.Show();
        upperBar.RefreshButtons();
    }

    public void HideFavoriteWindow()
    {
        lowerBar.Show();
        favoriteWindow.Hide();
    }

    public void AddToFavorites()
    {
        favoriteWindow.AddToFavorites();
    }

    public void RemoveFromFavorites(string location)
    {
        favoriteWindow.RemoveFromFavorites(location);
    }

    public bool IsInFavorites(string location)
    {
        SingleFavorite singleFavorite;
        // Only the bool is returned; the found entry is discarded.
        return favoriteWindow.IsInFavorites(location, out singleFavorite);
    }

    public void ShowHelpWindow()
    {
        lowerBar.Hide();
        searchWindow.Hide();
        upperBar.isSearchSelected = false;
        mapWindow.Hide();
        upperBar.isMapSelected = false;
        favoriteWindow.Hide();
        helpWindow.Show();
        upperBar.RefreshButtons();
    }

    public void HideHelpWindow()
    {
        lowerBar.Show();
        helpWindow.Hide();
    }

    void Awake()
    {
        // Starts hidden: the collider is off and the background alpha is set to 0 with no
        // duration.
        GetComponent<Collider>().enabled = false;
        iTween.FadeUpdate(background, 0f, 0f);
        // Only the upper bar, lower bar and map window receive this back reference.
        upperBar.controllerHUD = this;
        lowerBar.controllerHUD = this;
        mapWindow.controllerHUD = this;
    }

    void Start()
    {
        gameObject.GetComponent<SolnonexButtonBase>().Activate += OnBackgroundPress;
    }

    void OnBackgroundPress(object sender, System.EventArgs e)
    {
        HideEverything();
    }
}
