/*
 * Drives the top HUD bar. It slides the bar in and out with iTween, shows a breadcrumb of the
 * current location, and keeps back/forward history in two static stacks shared by every instance.
 * Awake subscribes to location, page and button events, and Start captures the resting position
 * and paints the initial button textures. Opening a location pushes the previous one onto the back
 * stack and clears the forward stack, while the back and forward buttons move entries between the
 * stacks and reopen the popped location. When a HUDController is assigned, the map, favorite, help
 * and search buttons toggle its windows and mirror that state in their textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HUDUpperBar : MonoBehaviour
{
	#region PROPERTIES
		public Texture		texBtMenu;
		public Texture		texBtMenu_selected;
		public Texture		texBtMenu_disabled;
		
		public Texture		texBtBack;
		public Texture		texBtBack_disabled;
		public Texture		texBtForward;
		public Texture		texBtForward_disabled;
		public Texture		texBtMap;
		public Texture		texBtMap_selected;
		public Texture		texBtMap_disabled;
		public Texture		texBtFavorite;
		public Texture		texBtFavorite_selected;
		public Texture		texBtFavorite_disabled;
		public Texture		texBtHelp;
		public Texture		texBtHelp_selected;
		public Texture		texBtHelp_disabled;
		public Texture		texBtSearch;
		public Texture		texBtSearch_selected;
		public Texture		texBtSearch_disabled;
		public Texture		texBtClose;
		public Texture		texBtClose_selected;
		public Texture		texBtClose_disabled;
		public SolnonexButtonBase btMenu;
		public SolnonexButtonBase btBack;
		public SolnonexButtonBase btForward;
		public SolnonexButtonBase btMap;
		public SolnonexButtonBase btFavorite;
		public SolnonexButtonBase btHelp;
		public SolnonexButtonBase btSearch;
		public SolnonexButtonBase btClose;
		public SolnonexButtonBase closeDialog;
		public TextMesh		 locationText;
		public MeshRenderer	 barBackground;

		/// <summary>
		/// Shared by all bars. While true, Show and the fallback toggle in OnOpenPress do nothing,
		/// though Hide still works.
		/// </summary>
		public static bool isLocked = false;
	
		public float animationTime = 1f;
		/// <summary>
		/// Seconds the favorite button must be held before Update treats it as a long press and
		/// opens the favorite window instead of toggling the favorite.
		/// </summary>
		public float longPressTime = 1f;		
		[HideInInspector]
		public HUDController controllerHUD;
		
		[HideInInspector]
		public bool isBarShown;
	
		[HideInInspector]
		public bool isMenuSelected;
		[HideInInspector]
		public bool isMapSelected;
		[HideInInspector]
		public bool isFavoriteSelected;
		[HideInInspector]
		public bool isHelpSelected;
		[HideInInspector]
		public bool isSearchSelected;
		[HideInInspector]
		public bool isCloseSelected;

		/// <summary>
		/// Set on favorite TouchBegin and timed in Update. It is cleared on release or once the
		/// long press fires, so the long press fires once per hold.
		/// </summary>
		private bool favoritePressed;
		private float favoritePressElapsedTime;
		
		/// <summary>
		/// Resting position captured in Start. Show snaps back to it before animating, so offsets
		/// left by earlier or interrupted moves do not accumulate.
		/// </summary>
		private Vector3 startPosition;
		/// <summary>
		/// Static, so the current location and its history are shared by every bar and survive this
		/// component being destroyed. The stacks are created lazily through the properties below.
		/// </summary>
		private static string currentLocation;
		private static Stack<string>	_backLocations;
		private static Stack<string>	_nextLocations;
	#endregion
	
	
	
	#region OPEN / CLOSE BAR
		/// <summary>
		/// Moves the bar down by the background's height over animationTime. It returns false
		/// without moving when the bar is already shown or locked, and UpdateCollider then resizes
		/// the hit area for the new state.
		/// </summary>
		public bool Show()
		{
			if (!isBarShown && !isLocked)
			{
				transform.localPosition = startPosition;
				iTween.MoveBy(gameObject, new Vector3(0, -barBackground.transform.localScale.y, 0), animationTime);
	
				isBarShown = true;
	
				UpdateCollider();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Reverse of Show. It ignores isLocked, so a locked bar can still be hidden.
		/// </summary>
		public bool Hide()
		{
			if (isBarShown)
			{
				iTween.MoveBy(gameObject, new Vector3(0, barBackground.transform.localScale.y, 0), animationTime);
				
				isBarShown = false;
				
				UpdateCollider();
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// Returns the state after the toggle, not whether anything moved. For example, a locked,
		/// hidden bar stays hidden and returns false.
		/// </summary>
		public bool ToggleShowHide()
		{
			bool lInitialState = (!isBarShown)? Show(): Hide(); 
			return isBarShown;
		}
	#endregion
	
	
	#region METHODS
		/// <summary>
		/// Locations to return to, with the most recent on top. It is created on first access, so
		/// it exists before any bar has started.
		/// </summary>
		public static Stack<string> backLocations {
			get {
				if (_backLocations == null)
					_backLocations = new Stack<string>();
				return _backLocations;
			}
		}
		
		
		/// <summary>
		/// Filled only by the back button, and emptied whenever a new location is opened.
		/// </summary>
		public static Stack<string> nextLocations {
			get {
				if (_nextLocations == null)
					_nextLocations = new Stack<string>();
				return _nextLocations;
			}
		}
	#endregion
	
	
	#region BASIC UNITY FUNCTIONS
		//________________________________________ Awake is called when the script instance is being loaded.
		void Awake ()
		{
			// The controllers may not exist yet, in which case subscription is skipped. OnDestroy
			// unsubscribes under the same checks.
			if (AppController.instance != null) {
				AppController.instance.LocationOpen += OnLocationOpen;
			}

			if (NavController.instance != null) {
				NavController.instance.PageChange += OnHorizontalChange;
			}
			
			btMenu.Activate += OnButtonPress_Menu;
			btBack.Activate += OnButtonPress_Back;
			btForward.Activate += OnButtonPress_Forward;
			btMap.Activate += OnButtonPress_Map;
			// In the web player the favorite button gets no press handlers, so favorites cannot be
			// toggled there.
			if (!Application.isWebPlayer) {
				btFavorite.TouchBegin += OnButtonPress_Favorite_Begin;
				btFavorite.TouchEnd += OnButtonPress_Favorite_End;
			}
			btHelp.Activate += OnButtonPress_Help;
			btSearch.Activate += OnButtonPress_Search;
			btClose.Activate += OnButtonPress_Close;
			closeDialog.Activate += OnButtonPress_CancelClose;
			
			// Gives this text its own copy of the material, so later changes to it leave other
			// renderers using the original untouched.
			locationText.GetComponent<Renderer>().sharedMaterial = new Material(locationText.GetComponent<Renderer>().sharedMaterial);
			locationText.text = string.Empty;
		}
		
		
		
		//________________________________________ Start is called just before any of the Update methods is called the first time.
		void Start ()
		{
			// Collapses the close-confirmation dialog to zero width and full transparency, so it
			// stays hidden until the close button opens it.
			iTween.ScaleUpdate(closeDialog.transform.parent.gameObject, new Vector3(0, 1, 1), 0);
			iTween.FadeUpdate(closeDialog.gameObject, 0, 0);
			
			startPosition = transform.localPosition;
			
			// With fewer than three scenes in the build, the menu button is greyed out and its
			// collider is disabled.
			if (Application.levelCount < 3)
			{
				btMenu.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMenu_disabled;
				btMenu.GetComponent<Collider>().enabled = false;
			}
			
			// The static stacks may already hold history, so the enabled or disabled look is taken
			// from their current counts.
			btBack.GetComponent<Renderer>().sharedMaterial.mainTexture = (backLocations.Count == 0) ? texBtBack_disabled : texBtBack;
			btForward.GetComponent<Renderer>().sharedMaterial.mainTexture = (nextLocations.Count == 0) ? texBtForward_disabled : texBtForward;
			
			// The bar's own button either opens the HUD or toggles the bar (see OnOpenPress).
			gameObject.GetComponent<SolnonexButtonBase>().Activate += OnOpenPress;
			
			// Seeded from AppController, so the first navigation has a previous location to push
			// onto the back stack.
			currentLocation = AppController.CurrentLocation;
			UpdateLocationHUD();
			
			if (controllerHUD != null)
			{
				isFavoriteSelected = controllerHUD.IsInFavorites(currentLocation);
				RefreshButtons();
			}
		}
		
		
		
		//________________________________________ Update is called once per frame.
		void Update ()
		{
			// For example, with longPressTime 1 at 60 fps the long press fires on about the 60th
			// held frame. OnLongPress_Favorite clears favoritePressed, so it fires only once.
			if (favoritePressed)
			{
				favoritePressElapsedTime += Time.deltaTime;
				if (favoritePressElapsedTime >= longPressTime)
				{
					OnLongPress_Favorite();
				}
			}
		}
		
		
		
		/// <summary>
		/// Unsubscribes, then restores the default textures, because the textures were changed on
		/// sharedMaterial rather than on per-instance copies.
		/// </summary>
		void OnDestroy()
		{
			if (AppController.instance != null) {
				AppController.instance.LocationOpen -= OnLocationOpen;
			}

			if (NavController.instance != null) {
				NavController.instance.PageChange -= OnHorizontalChange;
			}

			// Reset all button textures
			btMenu.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMenu;
			btBack.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtBack;
			btForward.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtForward;
			btMap.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMap;
			btFavorite.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtFavorite;
			btHelp.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtHelp;
			btSearch.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtSearch;
			btClose.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtClose;
		}
	#endregion
	
	
	#region INTERACTIVE FUNCTIONS
		/// <summary>
		/// With a HUDController, every press goes to ShowBothUL and the bar itself does not move.
		/// Without one, it toggles unless locked.
		/// </summary>
		void OnOpenPress(object sender, EventArgs e)
		{
			if (controllerHUD != null)
			{
				controllerHUD.ShowBothUL();
				return;
			}
			if (!isLocked)
				ToggleShowHide();
		}
		
		
		
		void OnLocationOpen(object sender, LocationOpenEventArgs args)
		{
			if (args.State == LocationOpenEventArgs.LocationOpenState.OPENED)
			{
				// Locations with fewer than five slashes are ignored completely: no history,
				// breadcrumb or favorite update happens. For example, "a/b/c/d/e/f" has five
				// slashes and passes.
				if (System.Text.RegularExpressions.Regex.Matches(AppController.CurrentLocation, "/").Count < 5)
					return;

				if (AppController.CurrentLocation != currentLocation)
				{
					// An empty previous location, as on the first open, is not pushed.
					if (!string.IsNullOrEmpty(currentLocation))
					{
						backLocations.Push(currentLocation);
					
						// A fresh navigation invalidates forward history, so the forward button
						// becomes disabled.
						nextLocations.Clear();
						btBack.GetComponent<Renderer>().sharedMaterial.mainTexture = (backLocations.Count == 0) ? texBtBack_disabled : texBtBack;
						btForward.GetComponent<Renderer>().sharedMaterial.mainTexture = (nextLocations.Count == 0) ? texBtForward_disabled : texBtForward;
					}

					currentLocation = AppController.CurrentLocation;
				}
				// Runs even when the location is unchanged, refreshing the breadcrumb.
				UpdateLocationHUD();
				
				if (!Application.isWebPlayer && controllerHUD != null)
				{
					isFavoriteSelected = controllerHUD.IsInFavorites(currentLocation);
					RefreshButtons();
				}
			}
		}



		/// <summary>
		/// Opening a side page hides and deactivates the whole HUDController object. Any close
		/// event reactivates it, whether the page was a side page or not.
		/// </summary>
		public void OnHorizontalChange(object sender, PageChangeEventArgs args)
		{
			if (controllerHUD == null)
				return;
			switch (args.state)
			{
				case PageChangeEventArgs.PageChangeState.OPEN:
					if (!args.Page.isSidePage)
						break;
					controllerHUD.HideEverything();
					controllerHUD.gameObject.SetActive(false);
					break;
				case PageChangeEventArgs.PageChangeState.CLOSE:
					controllerHUD.gameObject.SetActive(true);
					break;
			}
		}



		/// <summary>
		/// The selected texture and flag are set and cleared within this one call, around
		/// OpenLocation.
		/// </summary>
		void OnButtonPress_Menu(object sender, EventArgs e)
		{
			//Set the textures to be pressed
			btMenu.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMenu_selected;
			isMenuSelected = true;
			//Call menu
			AppController.instance.OpenLocation("MainMenu");
			
			//Set the textures to be unpressed
			btMenu.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMenu;
			isMenuSelected = false;
		}
		
		
		
		/// <summary>
		/// Moves the current location onto the forward stack and reopens the popped one. Because
		/// currentLocation is set before OpenLocation, a LocationOpen for that same location skips
		/// the push in OnLocationOpen.
		/// </summary>
		void OnButtonPress_Back(object sender, EventArgs e)
		{
			if (backLocations.Count == 0)
				return;
			
			nextLocations.Push(currentLocation);
			currentLocation = backLocations.Pop();
			
			btBack.GetComponent<Renderer>().sharedMaterial.mainTexture = (backLocations.Count == 0) ? texBtBack_disabled : texBtBack;
			btForward.GetComponent<Renderer>().sharedMaterial.mainTexture = (nextLocations.Count == 0) ? texBtForward_disabled : texBtForward;
			AppController.instance.OpenLocation(currentLocation);
		}
		
		
		
		/// <summary>
		/// Mirror of the back handler. For example, back [A], current B and forward [C] become back
		/// [A, B], current C and forward [].
		/// </summary>
		void OnButtonPress_Forward(object sender, EventArgs e)
		{
			if (nextLocations.Count == 0)
				return;

			backLocations.Push(currentLocation);
			currentLocation = nextLocations.Pop();
			
			btBack.GetComponent<Renderer>().sharedMaterial.mainTexture = (backLocations.Count == 0) ? texBtBack_disabled : texBtBack;
			btForward.GetComponent<Renderer>().sharedMaterial.mainTexture = (nextLocations.Count == 0) ? texBtForward_disabled : texBtForward;
			AppController.instance.OpenLocation(currentLocation);
		}
		
		
		
		/// <summary>
		/// Toggles the map window. Without a HUDController nothing changes, not even the flag. The
		/// help and search handlers follow the same pattern.
		/// </summary>
		void OnButtonPress_Map(object sender, EventArgs e)
		{
			if (!isMapSelected)
			{
				if (controllerHUD != null)
				{
					controllerHUD.ShowMapWindow();
					btMap.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMap_selected;
					isMapSelected = true;
				}
			}
			else
			{
				if (controllerHUD != null)
				{
					controllerHUD.HideMapWindow();
					btMap.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtMap;
					isMapSelected = false;
				}
			}
		}
		

		
		/// <summary>
		/// Starts timing. Whether this press becomes a toggle or a long press is decided on release
		/// or in Update.
		/// </summary>
		void OnButtonPress_Favorite_Begin(object sender, EventArgs e)
		{
			favoritePressed = true;
			favoritePressElapsedTime = 0f;
		}
		
		
		
		void OnButtonPress_Favorite_End(object sender, EventArgs e)
		{
			favoritePressed = false;
			// Only a release before longPressTime toggles the favorite. After a long press the
			// elapsed time is already at least longPressTime, so the release does nothing more.
			if (favoritePressElapsedTime < longPressTime)
			{
				if (!isFavoriteSelected)
				{
					if (controllerHUD != null)
					{
						controllerHUD.AddToFavorites();
						btFavorite.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtFavorite_selected;
						isFavoriteSelected = true;
					}
				}
				else
				{
					if (controllerHUD != null)
					{
						controllerHUD.RemoveFromFavorites(AppController.CurrentLocation);
						btFavorite.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtFavorite;
						isFavoriteSelected = false;
					}
				}
			}
		}
		
		
		
		void OnLongPress_Favorite()
		{
			favoritePressed = false;
			if (controllerHUD != null)
				controllerHUD.ShowFavoriteWindow();
		}
		
		
		
		void OnButtonPress_Help(object sender, EventArgs e)
		{
			if (!isHelpSelected)
			{
				if (controllerHUD != null)
				{
					controllerHUD.ShowHelpWindow();
					btHelp.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtHelp_selected;
					isHelpSelected = true;
				}
			}
			else
			{
				if (controllerHUD != null)
				{
					controllerHUD.HideHelpWindow();
					btHelp.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtHelp;
					isHelpSelected = false;
				}
			}
		}
		
		
		
		void OnButtonPress_Search(object sender, EventArgs e)
		{
			if (!isSearchSelected)
			{
				if (controllerHUD != null)
				{
					controllerHUD.ShowSearchWindow();
					btSearch.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtSearch_selected;
					isSearchSelected = true;
				}
			}
			else
			{
				if (controllerHUD != null)
				{
					controllerHUD.HideSearchWindow();
					btSearch.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtSearch;
					isSearchSelected = false;
				}
			}
		}
		
		
		
		/// <summary>
		/// Close works in two steps. The first press rotates the button 90 degrees and fades and
		/// scales in the confirmation dialog, enabling its collider. A second press while it is
		/// open quits the application.
		/// </summary>
		void OnButtonPress_Close(object sender, EventArgs e)
		{
			if (!isCloseSelected)
			{
				btClose.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtClose_selected;
				isCloseSelected = true;
				
				iTween.RotateAdd(btClose.gameObject, new Vector3(0, 0, 90), 0.2f);
				
				iTween.FadeTo(closeDialog.gameObject, 1, 0.2f);
				iTween.ScaleTo(closeDialog.transform.parent.gameObject, new Vector3(1, 1, 1), 0.2f);
				closeDialog.GetComponent<Collider>().enabled = true;
			}
			else
			{
				btClose.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtClose;
				isCloseSelected = false;
				Application.Quit();
			}
		}
		
		
		
		/// <summary>
		/// Undoes the first close press. It rotates by -90 degrees, so each open/cancel cycle
		/// returns the button to its starting angle.
		/// </summary>
		void OnButtonPress_CancelClose(object sender, EventArgs e)
		{
			if (isCloseSelected)
			{
				btClose.GetComponent<Renderer>().sharedMaterial.mainTexture = texBtClose;
				isCloseSelected = false;
				
				iTween.RotateAdd(btClose.gameObject, new Vector3(0, 0, -90), 0.2f);
				
				iTween.FadeTo(closeDialog.gameObject, 0, 0.2f);
				iTween.ScaleTo(closeDialog.transform.parent.gameObject, new Vector3(0, 1, 1), 0.2f);
				closeDialog.GetComponent<Collider>().enabled = false;
			}
		}
	#endregion
	
	#region UPDATE HUD FUNCTIONS
		/// <summary>
		/// Builds the breadcrumb from the path segments. Segments 0 and 1 are replaced by the
		/// package and subject names, 2 and 3 get translated labels, 4 and 5 are cleared, and empty
		/// parts are skipped. For example, "x/y/2/7/a/b" gives "Package | Subject | Front 2 | Chap.
		/// 7".
		/// </summary>
		void UpdateLocationHUD()
		{
			if (string.IsNullOrEmpty(currentLocation) || AppController.CurrentPackage == null || AppController.CurrentSubject == null)
			{
				return;
			}

			var lSplittedLocation = currentLocation.Split('/');
            // With fewer than six parts, the previous text is left unchanged.
            if (lSplittedLocation.Length < 6)
				return;

			lSplittedLocation[0] = AppController.CurrentPackage.data.name;
			lSplittedLocation[1] = AppController.CurrentSubject.Name; 
			lSplittedLocation[2] = TextManager.GetText("Front") + " " + lSplittedLocation[2];
			lSplittedLocation[3] = TextManager.GetText("Chap.") + " " + lSplittedLocation[3];
			lSplittedLocation[4] = lSplittedLocation[5] = null;	// Nullify the rest
			locationText.text = string.Join(" | ", lSplittedLocation.Where((s) => { return !string.IsNullOrEmpty(s); }).ToArray());
		}
		
		
		
		/// <summary>
		/// Repaints the toggle buttons from their flags. Start and OnLocationOpen call it after
		/// isFavoriteSelected is recomputed from controllerHUD.
		/// </summary>
		public void RefreshButtons()
		{
			btMap.GetComponent<Renderer>().sharedMaterial.mainTexture = (!isMapSelected) ? texBtMap : texBtMap_selected;
			btFavorite.GetComponent<Renderer>().sharedMaterial.mainTexture = (!isFavoriteSelected) ? texBtFavorite : texBtFavorite_selected;
			btHelp.GetComponent<Renderer>().sharedMaterial.mainTexture = (!isHelpSelected) ? texBtHelp : texBtHelp_selected;
			btSearch.GetComponent<Renderer>().sharedMaterial.mainTexture = (!isSearchSelected) ? texBtSearch : texBtSearch_selected;
			btClose.GetComponent<Renderer>().sharedMaterial.mainTexture = (!isCloseSelected) ? texBtClose : texBtClose_selected;
		}
		
		
		
		/// <summary>
		/// When shown, the hit area covers 1024 by (1300 minus bar height) below the bar and is
		/// enabled only without a HUDController. When hidden, it shrinks to a 50-high strip. The
		/// centre always places the top edge at minus half the bar height: with a bar height of
		/// 100, the hidden strip is centred at -75 and spans -50 to -100.
		/// </summary>
		void UpdateCollider()
		{
			BoxCollider lBoxCollider = GetComponent<Collider>() as BoxCollider;
			if (isBarShown)
			{
				lBoxCollider.size = new Vector3(1024, 1300 - barBackground.transform.localScale.y, 0);
				lBoxCollider.center = new Vector3(0, -(lBoxCollider.size.y + barBackground.transform.localScale.y)/2, 0);
				lBoxCollider.enabled = controllerHUD == null;
			}
			else
			{
				lBoxCollider.size = new Vector3(1024, 50, 0);
				lBoxCollider.center = new Vector3(0, -(lBoxCollider.size.y + barBackground.transform.localScale.y)/2, 0);
				lBoxCollider.enabled = true;
			}
		}
	#endregion
}
