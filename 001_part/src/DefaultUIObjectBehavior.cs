using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DefaultUIObjectBehavior : MonoBehaviour {
	public LayoutElement            mask;                       //Layout element that holds the RawImage.
	public VerticalLayoutGroup      contentVerticalLayoutGroup; //Vertical Layout Group element that hold the texts of the 360 Object.
	public Text                     title;                      //Title Text (title of a 360 Object).
	public Text                     contentText;                //Content Text of the 360 Object.
	public Sprite                   plusSprite;         		//Plus image of the 360 Object.
	public Sprite                   MinusSprite;          		//Minus image of the 360 Object
	public Image                    buttonSign;         		//Image with the positive and negative sign.
	public RawImage                 contentImage;       		//Raw image of the 360 Object.
	public float                    toggleContentPeriod = 0.5f; //Period to scale the content when toggling the information box (in seconds).

	/// <summary>
	/// These flags remember the intended visibility. A temporary toggle changes only the object,
	/// not the flag.
	/// </summary>
	private bool showContentText = true;   			//Show content text of 360 Object.
	private bool showContentImage = true;        	//Show the image of the 360 Object.
	/// <summary>
	/// Fixed title height. It also forms part of the expanded mask height.
	/// </summary>
	private float    preferredTitleHeight         = 50F;
	private bool objectIsActive = false;

	public void SetTitle( string text ) {
		title.text                                                       = text;
		title.gameObject.GetComponent<LayoutElement>().minHeight = preferredTitleHeight;
	}

	public void SetContentText( string text ) {
		contentText.text = text;
	}

	public void SetContentImage( Texture texture ) {
		contentImage.texture       = texture;
		LayoutElement layoutImages = contentImage.gameObject.GetComponent<LayoutElement>();
		// Sizes the layout to the texture's pixel size. A null texture throws here.
		layoutImages.preferredWidth  = texture.width;
		layoutImages.preferredHeight = texture.height;
	}

	public void ToogleContentText( bool turnOn, bool isTemporary = false ) {
		if ( contentText.gameObject.activeSelf != turnOn )
			contentText.gameObject.SetActive( turnOn );

		if ( !isTemporary )
			showContentText = turnOn;
	}

	public void ToogleContentImage( bool turnOn, bool isTemporary = false ) {
		if ( contentImage.gameObject.activeSelf != turnOn )
			contentImage.gameObject.SetActive( turnOn );

		if ( !isTemporary )
			showContentImage = turnOn;
	}

	public void ToggleContent() {
		if ( !objectIsActive ) {
			objectIsActive = true;
			// Stops any running tween first, so an earlier animation cannot keep writing the mask
			// height.
			iTween.Stop( gameObject );
			buttonSign.sprite = MinusSprite;
			Hashtable hashtable01 = iTween.Hash( new object[8] {
				"from"
				, mask.preferredHeight
				, "to"
				, preferredTitleHeight + contentVerticalLayoutGroup.preferredHeight + 120
				, "time"
				, toggleContentPeriod
				,"onupdate"
				,"ChangeContentMaskHeigh"
			} );
			iTween.ValueTo( gameObject,  hashtable01 );
		}
		else {
			objectIsActive = false;
			iTween.Stop( gameObject );
			buttonSign.sprite = plusSprite;
			Hashtable hashtable02 = iTween.Hash( new object[8] {
				"from"
				, mask.preferredHeight
				, "to"
				, 128f
				, "time"
				, toggleContentPeriod
				,"onupdate"
				,"ChangeContentMaskHeigh"
			} );
			iTween.ValueTo( gameObject, hashtable02 );
		}
	}

	/// <summary>
	/// Applies the state at once, with no tween. Any tween already running is not stopped.
	/// </summary>
	public void ToggleContent(bool showContent) {
		if(!showContent) {
			objectIsActive = false;
			buttonSign.sprite = plusSprite;
			mask.preferredHeight = 128;
		} else {
			objectIsActive = true;
			buttonSign.sprite = MinusSprite;
			mask.preferredHeight = preferredTitleHeight + contentVerticalLayoutGroup.preferredHeight + 120;
		}
	}

	private void ChangeContentMaskHeigh( float newValue ) {
		mask.preferredHeight = newValue;
	}
}
