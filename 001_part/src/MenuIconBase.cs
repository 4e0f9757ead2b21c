using UnityEngine;
using System.Runtime.CompilerServices;

/// <summary>
/// Menu icon base, all icons, should inherit from it; the script provides basic 
/// methods and hooks to all children scripts. Iimages and other files are not auto
/// storaged nor cached in the device, steps must be given by children classes.
/// </summary>
public class MenuIconBase : MonoBehaviour
{
    #region VALIDATIONS AND STATES
    /// <summary>
    /// Every icon instance shares one static handler list, so a subscriber hears clicks from all
    /// icons at once and has to check the sender.
    /// </summary>
    public delegate void MenuIconClick(MenuIconBase menuNodeBase); 
    private static MenuIconClick menuIconClicked;
    public static event MenuIconClick OnClicked
    {
        // Synchronized accessors lock while adding or removing, so subscribing from two threads at
        // once cannot lose a handler from the combined delegate.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            // Adding the same handler twice makes it run twice per click, so each subscribe needs
            // exactly one matching unsubscribe.
            menuIconClicked += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            menuIconClicked -= value;
        }
    }
    
    #endregion

    /// <summary>
    /// Prefab of the icons download component that should be added to the script.
    /// Currently vey specific to SCD downloads etc. needs to be changed to generic 
    /// downloads for new implementation.
    /// </summary>
    /// <value>Prefab of the icons download component</value>
    public DownloadComponent downloadComponentPrefab;
    /// <summary>
    /// Reference to the icons download component
    /// </summary>
    /// <value>Reference to the icons download component</value>
    [HideInInspector]
    public DownloadComponent downloadComponent;
    /// <summary>
    /// Reference of the hierarchy node, if using linked menu; Should be changed to 
    /// generic node link
    /// </summary>
    /// <value>The represented menu node.</value>
    public HierarchyNode representedMenuNode;
    /// <summary>
    /// Backing field for the virtual currentTexture property; overrides that keep their own storage
    /// may leave this field unused.
    /// </summary>
    private Texture _currentTexture;
    /// <summary>
    /// Damm virtual properties cannot be substituted in child classes, 
    /// this one have to be replaced with the true icons rect
    /// </summary>
    protected Rect _iconRect;

    /// <summary>
    /// Get or Set the Icons rect, needs to be replaced with the true Icons rect
    /// </summary>
    /// <value>Icons rect</value>
    public virtual Rect iconRect{
        get{return _iconRect;}
        set{_iconRect = value;}
    }
    /// <summary>
    /// Get or Set the Icons current texture, need to be replaced with the true
    /// icons texture storage.
    /// </summary>
    /// <value>Icons current texture</value>
    public virtual Texture currentTexture{
        get{return _currentTexture;}
        set{_currentTexture = value;}
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    public virtual void Awake() {}
    /// <summary>
    /// Use this for late initialization
    /// </summary>
    public virtual void Start(){}
    /// <summary>
    /// The instance destroyed
    /// </summary>
    public virtual void OnDestroy(){}
    /// <summary>
    /// Prepares the download component to be initiated, unused, now triggered by the
    /// template. Needs replacement by a generic download call.
    /// </summary>
    public virtual void PrepareDownload(){}
    /// <summary>
    /// Callback for the OnClick event
    /// </summary>
    public virtual void OnClick()
    {
        // The null check stops an exception when no template has subscribed yet, so a click is
        // simply dropped in that case.
        if (menuIconClicked != null)
            menuIconClicked(this);
    }
    /// <summary>
    /// Draws the icon, should be overriden with the using of whatever pacoteRuntime
    /// is been used.
    /// </summary>
    public virtual void DrawIcon(){}
}
