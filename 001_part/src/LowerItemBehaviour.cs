/*
 * Data for one lower-bar item. Set records the owning bar, the cover location and the chapter
 * theme.
 */
using UnityEngine;

public class LowerItemBehaviour : MonoBehaviour
{
	#region OBJECT INFORMATION
		[HideInInspector]
		public string location;
		[HideInInspector]
		public string theme;
		[HideInInspector]
		public Texture coverTexture;
	#endregion
	
	
	#region ASSOCIATED OBJECTS
		private HUDLowerBar lowerHUD;
	#endregion

	
	
	#region METHODS
		public void Set(HUDLowerBar master, string coverLocation, string chapterTheme, Texture coverTexture)
		{
			lowerHUD = master;
			location = coverLocation;
			theme = chapterTheme;
		}
	#endregion
}
