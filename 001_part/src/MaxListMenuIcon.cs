/*
 * Lays out a nested, collapsible list in which each entry is linked to the entries before and
 * after it and to its parent entry. The head entry, the one with no previous entry, sets up the
 * whole chain and re-lays it out every frame by walking down the next links. A closed parent hides
 * its descendants, which move to the parent's position. A recognized tap toggles an entry and then
 * runs the base click handling.
 */
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Events;

public class MaxListMenuIcon : MenuIconBase
{
    public Vector2 size = Vector2.zero;
    public bool onlyOneOpenAtTime = true;
    public bool isThisOptionItem;

    public MaxListMenuIcon parent;
    public MaxListMenuIcon previous;
    public MaxListMenuIcon next;

    public bool startClosed;

    public float identation;

    public bool isOpened;
    public bool isShowed;

    Vector3 m_offset;

    /// <summary>
    /// Opening with onlyOneOpenAtTime set closes every other entry except this entry's ancestors;
    /// the new state is returned.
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
    void Start()
    {
        if (!isThisOptionItem)
        {
            TapGesture tG = GetComponentInChildren<TapGesture>();
            if (tG)
            {
                tG.StateChanged += OnTap;
            }
        }

        // Init recurses along next, so initializing the head initializes every later entry in
        // order.
        if (previous == null)
        {
            Init();
            if (startClosed)
            {
                // Passing true also closes the head, so the list starts fully collapsed.
                HideOthers(true);
            }
        }
    }

    void OnTap(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == TapGesture.GestureState.Recognized)
        {
            ToggleOpenClose();
            OnClick();
        }
    }

    void Init()
    {
        isOpened = true;
        isShowed = true;

        // A zero size is measured from the first of these found: the collider, the renderer, or a
        // box collider in a child.
        if (size == Vector2.zero)
        {
            if (GetComponent<Collider>())
            {
                size = GetComponent<Collider>().bounds.size;
            }
            else if (GetComponent<Renderer>())
            {
                size = GetComponent<Renderer>().bounds.size;
            }
            else if (GetComponentInChildren<BoxCollider>())
            {
                size = GetComponentInChildren<BoxCollider>().bounds.size;
            }
            else
            {
                UnifyDebugger.LogError("MaxListMenuIcon: Missing Item Size!", gameObject);
            }
        }

        // Sets the vertical gap between centres to half the previous entry's height plus half this
        // entry's height. For example, heights 2 and 4 give 1 + 2 = 3; x is the indentation.
        m_offset = new Vector3(identation, previous == null ? 0 : previous.size.y / 2, 0) + new Vector3(0, size.y / 2, 0);

        if (AppController.mainCameraInUse.orthographic)
        {
            // Makes the entry as wide as the camera view. With aspect 1.5, orthographicSize 5 and
            // size.x 3, the scale is 1.5*10/3 = 5. The offset is then multiplied by 1 - (1-5)/1.5
            // ≈ 3.67.
            transform.localScale = new Vector3(1, 1, 1)
            * AppController.mainCameraInUse.aspect
            * (2 * AppController.mainCameraInUse.orthographicSize)
            / size.x;
            size *= transform.localScale.y;
            m_offset *= (1f - (1f - transform.localScale.y) / 1.5f);
        }
        else
        {
            UnifyDebugger.LogError("Camera is not in orthographic mode.");
        }

        UpdateStatus();

        // The previous entry's size is scaled before the next entry reads it in its own offset.
        if (next)
        {
            next.Init();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only the head lays out each frame; UpdateStatus reaches the other entries through next.
        if (previous == null)
        {
            UpdateStatus();
        }
    }

    void UpdateStatus()
    {
        Vector3 _off = m_offset;

        if (parent == null || parent.isOpened)
        {
            SetVisibility(true);

            if (previous)
            {
                if (previous.isOpened)
                {
                    _off.y = previous.transform.localPosition.y - m_offset.y;
                }
                else
                {
                    // When the previous entry is closed, this entry stacks below the nearest shown
                    // entry, found by walking up from the previous entry through its parents.
                    MaxListMenuIcon op = previous.GetOpenedParent();
                    _off = new Vector3(m_offset.x, op.transform.localPosition.y - (op.size.y / 2 + size.y / 2), 0);
                }
            }
        }
        else
        {
            // Marking a hidden entry closed makes its own children hide later in the same pass.
            isOpened = false;
            SetVisibility(false);
            if (parent)
            {
                _off = parent.transform.localPosition;
            }
            else
            {
                UnifyDebugger.LogError("SolnonexAcoreonList: Top Item is Closed, thus inacessible!", gameObject);
            }
        }

        transform.localPosition = _off;

        if (next)
        {
            next.UpdateStatus();
        }
    }

    void SetVisibility(bool show)
    {
        isShowed = show;

        gameObject.SetActive(show);
    }

    /// <summary>
    /// If no shown entry is found, the top entry is made visible and returned.
    /// </summary>
    MaxListMenuIcon GetOpenedParent()
    {
        if (isShowed)
        {
            return this;
        }
        else
        {
            if (parent)
            {
                return parent.GetOpenedParent();
            }
            else
            {
                UnifyDebugger.LogError("SolnonexAcoreonList: Top Item is Hidden, this should never happen!", gameObject);
                SetVisibility(true);
                return this;
            }
        }
    }

    public MaxListMenuIcon GetTopmostParent()
    {
        if (parent)
        {
            return parent.GetTopmostParent();
        }
        else
        {
            return this;
        }
    }

    public void HideOthers(bool hideMyself)
    {
        //Hide my siblings or myself
        MaxListMenuIcon me = this;
        // Only hideMyself closes this entry and its parents; otherwise the backward walk keeps
        // each parent open as it reaches it, since the chain holds them before this entry.
        MaxListMenuIcon keptParent = parent;
        if (hideMyself)
        {
            isOpened = false;
            keptParent = null;
        }

        // Ancestors reached in this backward walk stay open, and the walk then looks for their
        // parent; every other earlier entry is closed.
        while (me.previous != null)
        {
            if (me.previous == keptParent)
                keptParent = keptParent.parent;
            else
                me.previous.isOpened = false;
            me = me.previous;
        }

        me = this;
        // Every later entry is closed, including this entry's own children.
        while (me.next != null)
        {
            me.next.isOpened = false;
            me = me.next;
        }
    }

    public void HideOthers()
    {
        HideOthers(false);
    }

}
