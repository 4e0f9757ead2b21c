/*
 * A search panel. Tapping the query field opens the platform keyboard, and Update mirrors its text
 * into the query TextMesh and moves the caret object past the rendered text. A trailing newline or
 * the search button closes the keyboard and runs FillSearchList. That method lists
 * SearchInCurrentNotebook results vertically in a scroll container, each wired to
 * OnResultItemPress. A pressed result is highlighted, the previous one is unhighlighted through a
 * static shared across instances, and the result's location is opened. Hide deactivates the panel
 * and clears the results.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HUDSearch : MonoBehaviour
{
	// Elements
	public GameObject resultsContainer;
	public Transform carriage;
	public Transform resultTemplate;
	public SolnonexButtonBase queryBackground;
	public SolnonexButtonBase buttonSearch;
	public SolnonexButtonBase buttonClear;
	public TextMesh textQuery;
	public TextMesh textResultTitle;
	public TextMesh textResultNum;

	#region private variables
	private bool isShown;

	private SolnonexScrollableContainer	scrollContainer {
		get { return resultsContainer.GetComponent<SolnonexScrollableContainer>(); }
	}
	private MaskWindow maskWindow {
		get { return resultsContainer.transform.parent.GetComponent<MaskWindow>(); }
	}

	private Vector3 		containerStartPos;
	private Vector3			startPos;
	private Vector3			deltaV;
	
	// Keyboard
	private PIKeyboard keyboard;

	// Item
	private static SearchItemBehaviour clickedItem;
	#endregion
	
	#region public methods
	public bool Show() {
		if(!isShown) {
			gameObject.SetActive(true);
			isShown = true;
			return true;
		}
		return false;
	}
	
	public bool Hide() {
		if(isShown) {
			gameObject.SetActive(false);
			this.ClearSearchList();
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
		// Recorded once; every fill restores the container to this position.
		containerStartPos = scrollContainer.transform.localPosition;
		// Query en Query
		queryBackground.Activate += new System.EventHandler<System.EventArgs>(this.OnQueryPress);
		// Botón buscar
		buttonSearch.Activate += new System.EventHandler<System.EventArgs>(this.OnSearchPress);
		// Botón borrar
		buttonClear.Activate += new System.EventHandler<System.EventArgs>(this.OnClearPress);
	}

	void Start() 
	{		
		// Valores iniciales
		textQuery.text = string.Empty;
		textResultTitle.text = TextManager.GetText("Search results");
		textResultNum.text = string.Empty;
		// Obtenemos la referencia al teclado
		keyboard = PlatformManagerFactory.GetKeyboard();
	}

	void Update()
	{
		// The keyboard comes from Start and is polled every frame while active.
		if(keyboard.isActive) {
			string newText = keyboard.GetText();
			// A trailing newline or carriage return acts as Enter. The search uses textQuery,
			// which still holds the last text without the line break.
			if(newText.EndsWith("\n") || newText.EndsWith("\r")) {
				this.OnSearchPress(null, null);
			} else {
				// PasoTexto
				textQuery.text = newText;
				// Movemos carriage
				carriage.position = new Vector3(
					textQuery.transform.localPosition.x+textQuery.GetComponent<Renderer>().bounds.size.x+carriage.localScale.x, 
					carriage.position.y, 
					carriage.position.z
				);
				// Adicional: ponemos el carriage un poco más
				if(textQuery.text.EndsWith(" "))
				{
					// Counts trailing spaces so the caret moves further for each one. Example: "ab
					// " ends with spaces=2, a shift of 6 caret widths. The spaces < Length bound
					// stops "   " at 3.
					int spaces = 1;
					for(;	spaces < textQuery.text.Length && 
							textQuery.text.Substring(0, textQuery.text.Length-spaces).EndsWith(" ");
							spaces++)  { /* CUIDADO */ }
					carriage.Translate(carriage.localScale.x*3.0f*spaces, 0.0f, 0.0f);
				}
			}
		}
	}

	private void OnDestroy()
	{
	}
	#endregion

	#region private methods
	private void OnQueryPress (System.Object sender, System.EventArgs e) 
	{
		// Opens the keyboard with the current query so editing continues from it.
		this.keyboard.OpenKeyboard(this.textQuery.text);
		this.carriage.gameObject.SetActive(true);
	}

	private void OnSearchPress (System.Object sender, System.EventArgs e)
	{
		this.keyboard.CloseKeyboard();
		this.carriage.gameObject.SetActive(false);
		// Reads textQuery after the keyboard closes, which is also the path taken by Enter.
		this.StartCoroutine(this.FillSearchList(this.textQuery.text));
	}
	
	private void OnClearPress (System.Object sender, System.EventArgs e) 
	{
		this.keyboard.ClearText();
		this.textQuery.text = string.Empty;
	}

	private void OnResultItemPress (System.Object sender, System.EventArgs e) 
	{
		// The previous item is unhighlighted first. Being static, it is shared by all panels and
		// survives list rebuilds.
		if(clickedItem != null) clickedItem.OnClick(false);
		clickedItem = (sender as SolnonexButtonBase).GetComponent<SearchItemBehaviour>();
		clickedItem.OnClick(true);
		// Refreshes the mask so the highlight change is redrawn.
		maskWindow.ForceRefresh();
        if (AppController.instance != null) AppController.instance.OpenLocation(clickedItem.location);
	}

	private IEnumerator FillSearchList(string query)
	{
		this.ClearSearchList();
		// Destroy is applied at the end of the frame, so the old results are gone before the new
		// ones are added.
		yield return new WaitForEndOfFrame();

		// The query is trimmed and split on single spaces, so repeated inner spaces yield empty
		// terms.
		SearchLesson[] searchArray = SearchLesson.SearchInCurrentNotebook(query.Trim().Split(' '));
		textResultNum.text = searchArray.Length.ToString("F0");
		
		this.resultTemplate.gameObject.SetActive(true);
		
		this.startPos.y = 0;
		// The step is the template collider height plus inBetweenSpace. Example: a height of 40
		// and a spacing of 10 place the results at y = 0, −50, −100.
		this.deltaV.y = (resultTemplate.GetComponent<Collider>() as BoxCollider).size.y+scrollContainer.inBetweenSpace;
		int i = 0;
		foreach (SearchLesson searchResult in searchArray)
		{
			var result = (GameObject) Instantiate(this.resultTemplate.gameObject);
			result.transform.parent = this.resultsContainer.transform;
			result.transform.localPosition = this.startPos - i++ * this.deltaV;
			result.GetComponent<SolnonexButtonBase>().Activate += new System.EventHandler<System.EventArgs>(this.OnResultItemPress);
			result.GetComponent<SearchItemBehaviour>().Set(this, searchResult);
        }

		this.resultTemplate.gameObject.SetActive(false);
		scrollContainer.transform.localPosition = containerStartPos;
		scrollContainer.Restart();
		yield return new WaitForEndOfFrame();
		maskWindow.ForceRefresh();
    }

	private void ClearSearchList()
	{
		
		// Borramos lo que hubiera
		foreach (Transform a in resultsContainer.transform)
		{
			// Destroy takes effect at the end of the frame, which is why FillSearchList waits
			// after this.
			Destroy (a.gameObject);
		}
		// Borramos el número de resultados
		this.textResultNum.text = string.Empty;
	}
	#endregion
}
