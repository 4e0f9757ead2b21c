/*
 * Shows one search result. Set fills the title and description meshes and keeps the result's
 * location, and OnClick fades the background in when active or out when not, over 0.2 seconds.
 */
using UnityEngine;

public class SearchItemBehaviour : MonoBehaviour
{
	#region ASSOCIATED OBJECTS
		public GameObject		background;
		[HideInInspector]
		public string			location;
		public TextMesh			titleMesh;
		public TextMesh			descriptionMesh;
	
		private HUDSearch		searchHUD;
	#endregion
	
	
	
	#region INTERACTIVE FUNCTIONS
		public void OnClick(bool active)
		{
			iTween.FadeTo(background.gameObject, (!active) ? 0 : 1, 0.2f);
		}
	#endregion
	
	
	#region METHODS
		public void Set(HUDSearch master, SearchLesson searchResult)
		{
			searchHUD = master;
			location = searchResult.m_Location;
			titleMesh.text = searchResult.m_Title;
			descriptionMesh.text = searchResult.m_Description;
		}
	#endregion
}
