using UnityEngine;

/// <summary>
/// a simple monobehaviour class which renders a texture in the gui to display that the app is currently in trial mode 
/// </summary>
[ExecuteInEditMode]
public class TrialModeGUI : MonoBehaviour {

	public Texture2D waterMarkTexture;
	public float textureScale;
	public bool showTrialText;
	public Vector2 borderOffset;
	GUIStyle style;
	/// <summary>
	/// checks if app is in trial mode or not if in trial mode then kill this object as the whole purpose of this class has been served 
	/// </summary>
	public void OnEnable()
	{
		
		// Outside trial mode the component removes itself at once.
		if(!MasterData.TrialMode) 
		{
			DestroyImmediate(this);
		}
		style = new GUIStyle();
		// Every style state is set to white, so the label keeps one colour through hover, focus
		// and press.
		style.normal.textColor = 
			style.onActive.textColor =
			style.active.textColor =
			style.onFocused.textColor =
			style.focused.textColor = 
			style.onHover.textColor = 
			style.hover.textColor = 
			style.onNormal.textColor =
			style.normal.textColor = Color.white;
	} 
	/// <summary>
	/// draws the GUI texture if app is in trial mode 
	/// </summary>
	public void OnGUI()
	{
		// Checked again each frame in case trial mode is turned off after enabling.
		if(!MasterData.TrialMode) 
		{			
			return;
		}
		if (showTrialText) {
			GUILayout.Label(TextManager.GetText("Trial Mode"),style);
		}
		if(waterMarkTexture != null)
		{
			// A zero or negative scale falls back to 1 so the watermark never vanishes or flips.
			if(textureScale<=0)
			{
				textureScale = 1;
			}
			Vector2 area = new Vector2(waterMarkTexture.width*textureScale, waterMarkTexture.height*textureScale);

			// No watermark is drawn in these two scenes.
			if(Application.loadedLevelName != "DRM" && Application.loadedLevelName != "Loader")
			{
				// Anchors to the bottom-right corner. A negative border offset is clamped to 0 so
				// the texture stays on screen. Example: a 100x50 texture at scale 2 with offset
				// (10,10) on a 1920x1080 screen sits at (1710,970).
				Rect rect = new Rect( Screen.width-area.x-Mathf.Max(borderOffset.x, 0f),
				                     Screen.height-area.y-Mathf.Max(borderOffset.y, 0f),
				                     area.x,
				                     area.y);
				GUI.DrawTexture(rect,waterMarkTexture);
			}
		}
	}



}
