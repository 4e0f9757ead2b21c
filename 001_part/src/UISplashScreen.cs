using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows splash textures in order, then calls a callback, while a powered-by logo is animated
/// separately.
/// </summary>
public class UISplashScreen : MonoBehaviour {

	public enum ImageMode {
		FIT_PARENT,
		ENVELOPE_PARENT,
		STRETCH
	};

	public enum ForegroundColor {
		Dark,
		Light
	};

	public enum PoweredByPosition {
		Bottom,
		Right,
		Free
	};
	
	/// <summary>
	/// Foreground tints shared with the version overlay so both match the configured splash colour.
	/// </summary>
	public static readonly Color DarkColor = new Color(.1f,.1f,.1f);
	public static readonly Color LightColor = new Color (.9f, .9f, .9f);

	public ImageMode imageMode = ImageMode.ENVELOPE_PARENT;

	public Texture[] splashTextures;
	public float showPeriod = 2f;
	public RawImage rawImage;
	public Image PoweredByUnifyBottom;
	public Image PoweredByUnifyRight;
	public Image PoweredByUnifyFree;

	public AspectRatioFitter imageAspectFitter;
	public CanvasGroup canvasGroup;

	public bool useLoadingTexture = false;
	public Texture loadingTexture;

	public bool hideOnStart = false;

	// PoweredByUnify animation speeds
	public iTween.EaseType poweredByUnifyEaseUp = iTween.EaseType.easeOutQuad;
	public iTween.EaseType poweredByUnifyEaseDown = iTween.EaseType.easeOutQuad;
	public float beginWaitTime = .4f;
	public float upTime = .4f;
	public float stoppedTime = 1.6f;
	public float downTime = .6f;

	// Splash screen current index.
	int currentTextureIndex = -1;

	// Callback to use when splash gets hidden.
	System.Action callback;
	
	// Actual logo to use
	Image activePoweredByImage;

	// Offset per client configuration.
	Vector2 poweredByOffset;

	void Start() {

		UnifyDebugger.Log ("UISplashScreen Start being called");

		switch (imageMode) {
		case ImageMode.ENVELOPE_PARENT:
			imageAspectFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
			break;
		case ImageMode.FIT_PARENT:
			imageAspectFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
			break;
		case ImageMode.STRETCH:
			imageAspectFitter.aspectMode = AspectRatioFitter.AspectMode.None;
			break;
		default:
			imageAspectFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
			break;
		}

		// A loading texture, if enabled, takes the first slot. currentTextureIndex stays -1, so
		// every splash texture still follows.
		if (useLoadingTexture && loadingTexture != null) {
			rawImage.texture = loadingTexture;
		}
		else if (splashTextures.Length > 0) {
			currentTextureIndex = 0;
			rawImage.texture = splashTextures [currentTextureIndex];
		}
		else {
			UnifyDebugger.LogWarning("Splash screen does not have any texture attached.");
		}
		// Needs some texture in rawImage; the width/height ratio drives the aspect fitter.
		AdjustSplashImage ();

		if (hideOnStart) {
			canvasGroup.alpha = 0f;
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}
	}

	void AdjustSplashImage() {
		UnifyDebugger.Log ("UISplashScreen AdjustSplashImage being called");
		RectTransform splashRectTransform = rawImage.GetComponent<RectTransform> ();
		// Example: a 2048x1536 texture gives an aspect ratio of 1.333.
		imageAspectFitter.aspectRatio = (float)rawImage.texture.width / (float)rawImage.texture.height;
	}

	public void SetVisibility(bool visible) {
		if (visible == false) {
			canvasGroup.alpha = 0f;
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		} else {
			canvasGroup.alpha = 1f;
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
		}
	}

	IEnumerator ShowRoutine() {
		/* Restore visibility to allow appearing. */
		canvasGroup.alpha = 1f;
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;

		// The current image stays for one showPeriod before the rest follow, each for showPeriod.
		yield return new WaitForSeconds (showPeriod);
		/* Only manage textures if there is at least one.
		 * Otherwise just show the splash screen for the configured period and call the callback.
		 */
		for (int i = currentTextureIndex + 1; i < splashTextures.Length; i++) {
			rawImage.texture = splashTextures [i];
			AdjustSplashImage ();
			yield return new WaitForSeconds (showPeriod);
		}
		// The callback runs after the last texture's period, whether or not the logo routine has
		// finished.
		if (callback != null) {
			callback();
		}
	}

