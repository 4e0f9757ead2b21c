/*
 * Holds the settings of a QR code mark placed on a page: description, image size and transparency.
 * GetQRCodeImageData bundles these with bookName, identifier and URL. On instantiation it keeps at
 * most one such mark per page and copies its URL from MasterData. It adds no actions or events
 * beyond the base lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QRCodeComponent : BaseComponent 
{
	#region QR Code

	[SuperTriggerPropertyAttribute(descriptionPropertyName, descriptionPropertyDesc)]
	public string description
	{
		get { return _description; }
		set { _description = value; }
	}

	[SuperTriggerPropertyAttribute(sizePropertyName, sizePropertyDesc)]
	public QRCodeImageSizes size
	{
		get { return _size; }
		set { _size = value; }
	}

	[SuperTriggerPropertyAttribute(transparencyPropertyName, transparencyPropertyDesc)]
	public ImageTransparencyPattern transparency
	{
		get { return _transparency; }
		set { _transparency = value; }
	}


	#endregion QR Code

	#region Exposable Names

	#region QR Code

	private const string descriptionPropertyName = "Description";
	private const string descriptionPropertyDesc = @"Description for the <b>Description</b> property.";

	private const string sizePropertyName = "Size";
	private const string sizePropertyDesc = @"Description for the <b>Size</b> property.";

	private const string transparencyPropertyName = "Transparency";
	private const string transparencyPropertyDesc = @"Description for the <b>Transparency</b> property.";

	#endregion QR Code


	#endregion Exposable Names


	#region Fields

	[HideInInspector][SerializeField]
	private string _description = string.Empty;

	[HideInInspector][SerializeField]
	private QRCodeImageSizes _size = QRCodeImageSizes.SIZE_256;

	[SerializeField][HideInInspector]
	private ImageTransparencyPattern _transparency;

	#endregion Fields

	#region Engine

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start ()
	{
		base.Start();
	}

	#endregion Engine

	#region componentHooks

	/// <summary>
	/// A new data object is built on every call. Later edits to the component do not change objects
	/// that were returned earlier. identifier is taken from the base component.
	/// </summary>
	public QRCodeImageData GetQRCodeImageData()
	{
		return new QRCodeImageData()
			{
				bookName = bookName,
				identifier = identifier,
				description = description,
				size = size,
				transparency = transparency,
				URL = URL
			};
	}

	public string bookName;
	public string URL;

	public override void Reset()
	{
	}

	public override string name
	{
		get { return "QR Code Mark"; }
	}

	public override void OnInstantiate()
	{
		base.OnInstantiate();

		// The search includes inactive objects, and the result counts this component too. A length
		// above 1 therefore means the page already has another QR code mark, and this new object
		// is destroyed.
		QRCodeComponent[] contents = GetPage().GetComponentsInChildren<QRCodeComponent>(true);
		if(contents.Length>1)
		{
			GameObject.DestroyImmediate(gameObject);
		}

		// The URL is copied from MasterData once, at instantiation, and is not refreshed
		// afterwards.
		URL = MasterData.QRCodeURL;

		OnCluster();
	}

	public override Texture GetMainTexture()
	{
		return null;
	}

	public override BoxCollider GetMainCollider()
	{
		return null;
	}

	public override Vector2 GetMainSize()
	{
		return Vector2.zero;
	}

	public override void OnRevert()
	{
	}

	public override void UpdateCollider()
	{

	}

	public override void OnCluster()
	{

	}

	protected override void HideColliders_Child()
	{
	}

	protected override void HideMeshes()
	{
	}
	#endregion

	#region IActionTrigger

	public override Dictionary<string, Action> actionsList 
	{
		get
		{ 
			// Copies the base actions unchanged. The empty initializer adds no actions of its own.
			if (_actionsList == null)
				_actionsList = new Dictionary<string, Action> (base.actionsList) { 
				};
			return _actionsList;
		}
	}

	#endregion IActionTrigger

	#region IEventProvider

	public override Dictionary<string, EventHandler<EventArgs>> eventsList 
	{
		get
		{ 
			// Copies the base events unchanged. This mark exposes no events of its own.
			if (_eventsList == null)
				_eventsList = new Dictionary<string, EventHandler<EventArgs>> (base.eventsList) { 
				};
			return _eventsList;
		}
	}

	#endregion IEventProvider
}
