/*
 * Lays out a vertical accordion whose items are chained through previous and next, with parent
 * marking the item a nested entry hangs under. The head item (no previous) runs Init down the
 * chain on Start, and then every frame runs UpdateStatus, which walks the chain placing each item
 * below the last visible one and hiding items whose parent is closed. Tapping an item that is not
 * an option item toggles it, and with onlyOneOpenAtTime opening one closes the rest of the chain
 * except its own ancestors.
 */
using UnityEngine;

public class SolnonexAcordeonList : MonoBehaviour {

    public bool isThisOptionItem;
    public SolnonexAcordeonList parent;
    public SolnonexAcordeonList previous;
    public SolnonexAcordeonList next;
    public Vector2 size = Vector2.zero;
    public bool onlyOneOpenAtTime = true;
    public bool startClosed;
    public float identation;

    public bool isOpened;
    public bool isShowed;
    Vector3 m_offset;


    /// <summary>
    /// Only flips isOpened and returns the new state; positions follow on the head's next Update,
    /// which rereads isOpened along the chain.
    /// </summary>
    public bool ToggleOpenClose()
    {
        isOpened = !isOpened;
        if (isOpened && onlyOneOpenAtTime)
        {
            HideOthers();
        }
        return isOpened;
    }

    // Use this for initialization
    void Start ()
    {
        if (!isThisOptionItem)
        {
            // The tap gesture may sit on a child object, so it is searched for in children as
            // well.
            var tapper = this.GetComponentInChildren<TouchScript.Gestures.TapGesture>();
            if(tapper) tapper.StateChanged += OnTap;
        } 
        
        // Only the head initialises, since Init recurses through next; startClosed then closes
        // every item including the head.
        if (previous == null)
        {
            Init();
            if (startClosed)
            {
                HideOthers(true);
            }
        }
    }

    private void OnTap(object sender, TouchScript.Events.GestureStateChangeEventArgs args)
    {
        // Toggling only when the gesture reaches Ended gives one flip per tap.
        if (args.State == TouchScript.Gestures.Gesture.GestureState.Ended)
        {
            ToggleOpenClose();
        }
        
        
    }

    void Init()
    {
        isOpened = true;
        isShowed = true;

        

        // Falls back from the item's collider bounds, to its renderer, then to a child
        // BoxCollider; these are world-space bounds.
        if (size == Vector2.zero)
        {
            if (GetComponent<Collider>())
                size = GetComponent<Collider>().bounds.size;
            else if (GetComponent<Renderer>())
                size = GetComponent<Renderer>().bounds.size;
            else if (GetComponentInChildren<BoxCollider>())
                size = GetComponentInChildren<BoxCollider>().bounds.size;
            else
                UnifyDebugger.LogError("SolnonexAcordeonList: Missing Item Size!", this.gameObject);
        }
        
        // x is the parent's local x plus identation; y is the gap between the centres of previous
        // and this item, e.g. a previous height of 2 and an own height of 1 give 1 + 0.5 = 1.5.
        m_offset = new Vector3((parent == null?0:parent.transform.localPosition.x) + identation, 
                               (previous == null? 0: previous.size.y / 2) + size.y / 2, 
                               0);
        // Each Init repositions the rest of the chain, so during startup later items are placed
        // several times.
        UpdateStatus();

        if (next)
            next.Init();
    }


    // Update is called once per frame
    void Update () {
        // Only the head drives layout; its UpdateStatus recurses down next, so each item is
        // updated once per frame, after its previous.
        if (previous == null) 
            UpdateStatus();
    }

    void UpdateStatus()
    {
        Vector3 newPos = m_offset;

        if (parent == null || parent.isOpened)
        {
            SetVisibility(true);
            if (previous)
            {
                // Stacks below an open previous item, e.g. previous at y 4 with m_offset.y 1.5
                // gives 2.5.
                if (previous.isOpened)
                {
                    Vector3 prevPos = previous.transform.localPosition;
                    newPos.y = prevPos.y - m_offset.y;
                }
                else
                {
                    // A closed previous may be hidden, so this climbs to the nearest shown
                    // ancestor and stacks directly below it using that ancestor's height,
                    // collapsing the hidden run.
                    var itemToBeOn = previous.GetOpenedParent();
                    newPos = new Vector3(m_offset.x, itemToBeOn.transform.localPosition.y - (itemToBeOn.size.y / 2 + size.y / 2),0);
                }
            }
            else
            {
                // The head keeps whatever position it already has and anchors the whole list.
                newPos = this.transform.localPosition;
            }
        }
        else 
        {
            // Also closing a hidden item makes its own children see a closed parent later in the
            // same pass.
            isOpened = false;
            SetVisibility(false);
            if (parent)
            {
                newPos = parent.transform.localPosition;
            }
            else
            {
                UnifyDebugger.LogError("SolnonexAcoreonList: Top Item is Closed, thus inacessible!", this.gameObject);
            }
        }

        this.transform.localPosition = newPos;

        // Recursion runs front to back, so previous.transform and isShowed read above are already
        // current.
        if (next)
        {
            next.UpdateStatus();
        }
    }

    void SetVisibility(bool show)
    {
        isShowed = show;
        if (GetComponent<Renderer>()) GetComponent<Renderer>().enabled = show;
        foreach (Transform child in this.transform)
            this.transform.gameObject.SetActive(show);
    }

    /// <summary>
    /// Returns the nearest shown item by climbing parents; a hidden item with no parent is logged
    /// and forced visible.
    /// </summary>
    private SolnonexAcordeonList GetOpenedParent()
    {
        if (isShowed) return this;
        if(parent)
        {
            return parent.GetOpenedParent();
        }
        else
        {
            UnifyDebugger.LogError("SolnonexAcoreonList: Top Item is Hidden, this should never happen!", this.gameObject);
            SetVisibility(true);
            return this;
        }
    }

    public SolnonexAcordeonList GetTopmostParent()
    {
        if (parent)
            return parent.GetTopmostParent();

        return this;
    }

    public void HideOthers(bool hideMyself)
    {
        var topOfMine = this;
        var keptParent = parent;

        // Both walks start at this item. Only hideMyself closes this item and its parents;
        // otherwise the backward walk keeps each parent open as it reaches it.
        if (hideMyself)
        {
            isOpened = false;
            keptParent = null;
        }

        // Example for the list A, B, C with C under B under A: starting at C, B matches keptParent
        // and stays open, keptParent becomes A, and A stays open too.
        while (topOfMine.previous != null)
        {
            if (topOfMine.previous == keptParent)
                keptParent = keptParent.parent;
            else
                topOfMine.previous.isOpened = false;
            topOfMine = topOfMine.previous;
        }

        topOfMine = this;
        // Every later item is closed without exception, including this item's own children.
        while (topOfMine.next != null)
        {
            topOfMine.next.isOpened = false;
            topOfMine = topOfMine.next;
        }

    }

    public void HideOthers()
    {
        HideOthers(false);
    }

    
}
