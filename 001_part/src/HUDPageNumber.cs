/*
 * A vertical column of page markers for the current chapter, with a highlighted current marker and
 * a number label. Opening any location shows the column: the markers are rebuilt when the path
 * changes, and the column fades in through iTween's value callback. Update counts the time since
 * the last Show and fades the column out once animationTime plus maxShowTime has passed. The fade
 * writes alpha to the first marker's shared material, which clones of the template share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HUDPageNumber : MonoBehaviour
{
	public GameObject markersContainer;
	public Transform pageMarkerTemplate;
	public Transform pageMarkerCurrent;
	public TextMesh pageMarkerNumber;
	
	public float animationTime = 1.0F;
	public float maxShowTime = 1.0f;

	#region private variables
	private Vector3 startPosition;
	private float currentShowTime;
	private bool isShown;

	private Vector3 startPos = Vector3.zero;
	private Vector3 deltaPosV = Vector3.zero;
	private Vector3 deltaPosH = Vector3.zero;
	
	private List<Transform> markerList = new List<Transform>();
	#endregion
	
	#region shared methods
	public bool Show() {
		// Every call moves the marker and restarts the timer, even when already shown, so each new
		// location extends the visible time.
		this.SetCurrentPage(AppController.CurrentPage.Index);
		currentShowTime = 0.0f;
		if(!isShown) {
			// The fade starts from the current alpha, so a Show during a fade-out continues from
			// that point. This needs at least one marker, which Start builds.
			float from = markerList[0].GetComponent<Renderer>().sharedMaterial.GetColor("_Color").a;
			Hashtable args = new Hashtable();
			args.Add("name", "HUDPageNumber");
			args.Add("from", from);
			args.Add("to", 1.0f);
			args.Add("time", animationTime);
			// iTween calls OnValueUpdate by name on each step with the current value.
			args.Add("onupdate", "OnValueUpdate");
			iTween.ValueTo(gameObject, args);
			isShown = true;
			return true;
		}
		return false;
	}
	
	public bool Hide() {
		if(isShown) {
			Hashtable args = new Hashtable();
			args.Add("name", "HUDPageNumber");
			args.Add("from", 1.0f);
			args.Add("to", 0.0f);
			args.Add("time", animationTime);
			args.Add("onupdate", "OnValueUpdate");
			iTween.ValueTo(gameObject, args);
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
		// A per-instance material copy, so fading the number does not change other users of that
		// material.
		this.pageMarkerNumber.GetComponent<Renderer>().sharedMaterial = new Material(this.pageMarkerNumber.GetComponent<Renderer>().sharedMaterial);
	}

	void Start()
	{
		this.SetMarkers();
		// Alpha 0 keeps everything invisible until the first Show.
		this.OnValueUpdate(0.0f);
		startPosition = transform.localPosition;

		#region listeners
		if(AppController.instance != null) AppController.instance.LocationOpen += new System.EventHandler<LocationOpenEventArgs>(this.OnLocationOpen);
		#endregion
	}

	void Update()
	{
		// Example: with animationTime 1 and maxShowTime 1, Hide runs once more than 2 seconds have
		// passed since the last Show. The counter stops growing after that.
		if(this.currentShowTime <= this.animationTime+this.maxShowTime) {
			this.currentShowTime += Time.deltaTime;
		} else {
			if(isShown) {
				this.Hide();
			}
		}
	}

	private void OnDestroy()
	{
		if(AppController.instance != null) AppController.instance.LocationOpen -= new System.EventHandler<LocationOpenEventArgs>(this.OnLocationOpen);
	}

	private void OnLocationOpen(System.Object sender, LocationOpenEventArgs args)
	{
		if(args.State == LocationOpenEventArgs.LocationOpenState.OPENED)
		{
			string[] oldLoc = args.OldLocation.Split('/');
			string[] newLoc = args.NewLocation.Split('/');
			// Markers are rebuilt when any of the first four path segments differ, or when either
			// path has fewer than four, such as a chapter location.
			if(newLoc.Length < 4 || oldLoc.Length < 4 || newLoc[3] != oldLoc[3] || newLoc[2] != oldLoc[2] || newLoc[1] != oldLoc[1] || newLoc[0] != oldLoc[0])
			{
				this.SetMarkers();
			}
			// Shows on every opened location, whether or not the markers were rebuilt.
			this.Show ();
		}
	}
	#endregion
	
	#region private methods
	private void OnValueUpdate(float newValue)
	{
		Color color = markerList[0].GetComponent<Renderer>().sharedMaterial.GetColor("_Color");
		color.a = newValue;
		markerList[0].GetComponent<Renderer>().sharedMaterial.SetColor("_Color", color);
		pageMarkerCurrent.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", color);
		pageMarkerNumber.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", color);
	}

	private void SetMarkers()
	{
		this.pageMarkerTemplate.gameObject.SetActive(true);;

		// Needs PageCount+2 markers. Existing ones are reused, and only the difference is created
		// or destroyed: 5 pages with 9 markers already present destroys the last 2.
		int markerNumber = AppController.CurrentChapter.data.chapter.PageCount + 2;
		int toCreate = markerNumber - markerList.Count;
		
		if(toCreate>0) {
			for (int i = 0; i < toCreate; i++)
			{
				GameObject temp = (GameObject) Instantiate(this.pageMarkerTemplate.gameObject);
				temp.transform.parent = this.markersContainer.transform;
				markerList.Add(temp.transform);
			}
		} else if(toCreate<0) {
			for (int i = toCreate; i < 0; i++)
			{
				Destroy(markerList[markerList.Count-1].gameObject);
				markerList.RemoveAt((markerList.Count-1));
			}
		}
			
		// Centres the column vertically. Example: 7 markers of height 10 give startPos.y 30, so
		// the markers sit at 30, 20, …, −30. The label is offset half a marker width to the right.
		startPos.y = (markerList.Count-1) * this.pageMarkerTemplate.localScale.y / 2.0f;
		this.deltaPosV.y = this.pageMarkerTemplate.localScale.y;
		this.deltaPosH.x = this.pageMarkerTemplate.localScale.x / 2.0f;
		
		for (int i = 0; i < markerList.Count; i++) {
			markerList[i].localPosition = this.startPos - i * this.deltaPosV;
		}

		// Disable caster
		this.pageMarkerTemplate.gameObject.SetActive(false);
	}
	#endregion
	
	#region inter-component methods

	public void SetCurrentPage(int pageIndex)
	{
		// Uses the layout from the last SetMarkers; page 0 is the top marker and the label shows
		// pageIndex+1.
		Vector3 pageMarkerPos = this.startPos - pageIndex * deltaPosV;
		this.pageMarkerCurrent.localPosition = pageMarkerPos;
		this.pageMarkerNumber.transform.localPosition = pageMarkerPos + deltaPosH;
		this.pageMarkerNumber.text = (pageIndex + 1).ToString();
	}
	#endregion
}
