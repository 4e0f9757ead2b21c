using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Linq;
using UnityEngine.UI;
using TouchScript.Gestures;
public class CrosswordContainer : MonoBehaviour {

	public Text hintText;
	public GameObject HintButtonPrefab;

	public GameObject LetterPrefab;
	public GameObject WordButtonPrefab;
	public GameObject WordNumberPrefab;

	public GameObject HintList;

	public Sprite verticalHintText;

	public GameObject KeyboardPanel;

	public List<Word> hWordList = new List<Word> ();
	public List<Word> vWordList = new List<Word> ();

	private Word lastSelected ;
	public int maxX = 20 ;
	public int maxY = 20 ;

	public float tileSize = 20 ;

	private bool zoomed = false;


	private List<LetterField> firstLetters = new List<LetterField>(); 
	private int extraSize=1;

	private int wordCount;
	public float hintCount;

	public AudioClip WinSound ;
	public AudioClip LoseSound ;
	public AudioClip RightWordSound ;
	public AudioClip WrongWordSound ;
	public AudioClip TypeSound ;

	public CrosswordController myController;

	public TextAsset _xmlfile;

	void Awake(){
		
		 
	}

	public void ResetFirstLetters(){
		firstLetters.Clear ();
	}
	public TextAsset XmlFile{
		set{ _xmlfile= value;}
	}

	public void playButtonSound(){
		
	}

	// Use this for initialization
	void Start () { 
	
	}

	public void LoadXMLCrossword(){
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(_xmlfile.text);


		XmlNode horizontal= xmlDoc.GetElementsByTagName("Horizontal")[0];

		maxX = int.Parse(horizontal.SelectSingleNode("size").InnerText);

		foreach (XmlNode wordNode in horizontal.SelectNodes("Word")) {

			Word.DIRECTIONS direction = Word.DIRECTIONS.RIGHT;
			string dir = wordNode.SelectSingleNode ("direction").InnerText;
			if (string.Equals (dir, "UP")) {
				direction = Word.DIRECTIONS.UP;
			}
			if (string.Equals (dir, "DOWN")) {
				direction = Word.DIRECTIONS.DOWN;
			}
			if (string.Equals (dir, "LEFT")) {
				direction = Word.DIRECTIONS.LEFT;
			}
			if (string.Equals (dir, "RIGHT")) {
				direction = Word.DIRECTIONS.RIGHT;
			}
			hWordList.Add(new Word(
				int.Parse(wordNode.SelectSingleNode("x").InnerText), 
				int.Parse(wordNode.SelectSingleNode("y").InnerText), 
				wordNode.SelectSingleNode ("name").InnerText,  
				direction, 
				wordNode.SelectSingleNode("hint").InnerText, 
				int.Parse(wordNode.SelectSingleNode("number").InnerText)));
			wordCount++;
			UnifyDebugger.Log (wordCount);
		}


		XmlNode vertical = xmlDoc.GetElementsByTagName("Vertical")[0];
		maxY = int.Parse(vertical.SelectSingleNode("size").InnerText);

		foreach (XmlNode wordNode in vertical.SelectNodes("Word")) {
		
			Word.DIRECTIONS direction = Word.DIRECTIONS.RIGHT;
			string dir = wordNode.SelectSingleNode ("direction").InnerText;
			if (string.Equals (dir, "UP")) {
				direction = Word.DIRECTIONS.UP;
			}
			if (string.Equals (dir, "DOWN")) {
				direction = Word.DIRECTIONS.DOWN;
			}
			if (string.Equals (dir, "LEFT")) {
				direction = Word.DIRECTIONS.LEFT;
			}
			if (string.Equals (dir, "RIGHT")) {
				direction = Word.DIRECTIONS.RIGHT;
			}
			vWordList.Add(new Word(
				int.Parse(wordNode.SelectSingleNode("x").InnerText), 
				int.Parse(wordNode.SelectSingleNode("y").InnerText), 
				wordNode.SelectSingleNode ("name").InnerText,  
				direction, 
				wordNode.SelectSingleNode ("hint").InnerText, 
				int.Parse(wordNode.SelectSingleNode("number").InnerText)));
			wordCount++;
			UnifyDebugger.Log (wordCount);
		}
		UnifyDebugger.Log("Crossword: XML Loaded");

	}

