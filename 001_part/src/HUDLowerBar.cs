/*
 * A bottom bar that slides up and down with iTween and shows a horizontally scrollable strip of
 * chapter covers, with the title of the centred chapter. Start records the resting positions and
 * starts FillThumbnailsList. That method builds one wrapper and cover per chapter of the current
 * subject and front, resets the scroll container, and then starts one LoadSmallCovers coroutine
 * per chapter. Each coroutine swaps the cover's placeholder texture through OnLoadCover. Scroll
 * events update the title and set the dirty flag, so Update rescales covers by their distance to
 * the pivot. Show and Hide also resize the bar's box collider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HUDLowerBar : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance. While true, Show returns false and OnOpenPress does not toggle,
	/// but Hide still works.
	/// </summary>
	public static bool isLocked;
	
	public GameObject chaptersContainer;
	public Transform containerPivot;
	public Transform chapterTemplate;
	public TextMesh chapterTitle;
	public MeshRenderer barBackground;

	[HideInInspector]
	public HUDController controllerHUD;
	public float animationTime = 1.0F;

	#region private variables
	private Vector3 startPosition;
	private bool isBarShown;
	// SCROLL MAP
	private Shader shaderUnlitTexture	{ get { return Shader.Find("Unlit/Texture"); } }
	private SolnonexScrollableContainer	scrollContainer {
		get { return chaptersContainer.GetComponent<SolnonexScrollableContainer>(); }
	}
	private MaskWindow maskWindow {
		get { return gameObject.GetComponent<MaskWindow>(); }
	}
	private Vector3 		containerStartPos;
	private Vector3 		startPos;
	/// <summary>
	/// Only x is set: the spacing between cover wrappers, which is the template width plus the
	/// container's inBetweenSpace. Update also uses it as the distance unit for scaling.
	/// </summary>
	private Vector3 		deltaH;
	/// <summary>
	/// Filled in chapter-list order. SetCurrentChapter indexes it with chapter and scroll indices,
	/// so it relies on that order matching.
	/// </summary>
	private List<LowerItemBehaviour> coverList = new List<LowerItemBehaviour>();

	private Texture faltaCapa;
	#endregion
	
	#region shared methods
	/// <summary>
	/// The bar snaps back to startPosition before the relative MoveBy, so every show ends at
	/// startPosition plus the bar height, even if an earlier tween was cut short.
	/// </summary>
	public bool Show() {
		if(!isBarShown && !isLocked) {
			SetCurrentChapter(AppController.CurrentChapter.data.chapter.Index, true);
			transform.localPosition = startPosition;
			iTween.MoveBy(gameObject, new Vector3(0,barBackground.transform.localScale.y,0), animationTime);
			isBarShown = true;
			this.UpdateCollider();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Moves down by the bar height from wherever the bar currently is; the position is not reset
	/// first.
	/// </summary>
	public bool Hide() {
		if(isBarShown) {
			iTween.MoveBy(gameObject, new Vector3(0,-barBackground.transform.localScale.y,0), animationTime);
			isBarShown = false;
			this.UpdateCollider();
			return true;
		}
		return false;
	}
	
	public bool ToggleShowHide() {
		bool newState = ((!isBarShown) ? Show() : Hide());
		// Returns the visibility after the toggle, not whether Show or Hide actually changed
		// anything.
		return isBarShown;
	}
	#endregion

    #region unity methods
    /// <summary>
    /// Set by scroll events and after a rebuild. Update clears it, so rescaling runs at most once
    /// per frame after a change.
    /// </summary>
    private bool dirty = false;

	private void Awake () 
	{
		// Map Events
		this.scrollContainer.UserEvent += new System.EventHandler<UserEventArgs>(this.OnScrollChange);
		this.gameObject.GetComponent<SolnonexButtonBase>().Activate += new System.EventHandler<System.EventArgs>(this.OnOpenPress);
		if(AppController.instance != null)
		{
			AppController.instance.LocationOpen += new System.EventHandler<LocationOpenEventArgs>(this.OnLocationOpen);
		}
		// Anple el título
		chapterTitle.GetComponent<Renderer>().sharedMaterial = new Material(chapterTitle.GetComponent<Renderer>().sharedMaterial);
	}
	private void Start()
	{
		// Each rebuild restores the scroll container to this position.
		this.containerStartPos = scrollContainer.transform.localPosition;
		// The hidden resting position that Show resets to.
		this.startPosition = transform.localPosition;
		
		if(BundleCacheManager.instance!=null)
            faltaCapa = BundleCacheManager.instance.missingCover;			   
		
		StartCoroutine(FillThumbnailsList());
	}
    
    private void Update()
    {
        if (dirty)
        {
            dirty = false;
            foreach (var item in coverList)
            {
                // d is the distance in units of cover spacing. Example: a cover at the pivot gets
                // d=0, so its scale is 1.45; half a spacing away gives 1.225; one spacing or more
                // clamps to scale 1. The scale goes on the parent wrapper.
                var d = Vector2.Distance(item.transform.position, containerPivot.position) / deltaH.x;
                var scaleRel = 1 - Mathf.Clamp01(d);
                item.transform.parent.localScale = Vector3.one + Vector3.one * 0.45f * scaleRel;
            }
        }
    }

	private void OnDestroy()
	{
		if(AppController.instance != null)
		{
			AppController.instance.LocationOpen -= new System.EventHandler<LocationOpenEventArgs>(this.OnLocationOpen);
		}
	}

	private void OnLocationOpen(System.Object sender, LocationOpenEventArgs args)
	{
		// Only fully opened locations count. The title and scroll position change only when the
		// fourth '/'-separated segment differs between the old and new location.
		if(args.State == LocationOpenEventArgs.LocationOpenState.OPENED)
		{
			string[] oldLoc = args.OldLocation.Split('/');
			string[] newLoc = args.NewLocation.Split('/');
			if(newLoc[3] != oldLoc[3])
			{
				this.SetCurrentChapter(AppController.CurrentChapter.data.chapter.Index, true);
			}
		}
	}

	private void OnOpenPress(System.Object sender, System.EventArgs e)
	{
		// With a HUD controller assigned, a press is passed to ShowBothUL instead of toggling the
		// bar.
		if(this.controllerHUD!=null)
		{
			this.controllerHUD.ShowBothUL();
		} 
		else if(!isLocked)
		{
			this.ToggleShowHide();
		}
	}
	
    private void OnCoverPress (System.Object sender, System.EventArgs e) 
    {
        // The sender is the cover's button; its location was stored by LowerItemBehaviour.Set in
        // FillThumbnailsList.
        string location = (sender as SolnonexButtonBase).GetComponent<LowerItemBehaviour>().location;
        if(AppController.instance != null) AppController.instance.OpenLocation(location);
    }

    private void OnScrollChange (System.Object sender, UserEventArgs e) 
    {
        // The title follows the scroll without MoveTo, because the user has already moved the
        // strip. Any user event, including drags, marks the scales dirty.
        if (e.type == UserEventType.Changed)
        {
            SetCurrentChapter(scrollContainer.currentIndex, false);
        }
        dirty = true;
    }
	#endregion

	#region private methods
	private IEnumerator FillThumbnailsList()
    {
        ClearThumbnailsList();
        // Destroy takes effect at the end of the frame, so waiting here keeps the old covers from
        // mixing with the new ones.
        yield return new WaitForEndOfFrame();

		var chaptersList = AppController.CurrentSubject.GetChapters(AppController.CurrentFront);
		// The template is active only while it is cloned, so the clones start active.
		this.chapterTemplate.gameObject.SetActive(true);
		
		this.startPos.x = 0;
		this.deltaH.x = this.chapterTemplate.localScale.x+scrollContainer.inBetweenSpace;
		int i = 0;
		foreach (Chapter chapter in chaptersList)
		{
			// scale wrapper
			var wrapper = new GameObject("ScaleWrapper");
			wrapper.transform.parent = this.chaptersContainer.transform;
			// Example: with a template width of 100 and an inBetweenSpace of 20, the wrappers sit
			// at x = 0, 120, 240.
			wrapper.transform.localPosition = this.startPos + i++ * this.deltaH;
			
			var cover = (GameObject) Instantiate(this.chapterTemplate.gameObject);
			cover.transform.parent = wrapper.transform;
			cover.transform.localPosition = Vector3.zero;
			// Each cover gets its own material, so setting one cover's texture does not change the
			// others.
			cover.GetComponent<Renderer>().sharedMaterial = new Material(this.shaderUnlitTexture);
			cover.GetComponent<Renderer>().sharedMaterial.mainTexture = faltaCapa;
			cover.GetComponent<SolnonexButtonBase>().Activate += new System.EventHandler<System.EventArgs>(this.OnCoverPress);
			cover.GetComponent<LowerItemBehaviour>().Set(this, chapter.CoverPage.Location, chapter.Theme, chapter.coverTexture);
			this.coverList.Add(cover.GetComponent<LowerItemBehaviour>());
        }

		this.chapterTemplate.gameObject.SetActive(false);
		scrollContainer.transform.localPosition = containerStartPos;
		// The container is reset and restarted only after all children exist.
		scrollContainer.Restart();
		yield return new WaitForEndOfFrame();
		
		// Miniaturas
		foreach (Chapter chapter in chaptersList)
		{
			// One coroutine per chapter; they can finish in any order.
			StartCoroutine(LoadSmallCovers(chapter));
		}

	    dirty = true;
		// Marks the covers dirty so the first Update applies the distance scaling.
		maskWindow.ForceRefresh();
    }

	private void ClearThumbnailsList()
	{
		// Borramos lo que hubiera
		foreach (Transform a in chaptersContainer.transform) {
			Destroy(a.gameObject);
		}
		this.coverList = new List<LowerItemBehaviour>();
	}
	
	private void SetCurrentChapter(int chapterIndex, bool shouldMove)
	{
		// Indices beyond the list are ignored, for example a Show before any covers are built,
		// when the list is empty.
		if(chapterIndex>=this.coverList.Count) { return; }

		this.chapterTitle.text = this.coverList[chapterIndex].theme;
		if(shouldMove) { scrollContainer.MoveTo(chapterIndex); }
	}

	private void UpdateCollider()
	{
		// Actualizamos el collider en base al estado de la ventana
		var collider = this.GetComponent<Collider>() as BoxCollider;
		
		if(isBarShown) {
			// With bar height h, the collider spans local y from h/2 to 1300−h/2. Example: h=100
			// gives size 1200 and centre 650, so it spans 50 to 1250. It is enabled only when no
			// HUD controller is set.
			collider.size = new Vector3(1024.0f, 1300.0f-barBackground.transform.localScale.y, 0.0f);
			collider.center = new Vector3(0.0f, (collider.size.y+barBackground.transform.localScale.y)/2.0f, 0.0f); 
			collider.enabled = (this.controllerHUD==null);
		} else {
			// Hidden, the strip is 50 high with the same lower edge. Example: h=100 gives centre
			// 75, so it spans 50 to 100.
			collider.size = new Vector3(1024.0f, 50.0f, 0.0f);
			collider.center = new Vector3(0.0f, (collider.size.y+barBackground.transform.localScale.y)/2.0f, 0.0f); 
			collider.enabled = true;
		}
	}
    #endregion

    #region bundleloader
    private IEnumerator LoadSmallCovers (Chapter chapter)
    {
        string URL = AppController.m_sBundleBasePath + chapter.Path + "/SmallFrontImages.unity3d";
        WWW smallCoverWWW = new WWW(URL);
        yield return smallCoverWWW; 
		
        // On an error or an empty download, the error is logged and the placeholder cover stays.
        if (!string.IsNullOrEmpty(smallCoverWWW.error) || (smallCoverWWW.size <= 0))
        {
			UnifyDebugger.LogError("Error Loading Small Cover for Chapter [" + chapter.Location + "] " + smallCoverWWW.error);
			yield break; 
        }

        // Loads the asset named by chapter.Cover as a Texture; a null result leaves the
        // placeholder in place.
        Texture smallCover = smallCoverWWW.assetBundle.LoadAsset(chapter.Cover, typeof(Texture)) as Texture;
        if (smallCover != null)
        {
			OnLoadCover(chapter, smallCover);
        }
				
		// Unload(false) frees the bundle but keeps the loaded texture alive.
		smallCoverWWW.assetBundle.Unload(false);
    }

    private void OnLoadCover(Chapter chapter, Texture smallCover)
    {
        // Matched by cover-page location because the coroutines finish out of order. If the list
        // was rebuilt and nothing matches, the texture is dropped.
        var coverItem = coverList.FirstOrDefault(c => c.location == chapter.CoverPage.Location);
        if (coverItem != null)
        {
            coverItem.coverTexture = smallCover;
            coverItem.GetComponent<Renderer>().sharedMaterial.mainTexture = coverItem.coverTexture;
        }  
    }
	#endregion
}
