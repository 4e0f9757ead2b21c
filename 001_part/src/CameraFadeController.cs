/*
 * Runs a single full-screen overlay that fades the screen to a colour and back, showing a rotating
 * spinner if the fade lasts long. Reading `instance` builds the canvas, both images and this
 * component on first use. `DoFade` starts the fade-in and schedules the spinner and a periodic
 * timeout check. The fade-out is started by the page-open event, by the timeout check, or right
 * away when no page controller is linked. `fadeStarted` is shared by all of these and lets only
 * one fade-in or fade-out run per cycle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CameraFadeController : MonoBehaviour
{
	/// <summary>
	/// Created on demand by the `instance` getter.
	/// </summary>
	private static CameraFadeController _instance;

	/// <summary>
	/// Static and assigned only in Init, so they belong to the one overlay.
	/// </summary>
	private static Image backgroundImage;

	private static Image loadImage;

	private NavController navControllerLink;

	private bool fadeStarted;

	private float timeSpinnerStart;

	private float angleSpinnerSum;

	private Vector3 spinnerEA;

	private Color fadeColor;

	private Color fadeColorOriginal;

	private float fadeTime;

	private iTween.EaseType fadeEase;

	private float spinnerDelay;

	private float spinnerAngle;

	public static CameraFadeController instance
	{
		get
		{
			if (!_instance)
			{
				// Unity's overloaded bool test treats a destroyed object as false, so a destroyed
				// overlay is rebuilt on the next access.
				_instance = Init();
			}
			return _instance;
		}
	}

	private static CameraFadeController Init()
	{
		GameObject fadeObject = new GameObject("FadeCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(CameraFadeController));
		Canvas canvas = fadeObject.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// A very high sorting order draws this overlay above canvases that have a lower order.
		canvas.sortingOrder = 32765;
		CanvasScaler canvasScaler = fadeObject.GetComponent<CanvasScaler>();
		canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		// The reference size equals the orthographic camera's visible world area; for example,
		// size 5 and aspect 1.6 give 16 x 10. With match 1, scaling follows height only.
		// `mainCameraInUse` must already be set when the overlay is first accessed.
		canvasScaler.referenceResolution = new Vector2(AppController.mainCameraInUse.aspect * AppController.mainCameraInUse.orthographicSize * 2f, AppController.mainCameraInUse.orthographicSize * 2f);
		canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		canvasScaler.matchWidthOrHeight = 1f;
		GameObject backgroundObject = new GameObject("BackgroundImage", typeof(Image));
		backgroundImage = backgroundObject.GetComponent<Image>();
		backgroundImage.rectTransform.SetParent(canvas.transform as RectTransform);
		backgroundImage.rectTransform.anchorMin = Vector2.zero;
		backgroundImage.rectTransform.anchorMax = Vector2.one;
		backgroundImage.rectTransform.anchoredPosition = Vector2.zero;
		// Stretched anchors with a zero sizeDelta make the background fill the whole canvas.
		backgroundImage.rectTransform.sizeDelta = Vector2.zero;
		backgroundImage.color = Color.clear;
		GameObject loadingObject = new GameObject("LoadingImage", typeof(Image));
		loadImage = loadingObject.GetComponent<Image>();
		loadImage.rectTransform.SetParent(canvas.transform as RectTransform);
		loadImage.rectTransform.anchorMin = Vector2.one * 0.5f;
		loadImage.rectTransform.anchorMax = Vector2.one * 0.5f;
		loadImage.rectTransform.anchoredPosition = Vector2.zero;
		loadImage.color = Color.white;
		// Stays hidden until SpinnerStart; without a spinner sprite, SpinnerStart never shows it.
		loadImage.enabled = false;
		if ((bool)BundleCacheManager.instance && (bool)BundleCacheManager.instance.spinner)
		{
			loadImage.sprite = BundleCacheManager.instance.spinner;
			loadImage.rectTransform.sizeDelta = new Vector2(loadImage.sprite.rect.width, loadImage.sprite.rect.height);
		}
		return fadeObject.GetComponent<CameraFadeController>();
	}

	private void OnEnable()
	{
		if ((bool)AppController.instance)
		{
			// `navControllerLink` records whether PageChange is subscribed; DoFade and
			// OnLocationOpen check it.
			AppController.instance.LocationOpen += OnLocationOpen;
		}
		if ((bool)NavController.instance)
		{
			NavController.instance.PageChange += OnPageOpen;
			navControllerLink = NavController.instance;
		}
	}

	private void OnDisable()
	{
		if ((bool)AppController.instance)
		{
			AppController.instance.LocationOpen -= OnLocationOpen;
		}
		if ((bool)NavController.instance)
		{
			NavController.instance.PageChange -= OnPageOpen;
			navControllerLink = null;
		}
	}

	private void Awake()
	{
		// The overlay survives scene loads, so a fade can cover a scene change.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		fadeColor = MasterData.PageChangeFadeColor;
		fadeColorOriginal = MasterData.PageChangeFadeColor;
		fadeTime = MasterData.PageChangeFadeTime;
		fadeEase = iTween.EaseType.linear;
		spinnerDelay = MasterData.PageChangeFadeSpinnerDelay;
		spinnerAngle = MasterData.PageChangeFadeSpinnerAngle;
	}

	private void Update()
	{
		if (loadImage.enabled)
		{
			// An angle of zero spins the image smoothly clockwise at one turn per second.
			// Otherwise it jumps in steps: with an angle of 30 it accumulates 360 degrees per
			// second and moves 30 degrees about 12 times a second, at most one step per frame.
			if (Mathf.Approximately(spinnerAngle, 0f))
			{
				spinnerEA.z = (Time.time - timeSpinnerStart) * -360f;
				loadImage.rectTransform.localEulerAngles = spinnerEA;
				return;
			}
			angleSpinnerSum += Time.deltaTime * 360f;
			if (angleSpinnerSum >= Mathf.Abs(spinnerAngle))
			{
				angleSpinnerSum -= Mathf.Abs(spinnerAngle);
				spinnerEA.z -= spinnerAngle;
				loadImage.rectTransform.localEulerAngles = spinnerEA;
			}
		}
	}

	private void OnPageOpen(object sender, PageChangeEventArgs e)
	{
		// A page that reports OPEN during a fade ends the fade at once.
		if (e.state == PageChangeEventArgs.PageChangeState.OPEN && fadeStarted)
		{
			FadeOut(0f);
		}
	}

	private void OnLocationOpen(object sender, LocationOpenEventArgs e)
	{
		// Subscribes late when no page controller existed at OnEnable, so that page events can
		// still end the running fade.
		if (fadeStarted && !navControllerLink && (bool)NavController.instance)
		{
			NavController.instance.PageChange += OnPageOpen;
			navControllerLink = NavController.instance;
		}
	}

	public void DoFade()
	{
		if (!fadeStarted)
		{
			// Tweens a value from 0 to 1 over fadeTime, and OnFadeUpdate turns it into the overlay
			// alpha.
			iTween.ValueTo(base.gameObject, iTween.Hash("from", 0f, "to", 1f, "delay", 0f, "time", fadeTime, "easetype", fadeEase, "onupdate", "OnFadeUpdate", "oncomplete", "OnFadeComplete"));
			// The spinner appears only when the screen is still covered after the fade-in, the
			// spinner delay and an extra 0.1 s.
			Invoke("SpinnerStart", fadeTime + spinnerDelay + 0.1f);
			fadeStarted = true;
			// The check first runs at 5 s and then every 5 s; once no fade is running, it cancels
			// itself.
			InvokeRepeating("CheckTimeout", 5f, 5f);
			if (!navControllerLink)
			{
				// With no page controller linked, no page event can end the fade, so the fade-out
				// is queued to start just after the fade-in.
				FadeOut(fadeTime);
			}
		}
	}

	public void CancelFade()
	{
		if (fadeStarted)
		{
			// Stops the running tweens and clears the overlay at once, with no fade-out.
			iTween.Stop(base.gameObject);
			backgroundImage.color = Color.clear;
			fadeStarted = false;
			if (IsInvoking("SpinnerStart"))
			{
				CancelInvoke("SpinnerStart");
			}
			loadImage.enabled = false;
		}
	}

	private void OnFadeUpdate(float newValue)
	{
		// Scales the configured alpha; for example, an alpha of 0.8 at tween value 0.5 gives 0.4.
		fadeColor.a = fadeColorOriginal.a * newValue;
		backgroundImage.color = fadeColor;
	}

	private void SpinnerStart()
	{
		if (!(loadImage.sprite == null))
		{
			// Resets the rotation state so that each spinner run starts upright.
			angleSpinnerSum = 0f;
			spinnerEA = Vector3.zero;
			loadImage.rectTransform.localEulerAngles = spinnerEA;
			timeSpinnerStart = Time.time;
			loadImage.enabled = true;
		}
	}

	private void FadeOut(float delay = 0f)
	{
		if (fadeStarted)
		{
			// Tweens from full value back to 0 after delay plus 0.1 s. Clearing `fadeStarted`
			// right away lets a later DoFade start a new cycle.
			iTween.ValueTo(base.gameObject, iTween.Hash("from", 1f, "to", 0f, "delay", delay + 0.1f, "time", fadeTime, "easetype", fadeEase, "onupdate", "OnFadeUpdate"));
			fadeStarted = false;
			if (IsInvoking("SpinnerStart"))
			{
				CancelInvoke("SpinnerStart");
			}
			loadImage.enabled = false;
		}
	}

	private void CheckTimeout()
	{
		// After a fade ends, the repeating check stops itself. During a fade, it ends the fade
		// once the current page reports `isVPageLoaded`.
		if (!fadeStarted)
		{
			CancelInvoke("CheckTimeout");
		}
		else if (AppController.CurrentPage != null && AppController.CurrentPage.isVPageLoaded)
		{
			UnifyDebugger.LogWarning("Removing fade on timeout because current VPage is loaded");
			FadeOut();
		}
	}
}