	void makeHintButton(GameObject hintButton){
		if (hintButton.transform.FindChild ("Text").GetComponent<Text> ().preferredHeight < 32) {
			hintButton.GetComponent<RectTransform> ().sizeDelta = new Vector2 (hintButton.GetComponent<RectTransform> ().sizeDelta.x, 32f);
		} else {
			hintButton.GetComponent<RectTransform> ().sizeDelta = new Vector2 (hintButton.GetComponent<RectTransform> ().sizeDelta.x, hintButton.transform.FindChild ("Text").GetComponent<Text> ().preferredHeight);
		}
		hintCount += hintButton.GetComponent<RectTransform> ().sizeDelta.y;
		hintCount += 2;
		hintButton.transform.SetParent (HintList.transform, false);
	}

	public GameObject CreateButton(Word w,  bool vertical) {
	
		GameObject tmp = Instantiate (HintButtonPrefab, new Vector2(0, -hintCount), Quaternion.identity) as GameObject;
		tmp.transform.FindChild ("Text").GetComponent<Text> ().text = w.hint;
		tmp.transform.FindChild ("Text").GetComponent<Text> ().font = myController.hintFont;
		tmp.GetComponent<HintButtonBehaviour> ().myWord = w;
		if (vertical) {
			tmp.GetComponent<HintButtonBehaviour> ().MakeVertical ();
		}

		
		tmp.GetComponentsInChildren<Image> ()[1].GetComponentInChildren<Text> ().text = w.number.ToString ();
		return tmp;
	}

	private LetterField  makeLetterTile(Word w, int indexX, int indexY, int count, bool firstLetter){
		Vector3 position = new Vector3 (-tileSize * (maxX/2) + (tileSize+extraSize) * indexX, tileSize * (maxY/2) -  (tileSize+extraSize) * indexY, -10);
		GameObject tmp = Instantiate (LetterPrefab, position, Quaternion.identity) as GameObject;

		LetterField letterField	= tmp.GetComponent<LetterField> ();
		letterField.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
		letterField.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
		letterField.GetComponentInChildren<Image> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
		letterField.GetComponentInChildren<Image> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
		letterField.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
		letterField.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);


		letterField.answerLetter = w.name.Substring (count, 1);

		letterField.GetComponent<RectTransform> ().SetParent(this.transform ,false);
		w.AddLetterField (letterField);

