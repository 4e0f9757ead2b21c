/*
 * Holds the crossword's horizontal and vertical word lists. AddWord and UpdateWord check each new
 * or changed word against the grid bounds and against the other words. The tile sprite, colors and
 * fonts are pushed to the CrosswordContainer. UpdateCrossword rebuilds everything: it destroys the
 * container's and hint list's children, resets every word, hands both lists to the container by
 * reference and asks it to ValidateAndGenerate. After that call the controller and container share
 * the same List objects, so later list edits are seen by both. The host reaches the module through
 * the BaseExternalModule overrides and receives the game-over events named in GetEvents.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine.UI;

// RIBook External Modules can inherit from the BaseExternalModule class, and they will be instantiated entirely from RI Book
public class CrosswordController : BaseExternalModule
{

    /// <summary>
    /// Results of AddWord and UpdateWord; INSERTED means the change was applied, and every other
    /// value is returned before either word list is touched.
    /// </summary>
    public enum AddWordReturns { MISSINGREQUIRED, WORDEXISTS, NUMBEREXISTS, POSITIONCONFLICT, SIZEOVERFLOW, INSERTED, INVALIDPOSITION};


    // Prefabs and drawn stuff
    private Canvas _myCanvas;
    /// <summary>
    /// Looks up the Canvas on this GameObject on first use and caches it; rectSize, SetVisible and
    /// OnInstantiate all go through it.
    /// </summary>
    private Canvas myCanvas
    {
        get
        {
            if (_myCanvas == null)
            {
                _myCanvas = this.GetComponent<Canvas>();
            }
            return _myCanvas;
        }
    }

    /// <summary>
    /// Target of the styling setters below and of UpdateCrossword; most setters call into it at
    /// once, so it must be assigned before they run.
    /// </summary>
    public CrosswordContainer myContainer;
    /// <summary>
    /// Parent of the hint buttons; AdjustHintButtons stacks its direct children and UpdateCrossword
    /// destroys them, and each child needs a child named Text for hintFont and AdjustHintButtons.
    /// </summary>
    public Transform hintList;
    public Image CWbackground;
    public Sprite _tileBackground;
	public Image KBbackground;
    public Image hintListButton;
    public Image zoomButton;
    /// <summary>
    /// Each direct child must hold a Text somewhere beneath it, because the keyFont setter writes
    /// to one Text per child.
    /// </summary>
    public Transform keyboard;
    public Text hintText;
    public RectTransform hintScrollPanel;

    [HideInInspector, SerializeField]
    private Font _crosswordFont;

    [HideInInspector]
    public bool hWordFold = false;
    [HideInInspector]
    public bool vWordFold = false;
    [HideInInspector]
    public bool textFold = false;
    [HideInInspector]
    public bool posFold = false;
    [HideInInspector]
    public bool colorFold = false;
    [HideInInspector]
    public bool fontFold = false;
    [HideInInspector]
    public bool sizeFold = false;

    // Non-Exposed fields
    [SerializeField, HideInInspector]
    private List<Word> _hWords;
    [SerializeField, HideInInspector]
    private List<Word> _vWords;
    /// <summary>
    /// Grid width (x) and height (y) in tiles, 10 by 10 unless changed; the bounds checks compare
    /// word positions against these floats, while UpdateCrossword floors them to whole tile counts
    /// for the container.
    /// </summary>
    public Vector2 _gridSize = new Vector2(10, 10);
    [SerializeField, HideInInspector]
    private Color _firstLetterColor = new Color(1, 1, 1, 1);
    [SerializeField, HideInInspector]
    private Color _selectedWordColor = new Color(1, 1, 1, 1);
    [SerializeField, HideInInspector]
    private Color _selectedFirstLetterColor = new Color(1, 1, 1, 1);
    [SerializeField, HideInInspector]
    private Color _selectedLetterColor = new Color(1, 1, 1, 1);

    // Returns the lists of words
    public List<Word> hWords
    {
        // Created on first read, so this getter never returns null, even after nothing was
        // serialized or null was assigned.
        get
        {
            if (_hWords == null)
            {
                _hWords = new List<Word>();
            }
            return _hWords;
        }
        set
        {
            _hWords = value;
        }
    }
    public List<Word> vWords
    {
        get
        {
            if (_vWords == null)
            {
                _vWords = new List<Word>();
            }
            return _vWords;
        }
        set
        {
            _vWords = value;
        }
    }

    // Size of each letter tile
    public float tileSize
    {
        get
        {
            return myContainer.tileSize;
        }
        set
        {
            // Zero or negative sizes are ignored and the container keeps its current tile size.
            if (value > 0f)
            {
                myContainer.tileSize = value;
            }
        }
    }

    // Background of the crossword editor, set to null to be transparent
    public Sprite CWbackgroundSprite
    {
        get
        {
            return CWbackground.sprite;
        }
        set
        {
            // An Image with no sprite draws a plain rectangle in its color, so alpha 0 hides the
            // background; any sprite restores full opacity.
            if (value == null)
            {
                CWbackground.color = new Color(1, 1, 1, 0);
            }
            else
            {
                CWbackground.color = new Color(1, 1, 1, 1);
            }
            CWbackground.sprite = value;
        }
    }

    // Normal tile background sprite
    public Sprite tileBackground
    {
        get
        {
            return _tileBackground;
        }
        set
        {
            _tileBackground = value;
            // Pushed straight to the container so existing tiles change without regenerating the
            // crossword.
            myContainer.UpdateTileSprite(_tileBackground);
        }
    }
    
    // Letter colors
    [SerializeField, HideInInspector]
    private Color _defaultFontColor = new Color (0, 0, 0, 1);
    [HideInInspector, SerializeField]
    private Color _wrongFontColor = Color.red;
    [SerializeField]
    private Color _rightFontColor = Color.green;
    public Color defaultFontColor
    {
        get
        {
            return _defaultFontColor;
        }
        set
        {
            _defaultFontColor = value;
            myContainer.UpdateDefaultColor(_defaultFontColor);
        }
    }
    public Color wrongFontColor
    {
        get
        {
            return _wrongFontColor;
        }
        set
        {
            _wrongFontColor = value;
            myContainer.UpdateWrongLetterColor(_wrongFontColor);
        }
    }
    public Color rightFontColor
    {
        get
        {
            return _rightFontColor;
        }
        set
        {
            _rightFontColor = value;
            myContainer.UpdateRightLetterColor(_rightFontColor);
        }
    }

    // Font of letters in crossword
    public Font crosswordFont  
    {
        get
        {
            return _crosswordFont;
        }
        set
        {
            // Only stored here; Start copies it onto the letter texts of the container's tiles.
            _crosswordFont = value;
        }
    }

    // Font of letters in keyboard
    public Font keyFont       
    {
        get
        {
            // Reports the font of the first Text found under the keyboard; the setter gives every
            // key the same font, so after a set any key would match.
            return keyboard.GetComponentInChildren<Text>().font;
        }
        set
        {
            foreach (Transform child in keyboard)
            {
                child.GetComponentInChildren<Text>().font = value;
            }
        }
    }

    // Font of hints list
    public Font hintFont     
    {
        get
        {
            return hintText.font;
        }
        set
        {
            // Updates both the standalone hint text and the Text child of each hint button.
            hintText.font = value;
            foreach(Transform child in hintList)
            {
                child.transform.FindChild("Text").GetComponent<Text>().font = value;
            }
        }
    }
    
    // Color for selcted word in editor
    public Color selectedWordColor
    {
        get
        {
            return _selectedWordColor;
        }
        set
        {
            _selectedWordColor = value;
            myContainer.UpdateSelectedColor(_selectedWordColor);
        }
    }

    // Color for first letter of the selected word
    public Color selectedFirstLetterColor
    {
        get
        {
            return _selectedFirstLetterColor;
        }
        set
        {
            _selectedFirstLetterColor = value;
            myContainer.UpdateSelectedFirstColor(_selectedFirstLetterColor);
        }
    }

    // Normal color for the first letter of all the words
    public Color firstLetterColor
    {
        get
        {
            return _firstLetterColor;
        }
        set
        {
            _firstLetterColor = value;
            myContainer.UpdateFirstColor(_firstLetterColor);
        }
    }

    // Normal color for the letters in editor
    public Color selectedLetterColor
    {
        get
        {
            return _selectedLetterColor;
        }
        set
        {
            _selectedLetterColor = value;
            myContainer.UpdateEditingColor(_selectedLetterColor);
        }
    }

    // Background of the keyboard wizard, set to null to be transparent
    public Sprite KBbackgroundSprite
    {
        get
        {
            return KBbackground.sprite;
        }
        set
        {
            if (value == null)
            {
                KBbackground.color = new Color(1, 1, 1, 0);
            }
            else
            {
                KBbackground.color = new Color(1, 1, 1, 1);
            }
            KBbackground.sprite = value;
        }
    }
    
    // Property to set all sprites on zoom buttons
    public Sprite ZoomInButtonUnpressedSprite
    {
        get
        {
            return zoomButton.sprite;
        }
        set
        {
            zoomButton.sprite = value;
            zoomButton.GetComponent<ZoomButtonBehaviour>().plusSprite = value;
        }
    }
    public Sprite ZoomInButtonPressedSprite
    {
        get
        {
            return zoomButton.GetComponent<ZoomButtonBehaviour>().pressedPlusSprite;
        }
        set
        {
            zoomButton.GetComponent<ZoomButtonBehaviour>().pressedPlusSprite = value;
        }
    }
    public Sprite ZoomOutButtonUnpressedSprite
    {
        get
        {
            return zoomButton.GetComponent<ZoomButtonBehaviour>().minusSprite;
        }
        set
        {
            zoomButton.GetComponent<ZoomButtonBehaviour>().minusSprite = value;
        }
    }
    public Sprite ZoomOutButtonPressedSprite
    {
        get
        {
            return zoomButton.GetComponent<ZoomButtonBehaviour>().pressedMinusSprite;
        }
        set
        {
            zoomButton.GetComponent<ZoomButtonBehaviour>().pressedMinusSprite = value;
        }
    }

    // Method used by editor to add and validate new words
    public AddWordReturns AddWord(Word w)
    {
        // Check if all required fields are filled
        if ((string.IsNullOrEmpty(w.name)) || (string.IsNullOrEmpty(w.hint)))
        {
            // This check runs first so the Length checks below can rely on a non-null name.
            return AddWordReturns.MISSINGREQUIRED;
        }

        // Check if name already exists
        if ((hWords.FirstOrDefault(n => n.name == w.name) != null) || (vWords.FirstOrDefault(n => n.name == w.name) != null))
        {
            // Names must be unique across both directions, so one word cannot appear both across
            // and down.
            return AddWordReturns.WORDEXISTS;
        }

        // Check if position is invalid
        if ((w.x >= gridSize.x) || (w.x < 0) || (w.y >= gridSize.y) || (w.y < 0))
        {
            return AddWordReturns.INVALIDPOSITION;
        }

        // Check if we're overflowing crossword
        if (w.dir == Word.DIRECTIONS.RIGHT)
        {
            // Example: in a 10-wide grid, a five-letter RIGHT word at x=5 ends in column 9 and
            // fits (5+5=10, not above 10), but at x=6 it would need column 10 and is rejected.
            if (w.x + w.name.Length > gridSize.x)
            {
                return AddWordReturns.SIZEOVERFLOW;
            }
        }
        // Same test on the vertical axis; directions other than RIGHT and DOWN get no length check
        // here.
        if (w.dir == Word.DIRECTIONS.DOWN)
        {
            if (w.y + w.name.Length > gridSize.y)
            {
                return AddWordReturns.SIZEOVERFLOW;
            }
        }

        // Check if number already exists in the same direction
        if (w.dir == Word.DIRECTIONS.RIGHT || w.dir == Word.DIRECTIONS.LEFT) // For h Words
        {
            // Numbers need only be unique within one direction group, so across 3 and down 3 can
            // coexist; LEFT words also go to the horizontal list.
            if (hWords.FirstOrDefault(n => n.number == w.number) != null)
            {
                return AddWordReturns.NUMBEREXISTS;
            }
            hWords.Add(w);
        }
        else // For V words
        {
            // Every direction other than RIGHT and LEFT lands in the vertical list.
            if (vWords.FirstOrDefault(n => n.number == w.number) != null)
            {
                return AddWordReturns.NUMBEREXISTS;
            }
            vWords.Add(w);
        }


        return AddWordReturns.INSERTED;
    }

    // Used by editor to remove words easily
    public void RemoveWord(Word w)
    {
        // Picks the list by direction the same way AddWord does; List.Remove removes only the
        // first matching entry and does nothing if there is none.
        if (w.dir == Word.DIRECTIONS.RIGHT || w.dir == Word.DIRECTIONS.LEFT)
        {
            hWords.Remove(w);
        }
        else
        {
            vWords.Remove(w);
        }
    }
    
    // Used by editor to update words in crossword
    public AddWordReturns UpdateWord(Word prev, Word updated, int i)
    {
        // Lazily filtered view of the word's own list without prev; each FirstOrDefault below
        // enumerates it again.
        IEnumerable<Word> temp;
        // Validation uses the new position and name but prev's direction, because the direction is
        // never copied from updated.
        if ((updated.x >= gridSize.x) || (updated.x < 0) || (updated.y >= gridSize.y) || (updated.y < 0))
        {
            return AddWordReturns.INVALIDPOSITION;
        }
        if (prev.dir == Word.DIRECTIONS.RIGHT && updated.x + updated.name.Length > gridSize.x)
        {
            return AddWordReturns.SIZEOVERFLOW;
        }
        if (prev.dir == Word.DIRECTIONS.DOWN && updated.y + updated.name.Length > gridSize.y)
        {
            return AddWordReturns.SIZEOVERFLOW;
        }
        if (prev.dir == Word.DIRECTIONS.RIGHT || prev.dir == Word.DIRECTIONS.LEFT)
        {
            // Excluding prev lets a word keep its own name and number while its other fields
            // change.
            temp = hWords.Where(n => !(n == prev));
            if (temp.FirstOrDefault(n => n.name == updated.name) != null)
            {
                return AddWordReturns.WORDEXISTS;
            }
            if (temp.FirstOrDefault(n => n.number == updated.number) != null)
            {
                return AddWordReturns.NUMBEREXISTS;
            }
            // The existing Word object is edited in place rather than replaced, so every holder of
            // that reference sees the new values, including the container once UpdateCrossword has
            // shared the list.
            int findPrev = hWords.IndexOf(prev);
            hWords[findPrev].name = updated.name;
            hWords[findPrev].number = updated.number;
            hWords[findPrev].x = updated.x;
            hWords[findPrev].y = updated.y;
            hWords[findPrev].hint = updated.hint;
        }
        else
        {
            temp = vWords.Where(n => !(n == prev));
            if (temp.FirstOrDefault(n => n.name == updated.name) != null)
            {
                return AddWordReturns.WORDEXISTS;
            }
            if (temp.FirstOrDefault(n => n.number == updated.number) != null)
            {
                return AddWordReturns.NUMBEREXISTS;
            }
            int findPrev = vWords.IndexOf(prev);
            vWords[findPrev].name = updated.name;
            vWords[findPrev].number = updated.number;
            vWords[findPrev].x = updated.x;
            vWords[findPrev].y = updated.y;
            vWords[findPrev].hint = updated.hint;
        }
        return AddWordReturns.INSERTED;
    }

    // Used to see if we have any kind of words. Have to be called before trying to generate
    public bool hasWords()
    {
        // True when at least one word exists in either direction.
        return (hWords.Count > 0 || vWords.Count > 0);
    }

    
    // Use to resize the hint list buttons
    public void AdjustHintButtons()
    {
        // hintCount serves as a running vertical offset: each button is placed at minus the
        // offset, made at least 32 units tall (or its text's preferred height), and then adds its
        // height plus a 2-unit gap. Example: texts of height 20 and 50 give a 32-unit button at 0
        // and a 50-unit button at -34, and the list ends 84 tall.
        myContainer.hintCount = 0;
        IEnumerator i;

        for (i = hintList.GetEnumerator(); i.MoveNext(); )
        {
            if (((Transform)i.Current).FindChild("Text").GetComponent<Text>().preferredHeight < 32)
            {
                ((Transform)i.Current).GetComponent<RectTransform>().sizeDelta = new Vector2(((Transform)i.Current).GetComponent<RectTransform>().sizeDelta.x, 32f);
            }
            else
            {
                ((Transform)i.Current).GetComponent<RectTransform>().sizeDelta = new Vector2(((Transform)i.Current).GetComponent<RectTransform>().sizeDelta.x, ((Transform)i.Current).FindChild("Text").GetComponent<Text>().preferredHeight);
            }
            // Grows the list to the bottom of the current button on every pass, so after the loop
            // it reaches exactly the last button, with no trailing gap.
            hintList.GetComponent<RectTransform>().sizeDelta = new Vector2(hintList.GetComponent<RectTransform>().sizeDelta.x, myContainer.hintCount + ((Transform)i.Current).GetComponent<RectTransform>().sizeDelta.y);
            ((Transform)i.Current).GetComponent<RectTransform>().localPosition = new Vector3(((Transform)i.Current).GetComponent<RectTransform>().localPosition.x, -myContainer.hintCount, ((Transform)i.Current).GetComponent<RectTransform>().localPosition.z);
            myContainer.hintCount += ((Transform)i.Current).GetComponent<RectTransform>().sizeDelta.y;
            myContainer.hintCount += 2;
        }

    }

    // Used to update the crossword after being called by editor
    public bool UpdateCrossword()
    {        
        // Children are gathered first and destroyed afterwards, so the Transform enumeration is
        // not altered while it runs.
        List<Transform> crosswordChildren = new List<Transform> ();
        foreach (Transform child in myContainer.transform)
        {
            crosswordChildren.Add(child);
        }
        foreach (Transform child in hintList)
        {
            crosswordChildren.Add(child);
        }
        foreach (Transform child in crosswordChildren)
        {
            // DestroyImmediate removes them now rather than at the end of the frame, so the
            // regenerated tiles and hint buttons are not mixed with the old ones.
            DestroyImmediate(child.gameObject);
        }
        
        foreach (Word w in hWords)
        {
            w.Reset();
        }
        foreach (Word w in vWords)
        {
            w.Reset();
        }
        
        // The hint offset restarts at zero so the rebuilt hint buttons stack from the top.
        myContainer.hintCount = 0;
        myContainer.ResetFirstLetters();

        List<Word> prevh = new List<Word>();
        foreach (Word w in myContainer.hWordList)
        {
            prevh.Add(new Word(w));
        }

        List<Word> prevv = new List<Word>();
        foreach (Word w in myContainer.vWordList)
        {
            prevv.Add(new Word(w));
        }

        // Assigned by reference, not copied: from here on AddWord, UpdateWord and RemoveWord edit
        // the very lists the container generates from.
        myContainer.hWordList = hWords;
        myContainer.vWordList = vWords;

        // Max values of grid
        myContainer.maxX = Mathf.FloorToInt(gridSize.x);
        myContainer.maxY = Mathf.FloorToInt(gridSize.y);
        
        myContainer.UpdateTileSprite(_tileBackground);
        myContainer.UpdateFirstColor(firstLetterColor);
        myContainer.UpdateEditingColor(selectedLetterColor);
        myContainer.UpdateSelectedColor(selectedWordColor);
        myContainer.UpdateSelectedFirstColor(selectedFirstLetterColor);

        // Returns whatever the container's validation reports; only success is logged.
        if (myContainer.ValidateAndGenerate())
        {
            UnifyDebugger.Log("Crossword sucessfully generated");
            return true;
        }
        
        return false;
    }

    // Used by editor to replicate messages from grids of letters to the editor
    public void ForwardHintButtonMessage(Word w)
    {
        // Receives the word that a hint button sends up with SendMessageUpwards and passes it to
        // the container.
        myContainer.WordHintPressed(w);
    }

    // Game events
    public static readonly string evGameWon = "Game Over, Player Won";
    /// <summary>
    /// These strings serve both as the names listed by GetEvents and as the values passed to
    /// RaiseEvent, so both uses must stay identical.
    /// </summary>
    public static readonly string evGameLost = "Game Over, Player Lost";

    public void GameOverWon()
    {
        RaiseEvent(evGameWon);
    }

    public void GameOverLost()
    {
        RaiseEvent(evGameLost);
    }

    public override Vector2 rectSize
    {
        get
        {
            // Size of the canvas's rendered pixel rectangle.
            return myCanvas.pixelRect.size;
        }
        set
        {
            // Resizes both axes around the current anchors and gives the BoxCollider the same
            // size; the Vector2 converts to a Vector3 with z = 0, so the collider has no depth.
            myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value.x);
            myCanvas.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value.y);
            myCanvas.GetComponent<BoxCollider>().size = value;
        }
    }


    public Vector2 gridSize
    {
        get
        {
            return _gridSize;
        }
        set
        {
            _gridSize = value;
        }
    }
    
    void Start()
    {
        // Applies crosswordFont to the Text under every grandchild of the container, then lays out
        // the hint buttons, so the tiles and hint list must already exist when Start runs.
        foreach (Transform child in myContainer.transform)
        {
            foreach (Transform childs in child)
            {
                childs.GetComponentInChildren<Text>().font = crosswordFont;
            }
        }

        AdjustHintButtons();
    }

    public override void OnInstantiate()
    {
        // Uses the scene's main camera as the canvas camera once the host has created the module.
        myCanvas.worldCamera = Camera.main;
    }

    public override void SetVisible(bool isVisible)
    {
        // Only the Canvas component is toggled; the GameObject and its scripts stay active.
        myCanvas.enabled = isVisible;
    }

    public override void SetTouchable(bool isTouchable)
    {
        

    }

    public override void GetEvents(out string[] eventNames)
    {
        // Lists the two event names this module can raise through GameOverWon and GameOverLost.
        eventNames = new string[] { evGameWon, evGameLost };
    }
    
}