	IEnumerator ShowPoweredBYUnify(){

		// Starts after a short delay, then waits for the configuration that picks logo colour and
		// position.
		yield return new WaitForSeconds (beginWaitTime);

		/* Wait until the XML has been read. */
		while (!MasterData.isXMLParsed) {
			yield return new WaitForEndOfFrame();
		}

		/* Select the correct image depending on the PoweredToggleforegroundColor type. */
		Sprite logoPoweredBy = null;

		switch (MasterData.SplashscreenForeground) {
		case ForegroundColor.Dark: 
			// Logo will be black.
			logoPoweredBy = Base64ImageContainer.PoweredByUnifySprite;
			break;
		case ForegroundColor.Light:
			// Logo will be white.
			logoPoweredBy = Base64ImageContainer.PoweredByUnifyWhiteSprite;
			break;
		default:
			break;
		}

		/* Hide all the powered by unify logos. */
		PoweredByUnifyBottom.enabled = false;
		PoweredByUnifyRight.enabled = false;
		PoweredByUnifyFree.enabled = false;

		/* If the logo couldn't be decoded, show an error in the logs and do not activate 
		 * any animation since there is no logo. Exit the routine.
		 */
		if (logoPoweredBy == null) {
			UnifyDebugger.LogError("Could not decode PoweredByUnify logo.");
			yield break;
		}

		/* Selects the image object which will be shown and animated. */
		switch (MasterData.PoweredByPosition) {
		case PoweredByPosition.Bottom: activePoweredByImage = PoweredByUnifyBottom;break;
		case PoweredByPosition.Right: activePoweredByImage = PoweredByUnifyRight;break;
		case PoweredByPosition.Free: activePoweredByImage = PoweredByUnifyFree;break;
		}

		/* Configure its source and color. In this case the powered by unify logo and the color white (default/white tint). */
		activePoweredByImage.sprite = logoPoweredBy;
		activePoweredByImage.color = Color.white;
		activePoweredByImage.enabled = true;

		/* In the case of the Free position, it needs to adjust based on the received offset. We need to take care 
		 * that these values are restricted.
		 */
		Vector2 safeArea = (GetComponent<RectTransform>().sizeDelta - activePoweredByImage.rectTransform.sizeDelta) * .5f;
		poweredByOffset.x = Mathf.Clamp (MasterData.PoweredByOffset.x, -safeArea.x, safeArea.x);
		poweredByOffset.y = Mathf.Clamp (MasterData.PoweredByOffset.y, -safeArea.y, safeArea.y);

		/* Registers the iTween for the animation. If any error occurs during the initialization, the animation
		 * won't be run and the logo will still be displayed.
		 */
		if (MasterData.PoweredByAnimated) {
			// Fade in and slide the logo in, hold it, then slide out. iTween sends each value to
			// OnValueUpdate on this object.
			iTween.ValueTo (activePoweredByImage.gameObject, 
			                iTween.Hash ("from", 0f, 
			         "to", 1f, 
			         "time", upTime, 
			         "easetype", poweredByUnifyEaseUp,
			         "onupdate", "OnValueUpdate",
			         "onupdatetarget", gameObject));
			yield return new WaitForSeconds (upTime + stoppedTime);
			iTween.ValueTo (activePoweredByImage.gameObject, 
			                iTween.Hash ("from", 1f, 
			         "to", 0f, 
			         "time", downTime, 
			         "easetype", poweredByUnifyEaseDown,
			         "onupdate", "OnValueUpdate",
			         "onupdatetarget", gameObject));
			yield return new WaitForSeconds (downTime);
		} else {
			// Without animation the logo is placed straight at its fully shown position.
			switch (MasterData.PoweredByPosition) {
			case PoweredByPosition.Bottom: 
				activePoweredByImage.rectTransform.anchoredPosition = new Vector2 (0f, activePoweredByImage.rectTransform.sizeDelta.y);
				break;
			case PoweredByPosition.Right: 
				activePoweredByImage.rectTransform.anchoredPosition = new Vector2 (-activePoweredByImage.rectTransform.sizeDelta.x, 0f);
				break;
			case PoweredByPosition.Free: 
				activePoweredByImage.rectTransform.anchoredPosition = poweredByOffset;
				break;
			}
		}
	}

	/// <summary>
	/// Takes a value from 0 to 1. It drives both alpha and slide distance; 1 means a full logo
	/// height up, or a full width left.
	/// </summary>
	void OnValueUpdate(float newValue){
		activePoweredByImage.color = new Color (1f, 1f, 1f, newValue);
		switch (MasterData.PoweredByPosition) {
		case PoweredByPosition.Bottom: 
			activePoweredByImage.rectTransform.anchoredPosition = new Vector2 (0f, newValue * activePoweredByImage.rectTransform.sizeDelta.y);
			break;
		case PoweredByPosition.Right: 
			activePoweredByImage.rectTransform.anchoredPosition = new Vector2 (newValue * -activePoweredByImage.rectTransform.sizeDelta.x, 0f);
			break;
		case PoweredByPosition.Free: 
			activePoweredByImage.rectTransform.anchoredPosition = poweredByOffset;
			break;
		}
	}

	public void ShowSplashScreen(System.Action onEndCallback) {
		this.callback = onEndCallback;
		// Both routines run side by side; only the splash sequence calls the callback.
		StartCoroutine (ShowPoweredBYUnify ());
		StartCoroutine(ShowRoutine ());
	}

	public void ShowSplashScreen() {
		this.ShowSplashScreen (null);
	} 
}