		if (firstLetter) {
			GameObject t = Instantiate (WordNumberPrefab, new Vector3 (-tileSize / 2, tileSize / 2, -20), Quaternion.identity) as GameObject;
			t.transform.SetParent (letterField.transform, false);
			t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
			t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
			t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, Mathf.FloorToInt(tileSize*0.7f));
			t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.FloorToInt(tileSize*0.7f));
			t.GetComponentInChildren<Text> ().text = w.number.ToString ();

			firstLetters.Add (letterField);
		}
		return tmp.GetComponent<LetterField> ();
	}


	private bool MakeHWord(Word w, ref LetterField[][] cwmatrix){
		int index = 0;
		int indexX = 0;
		int indexY = 0;

		makeHintButton (CreateButton (w, false));


		GameObject tmp = Instantiate (WordButtonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		tmp.transform.SetParent (placeHolder.transform);
		tmp.GetComponent<RectTransform> ().localPosition = new Vector3 (-tileSize * (maxX/2) + (tileSize+extraSize) * w.x + (w.name.Length-1) * (tileSize+extraSize)/2, tileSize * (maxY/2) -  (tileSize+extraSize) * w.y, -10);
		tmp.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, (tileSize+extraSize)*w.name.Length);
		tmp.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
		tmp.GetComponent<WordButtonBehaviour> ().myWord = w;
		tmp.GetComponent<WordButtonBehaviour> ().myWord.myContainer = this;
		for (index = 0; index < w.name.Length; index++) {

			switch (w.dir) {
			case Word.DIRECTIONS.RIGHT:
				indexX = w.x + index;
				indexY = w.y;
				break;
			case Word.DIRECTIONS.LEFT:
				indexX = w.x - index;
				indexY = w.y;
				break;
			}

			if (cwmatrix [indexX] [indexY] == null) {
				if (index == 0) {
					cwmatrix [indexX] [indexY] = makeLetterTile (w, indexX, indexY, index, true);
				} else {
					cwmatrix [indexX] [indexY] = makeLetterTile (w, indexX, indexY, index, false);
				}
			} else {
				if (cwmatrix [indexX] [indexY].answerLetter.ToCharArray () [0] != w.name.ToCharArray () [index]) {
					
					UnifyDebugger.Log ("Error: Bad Crossword Config at ("+indexX+","+indexY+"), found '"+cwmatrix [indexX] [indexY].answerLetter+"' expected: '"+w.name.ToCharArray () [index]+"'.");
					return false;
				}
				w.AddLetterField (cwmatrix [indexX] [indexY]);
				if (index == 0) {
					GameObject t = Instantiate (WordNumberPrefab, new Vector3 (-tileSize / 2, tileSize / 2, -20), Quaternion.identity) as GameObject;
					t.transform.SetParent (cwmatrix [indexX] [indexY].transform, false);
					t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
					t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
					t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, Mathf.FloorToInt(tileSize*0.7f));
					t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.FloorToInt(tileSize*0.7f));
					t.GetComponentInChildren<Text> ().text = w.number.ToString ();

					firstLetters.Add (cwmatrix [indexX] [indexY]);
				}

			}
		}
		foreach (LetterField l2 in w.getLetterFields()) {

			l2.transform.SetParent (tmp.transform); 
		}

		return true;
	}

	private bool MakeVWord(Word w, ref LetterField[][] cwmatrix){
		int index = 0;
		int indexX = 0;
		int indexY = 0;


		makeHintButton(CreateButton (w, true));


		GameObject tmp = Instantiate (WordButtonPrefab, Vector3.zero, Quaternion.identity) as GameObject; 
		tmp.transform.SetParent (placeHolder.transform);
		tmp.GetComponent<RectTransform> ().localPosition = new Vector3 (-tileSize * (maxX/2) + (tileSize+extraSize) * w.x, tileSize * (maxY/2) -  (tileSize+extraSize) * w.y - (w.dir == Word.DIRECTIONS.UP ? -1 : 1) * (w.name.Length-1) * (tileSize+extraSize)/2, -10);
		tmp.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
		tmp.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, (tileSize+extraSize)*w.name.Length);

		tmp.GetComponent<WordButtonBehaviour> ().myWord = w;
		tmp.GetComponent<WordButtonBehaviour> ().myWord.myContainer = this;
		for (index = 0; index < w.name.Length; index++) {

			switch (w.dir) {
			case Word.DIRECTIONS.DOWN:
				indexX = w.x;
				indexY = w.y + index;
				break;
			case Word.DIRECTIONS.UP:
				indexX = w.x;
				indexY = w.y - index;
				break;
			}

			if (cwmatrix [indexX] [indexY] == null) {
				if (index == 0) {
					cwmatrix [indexX] [indexY] = makeLetterTile (w, indexX, indexY, index, true);
				} else {
					cwmatrix [indexX] [indexY] = makeLetterTile (w, indexX, indexY, index, false);
				}
			} else {
				if (cwmatrix [indexX] [indexY].answerLetter.ToCharArray () [0] != w.name.ToCharArray () [index]) {

					UnifyDebugger.Log ("Error: Bad Crossword Config at (" + indexX + "," + indexY + "), found '" + cwmatrix [indexX] [indexY].answerLetter + "' expected: '" + w.name.ToCharArray () [index] + "'.");
					return false;
				}
				w.AddLetterField (cwmatrix [indexX] [indexY]);


				if (index == 0) {
					GameObject t = Instantiate (WordNumberPrefab, new Vector3 (-tileSize / 2, tileSize / 2, -20), Quaternion.identity) as GameObject;

					t.transform.SetParent (cwmatrix [indexX] [indexY].transform, false);
					t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, tileSize);
					t.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, tileSize);
					t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, Mathf.FloorToInt(tileSize*0.7f));
					t.GetComponentInChildren<Text> ().GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, Mathf.FloorToInt(tileSize*0.7f));

					t.GetComponentInChildren<Text> ().text = w.number.ToString ();

					firstLetters.Add (cwmatrix [indexX] [indexY]);
				}

			}
		}
		foreach (LetterField l2 in w.getLetterFields()) {

			l2.transform.SetParent (tmp.transform); 
		}


		return true;
	}

	private GameObject placeHolder;

	public bool ValidateAndGenerate(){

		bool isOK = true ; 
	 
		placeHolder  = new GameObject("PlaceHolder");
		placeHolder.transform.SetParent (transform.parent);
		placeHolder.transform.localPosition  = Vector3.zero;

		int index = 0;

		LetterField[][] cwPattern = new LetterField[maxX][];
	
		for (index = 0; index < maxX; index++) {
			cwPattern [index] = new LetterField[maxY];
		}


		foreach (Word w in hWordList) {
			isOK = MakeHWord (w, ref cwPattern);
			if (isOK == false) {
				DestroyImmediate (placeHolder);
				return isOK;
			}
		}

		foreach (Word w in vWordList) {
			isOK = MakeVWord (w, ref cwPattern);
			if (isOK == false) {
				DestroyImmediate (placeHolder);
				return isOK;
			}
		}

		foreach (LetterField firstL in firstLetters) {
			firstL.GetComponent<RectTransform> ().SetAsLastSibling ();
		}

		HintList.GetComponent<RectTransform> ().sizeDelta = new Vector2 (HintList.GetComponent<RectTransform> ().sizeDelta.x, hintCount);


		this.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, maxY*tileSize + ((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height);
		this.GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, maxX*tileSize + ((RectTransform)transform.parent).GetComponent<RectTransform>().rect.width);

		List<Transform> templist = new List<Transform>();

		foreach (Transform t in placeHolder.transform) {
			templist.Add (t);
		}

		foreach (Transform t2 in templist) {
			t2.SetParent (transform); 
		}
		DestroyImmediate (placeHolder);

		return true;
	}
	public void UpdateTileSprite(Sprite newSprite){
		foreach (Word w in hWordList) {
			w.UpdateSprite (newSprite);
		}
		foreach (Word w in vWordList) {
			w.UpdateSprite (newSprite);
		}
	}
	public void UpdateDefaultColor(Color newColor){
		foreach (Word w in hWordList) {
			w.defaultColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.defaultColor = newColor;
		}
	}
	public void UpdateWrongLetterColor(Color newColor){
		foreach (Word w in hWordList) {
			w.wrongLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.wrongLetterColor = newColor;
		}
	}
	public void UpdateRightLetterColor(Color newColor){
		foreach (Word w in hWordList) {
			w.rightLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.rightLetterColor = newColor;
		}
	}
	public void UpdateSelectedColor(Color newColor){
		foreach (Word w in hWordList) {
			w.selectedLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.selectedLetterColor = newColor;
		}
	}
	public void UpdateSelectedFirstColor(Color newColor){
		foreach (Word w in hWordList) {
			w.selectedFirstLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.selectedFirstLetterColor = newColor;
		}
	}
	public void UpdateFirstColor(Color newColor){
		foreach (Word w in hWordList) {
			w.firstLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.firstLetterColor = newColor;
		}
	}
	public void UpdateEditingColor(Color newColor){
		foreach (Word w in hWordList) {
			w.editingLetterColor = newColor;
		}
		foreach (Word w in vWordList) {
			w.editingLetterColor = newColor;
		}
	}

	public void WordHintPressed(Word w){
		if (lastSelected != null) {
			lastSelected.Deselect ();
		}
		lastSelected = w;
		lastSelected.Select ();
		hintText.text = lastSelected.hint;
	}

	public void moveToWord(Word w){
		if (checkGameEnded ()) {
			lastSelected = null;
			return;
		}
		float x = -w.myButton.transform.localPosition.x;
		float y = -w.myButton.transform.localPosition.y;
		if (zoomed) {
			x *= 2;
			y *= 2;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("position", new Vector3(x,y,0));
		tweenArgs.Add("time", 0.75f);
		tweenArgs.Add ("islocal", true);
		iTween.MoveTo(gameObject, tweenArgs);
	}

	public void TilePressed(Word w){
		if (!w.isLocked ()) {
			if (lastSelected != null) {
				lastSelected.Deselect();
			}
		}
		if (!w.isLocked ()) {

			lastSelected = w;
			lastSelected.Select ();
			hintText.text = lastSelected.hint;
		}
	}
	public void onKeyboard(Button b){ 
		string outputLetter = b.GetComponentInChildren<Text>().text.Substring(0,1);
		if (lastSelected != null) {
			lastSelected.inputLetter (outputLetter);
			if (lastSelected.isCorrect () && !lastSelected.counted) {
				lastSelected.counted = true;
			}
			if (lastSelected.isLastLetter()) {
				lastSelected.Deselect ();
				switch (lastSelected.dir) {

				case Word.DIRECTIONS.UP:
				case Word.DIRECTIONS.DOWN:
					Word nextWord = vWordList.FirstOrDefault (w => w.locked == false && w.number > lastSelected.number);
					if (nextWord == null) {
						nextWord = vWordList.FirstOrDefault (w => w.locked == false);
						if(nextWord == null){
							nextWord = hWordList.FirstOrDefault (w => w.locked == false);
						}
					}
					lastSelected = nextWord;
					break;

				case Word.DIRECTIONS.LEFT:
				case Word.DIRECTIONS.RIGHT:
					nextWord = hWordList.FirstOrDefault (w => w.locked == false && w.number > lastSelected.number);

					if (nextWord == null) {
						nextWord = hWordList.FirstOrDefault (w => w.locked == false);
						if(nextWord == null){
							nextWord = vWordList.FirstOrDefault (w => w.locked == false);
						}
					}
					lastSelected = nextWord;
					break;
				} 
				if (lastSelected != null) {
					hintText.text = lastSelected.hint;
					lastSelected.Select();
				} else {
					checkGameEnded ();
				}
			} 
		} 
	}

	public void onTrigger(char c){ 
		string outputLetter =c.ToString();
		if (lastSelected != null) {
			lastSelected.inputLetter (outputLetter);
			if (lastSelected.isCorrect () && !lastSelected.counted) {
				lastSelected.counted = true;
			}
			if (lastSelected.isLastLetter()) {
				lastSelected.Deselect ();
				switch (lastSelected.dir) {

				case Word.DIRECTIONS.UP:
				case Word.DIRECTIONS.DOWN:
					Word nextWord = vWordList.FirstOrDefault (w => w.locked == false && w.number > lastSelected.number);
					if (nextWord == null) {
						nextWord = vWordList.FirstOrDefault (w => w.locked == false);
						if(nextWord == null){
							nextWord = hWordList.FirstOrDefault (w => w.locked == false);
						}
					}
					lastSelected = nextWord;
					break;

				case Word.DIRECTIONS.LEFT:
				case Word.DIRECTIONS.RIGHT:
					nextWord = hWordList.FirstOrDefault (w => w.locked == false && w.number > lastSelected.number);

					if (nextWord == null) {
						nextWord = hWordList.FirstOrDefault (w => w.locked == false);
						if(nextWord == null){
							nextWord = vWordList.FirstOrDefault (w => w.locked == false);
						}
					}
					lastSelected = nextWord;
					break;
				} 
				if (lastSelected != null) {
					hintText.text = lastSelected.hint;
					lastSelected.Select();
				} else {
					checkGameEnded ();
				}
			} 
		} 
	}


	public void doZoom(){
		if (zoomed) {
			GetComponent<RectTransform> ().localScale = new Vector3 (1f, 1f, 1f);
			zoomed = false;
		} else {
			GetComponent<RectTransform> ().localScale = new Vector3 (2f, 2f, 1f);
			zoomed = true;
		}
		
	}

	public bool checkGameEnded(){
		bool ended = true;
		int wrong = 0 ;
		foreach (Word w in vWordList) {
			if (!w.isEdited()) {
				ended = false;
			}
			if (!w.isCorrect ()) {
				wrong++;
			}
		}
		if (ended) {
			foreach (Word w in hWordList) {
				if (!w.isEdited()) {
					ended = false;
				}
				if (!w.isCorrect ()) {
					wrong++;
				}
			}
		}


		if (ended && wrong > 0) {
			foreach (Word w in vWordList) {
				if (!w.isCorrect ()) {
					w.Solve ();
				}
			}
			foreach (Word w in hWordList) {
				if (!w.isCorrect ()) {
					w.Solve ();
				}
			}
			myController.GameOverLost();
			KeyboardPanel.SetActive (false);
		}
		if (ended && wrong == 0) {
			myController.GameOverWon();
		}

		return ended;
	}

#if UNITY_EDITOR || UNITY_STANDALONE_WIN
	void Update(){ 
		
		System.Text.Encoding encoding = System.Text.Encoding.GetEncoding (28591);
		Input.imeCompositionMode = IMECompositionMode.On;
		byte[] inputBytes = encoding.GetBytes (Input.inputString);
		foreach (byte inputByte in inputBytes) {
			byte[] singleByte = new byte[1]; 
			singleByte [0] = inputByte;
			if (65 <= Convert.ToInt32 (inputByte) && Convert.ToInt32 (inputByte) <= 90) {
				onTrigger(encoding.GetString(singleByte)[0]);
			}
			if (97 <= Convert.ToInt32 (inputByte) && Convert.ToInt32 (inputByte) <= 122) {
				onTrigger(Char.ToUpper(encoding.GetString(singleByte)[0]));
					
			}
			switch (Convert.ToInt32 (inputByte)) {
			case 228:
				break;
			case 229:
				break;
			case 230:
				break;
			case 232:
				break;
			case 235:
				break;
			case 236:
				break;
			case 239:
				break;
			case 240:
				break;
			case 241:
				break;
			case 242:
				break;
			case 246:
				break;
			case 247:
				break;
			case 248:
				break;
			case 249:
				break;
			case 193:
			case 194:
			case 195:
			case 199:
			case 201:
			case 202:
			case 205:
			case 206:
			case 211:
			case 212:
			case 213:
			case 218:
			case 219:
			case 220:
				onTrigger(encoding.GetString(singleByte)[0]);
				break;


			case 225:
			case 226:
			case 227:
			case 231:
			case 233:
			case 234:
			case 237:
			case 238:
			case 243:
			case 244:
			case 245:
			case 250:
			case 251:
			case 252:
				onTrigger(Char.ToUpper(encoding.GetString(singleByte)[0]));
				break;
			}
		}

	}
#endif
}
