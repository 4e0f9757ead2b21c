/*
 * Builds a vertical list of notebook buttons for the current book from MasterData, alternating
 * right and left prefabs and skipping hidden notebooks. Touching a button either starts an in-app
 * purchase or calls the notebook trigger's Dispatch. Start clears the static startFinished flag on
 * entry and sets it on both exits, so other code can poll it. Purchase and restore results
 * register the returned item IDs with one lazily created PIInApp. A "Restore Purchases" button is
 * drawn only when some notebook of the book has an in-app ID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class NotebookIndex : MonoBehaviour {

	public TriggerBehaviour RightItemPrefab;
	public TriggerBehaviour LeftItemPrefab;
	[HideInInspector]
	public DownloadController m_DownloadController;
	/// <summary>
	/// Vertical spacing subtracted from y for each shown item.
	/// </summary>
	public float offset;

	public static bool startFinished = false;
	TriggerBehaviour lastNotebookTriggered;
	private PIInApp inApp;
	private bool hasInApp;

	// Use this for initialization
	void Start ()
	{
		startFinished = false;
		m_DownloadController = FindObjectOfType (typeof(DownloadController)) as DownloadController;
		Vector3 transformLocation = Vector3.zero;
		if (MasterData.m_sNotebooks == null || MasterData.m_sNotebooks.Count == 0) {
			UnifyDebugger.LogError ("NotebookIndex.Start(): MasterData.m_sNotebooks == null || MasterData.m_sNotebooks.Count == 0");
			startFinished = true;
			return;
		}
		List<Notebook> notebookList = new List<Notebook>();
		// A missing prefix or a null entry yields an empty list, so no items are built and
		// hasInApp ends false.
		if (!MasterData.m_sNotebooks.TryGetValue (MasterData.m_sCurrentBook.Prefix, out notebookList) || notebookList == null)
			notebookList = new List<Notebook>();
		TriggerBehaviour notebook;
		int livingIndex = 0;
		foreach(Notebook notebookItem in notebookList){
			if (notebookItem.m_BuildState == Notebook.NotebookBuildState.Hidden)
				continue;
			// Only shown notebooks are counted, and the increment runs first: the first shown item
			// gets 1 and the right prefab, the second gets 2 and the left, so hidden entries don't
			// break the alternation.
			if (++livingIndex % 2 == 0) {
				notebook = Instantiate (LeftItemPrefab);
			}else{
				notebook = Instantiate (RightItemPrefab);
			}
			notebook.gameObject.SetActive (true);
			notebook.transform.parent = transform;
			notebook.transform.localPosition = transformLocation;
			if(notebook.GetComponent<SolnonexIndexedLabel>() != null)
			{
				notebook.GetComponent<SolnonexIndexedLabel>().indexText = notebookItem.Acronym;
				notebook.GetComponent<SolnonexIndexedLabel>().labelText = notebookItem.Name;
			}
			// Both prefabs need children with these names; if one is absent, FindChild returns
			// null and the next member access throws.
			TextMesh label = notebook.gameObject.transform.FindChild("Downloading_Text").gameObject.GetComponent<TextMesh>();
			Material material = notebook.gameObject.transform.FindChild("Loading_Bar_Enabled").GetComponent<Renderer>().material;
			// Intern and Download set _Cutoff to 0 and Unavailable sets it to 1; other states
			// leave the material unchanged.
			switch(notebookItem.m_BuildState)
			{
				case Notebook.NotebookBuildState.Intern:
					label.text = TextManager.GetText("Available");
					material.SetFloat("_Cutoff",0F);
					break;
				case Notebook.NotebookBuildState.Download:
					material.SetFloat("_Cutoff",0F);
					if(notebookItem.GetDownloadState() == Notebook.NotebookDownloadState.InProgress)
					{
						notebook.transform.FindChild("Downloading_Animation").gameObject.SetActive(true);
					}
					break;
				case Notebook.NotebookBuildState.Unavailable:
					label.text = TextManager.GetText("Unavailable");
					material.SetFloat("_Cutoff",1F);
					break;
				default:
					break;
			}

			notebook.SetLocation(notebookItem.Location);
			notebook.GetComponent<SolnonexButtonBase>().Activate+=OnItemTouched;
			// With offset 2, items sit at local y 0, -2, -4.
			transformLocation.y -= offset;
		}

		hasInApp = notebookList.Any (nb => !string.IsNullOrEmpty (nb.m_inAppID));

		startFinished = true;
	}
	public TriggerBehaviour GetNotebookTrigger(string nbPrefix)
	{
		foreach (Transform tf in transform)
		{
			TriggerBehaviour notebook = tf.GetComponent<TriggerBehaviour>();
			// Matches "bookPrefix/nbPrefix" among direct children only, so for book "A" and
			// nbPrefix "n1" the path must be "A/n1"; returns the first match, or null.
			if(notebook != null && notebook.path == MasterData.m_sCurrentBook.Prefix + "/" + nbPrefix)
			{
				return notebook;
			}
		}
		return null;
	}

	private void OnItemTouched(object sender, EventArgs args)
	{
		SolnonexButtonBase button = sender as SolnonexButtonBase;
		TriggerBehaviour notebook = button.GetComponent<TriggerBehaviour>();

		lastNotebookTriggered = notebook;

		UnifyDebugger.Log("Touched MainMenu notebook: '" + notebook.path + "'");
		// Matched by Location, the same value given to SetLocation in Start.
		Notebook notebookInfoItem = MasterData.GetNotebooks (MasterData.m_sCurrentBook).Where (nb => nb.Location == notebook.path).FirstOrDefault ();

		// Created on first use here or from the restore button.
		if (this.inApp == null) {
			this.inApp = PlatformManagerFactory.GetInApp ();
		}
		// If this notebook has an inApp ID and is not registered, prompt the user to purchase it
		if (!string.IsNullOrEmpty (notebookInfoItem.m_inAppID) && !inApp.IsItemRegistered (notebookInfoItem.m_inAppID)) {
			inApp.BuyItem (notebookInfoItem.m_inAppID, this.OnInAppResult);
		} else
		if(notebookInfoItem.m_BuildState == Notebook.NotebookBuildState.Download)
		{
			// A Download notebook dispatches only when it is Ready and has no updates; otherwise
			// the touch does nothing.
			if(notebookInfoItem.GetDownloadState() == Notebook.NotebookDownloadState.Ready)
			{
				if(!notebookInfoItem.hasUpdates)
				{
					notebook.Dispatch();
				}
			}

		}
		else if(notebookInfoItem.m_BuildState != Notebook.NotebookBuildState.Unavailable)
		{
			// Intern and any other state that is not Unavailable dispatch directly.
			notebook.Dispatch();
		}
	}
	private void OnInAppResult(InAppResultArgs resultArgs) 
	{
		UnifyDebugger.Log("OnInAppResult: " + resultArgs.inAppResult.ToString());

		// Only finished purchases and refreshes register items; other results are just logged.
		switch(resultArgs.inAppResult) 
		{
		case PIInApp.InAppResult.PurchaseFinished:
 		case PIInApp.InAppResult.ItemsRefreshFinished:
			foreach(var item in resultArgs.inAppItems) 
			{
				this.inApp.RegisterItem(item.id);
			}
 			
			return;
		}
	}
	void OnGUI()
	{
		if (!hasInApp) {
			return;
		}

		GUILayout.BeginVertical ();
		// Pushes the button to 80% of screen height and centres it at half the screen width.
		GUILayout.Space (Screen.height * 0.8f);
		GUILayout.BeginHorizontal ();
		GUILayout.Space (Screen.width * 0.25f);
		if (GUILayout.Button ("Restore Purchases", GUILayout.Width (Screen.width * 0.5f), GUILayout.Height(Screen.height * 0.05f))) {
			if (this.inApp == null) {
				this.inApp = PlatformManagerFactory.GetInApp ();
			}
			this.inApp.RestorePurchases (this.OnInAppResult);
		}
		GUILayout.Space (Screen.width * 0.25f);
		GUILayout.EndHorizontal ();
		GUILayout.Space (Screen.height * 0.2f);
		GUILayout.EndVertical ();
	}
}
