/*
 * A static chapter-and-page map: one column per chapter, made of a cover tile, a chapter-number
 * label and PageCount+1 page tiles stacked below it. Start builds the map once from the current
 * subject and front, then places the current-page marker. Show reactivates the object and moves
 * the marker to the current chapter and page, while Hide only deactivates it.
 */
using UnityEngine;
using System;

public class HUDMap : MonoBehaviour
{
	public GameObject pagesContainer;
	public Transform pageTemplate;
	public Transform pageMarkerCurrent;
	public TextMesh chapterNumTemplate;
	public SolnonexButtonBase background;
	[HideInInspector]
	public HUDController controllerHUD;
	
	#region private variables
	private bool isShown;
	
	private Chapter[] chaptersArray;
	private Vector3 startPos = Vector3.zero;
	private Vector3 deltaH = Vector3.zero;
	private Vector3 deltaV = Vector3.zero;
	#endregion
	
	#region shared methods
	public bool Show() {
		if(!isShown) {
			gameObject.SetActive(true);
			// Re-places the marker on every show, so it follows navigation while the map was
			// hidden.
			this.SetCurrentPage(AppController.CurrentChapter.data.chapter.Index, AppController.CurrentPage.Index);
			isShown = true;
			return true;
		}
		return false;
	}
	
	public bool Hide() {
		if(isShown) {
			gameObject.SetActive(false);
			isShown = false;
			return true;
		}
		return false;
	}
	
	public bool ToggleShowHide() {
		bool newState = ((!isShown) ? Show() : Hide());
		return isShown;
	}
	#endregion
	
	#region unity methods
	void Awake () 
	{
	}
	
	void Start()
	{
		this.SetMap();
		this.SetCurrentPage(AppController.CurrentChapter.data.chapter.Index, AppController.CurrentPage.Index);
	}

	private void OnDestroy()
	{
	}
	#endregion
	
	#region private methods
	private void SetMap()
	{
		this.pageTemplate.gameObject.SetActive(true);
		this.chapterNumTemplate.gameObject.SetActive(true);
		
		// Creo un array de capítulos y miro la escala horizontal
		chaptersArray = AppController.CurrentSubject.GetChapters(AppController.CurrentFront).ToArray();
		float inBetweenWidth = pageTemplate.localScale.x/2.0f;
		// Columns are placed by chapter.Index, so they are centred when the indices run from 0 to
		// Length−1. Example: 3 chapters with a tile width of 10 give a gap of 5, deltaH.x 15 and
		// startPos.x −15, so the columns sit at −15, 0 and 15.
		startPos.x = -((chaptersArray.Length-1) * (pageTemplate.localScale.x+inBetweenWidth) / 2.0f);
		deltaV.y = pageTemplate.localScale.y + inBetweenWidth;
		deltaH.x = pageTemplate.localScale.x + inBetweenWidth;
		foreach (Chapter chapter in chaptersArray)
		{
			Vector3 chapterPos = startPos + chapter.Index * deltaH;
			// Creo uno para la portada
			GameObject covertemp = (GameObject) Instantiate(pageTemplate.gameObject);
			covertemp.transform.parent = pagesContainer.transform;
			covertemp.transform.localPosition = chapterPos;
			// Caso especial: el título de capítulo
			GameObject chapNumtemp = (GameObject) Instantiate(chapterNumTemplate.gameObject);
			chapNumtemp.transform.parent = pagesContainer.transform;
			chapNumtemp.transform.localPosition = chapterPos;
			chapNumtemp.GetComponent<TextMesh>().text = (chapter.Index+1).ToString();
			// Creo uno por página
			for (int i = 1; i < chapter.PageCount+2; i++)
			{
				GameObject temp = (GameObject) Instantiate(pageTemplate.gameObject);
				temp.transform.parent = pagesContainer.transform;
				temp.transform.localPosition = chapterPos - i * deltaV;
			}
		}

		this.pageTemplate.gameObject.SetActive(false);
		this.chapterNumTemplate.gameObject.SetActive(false);
	}
#endregion

#region inter-component methods

	public void SetCurrentPage(int chapterIndex, int pageIndex)
	{
		// Tile positions are relative to pagesContainer, so the container's local position is
		// added. Page index 0 lands on the cover tile, and each higher index moves one deltaV
		// down.
		Vector3 currentChapterPos = this.pagesContainer.transform.localPosition+(this.startPos  + chapterIndex * deltaH);
		Vector3 pageMarkerPos = currentChapterPos - pageIndex * deltaV;
		
		pageMarkerPos.z = -2.5f;
		pageMarkerCurrent.localPosition = pageMarkerPos;
	}
#endregion
}
