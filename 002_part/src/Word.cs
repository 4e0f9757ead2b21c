using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

/// <summary>
/// Runtime state of one crossword word: its letter fields, selection and lock flags, and the
/// colours used while selected, typed in, wrong or solved.
/// </summary>
[Serializable]
public class Word {

	#region Variables
	// Button that current instance of this class is attached to
	public WordButtonBehaviour myButton;

	// Enumeration of the word directions
	public enum DIRECTIONS { UP, DOWN, LEFT, RIGHT };
	
	// List of letterfields that build up this word
	public List<LetterField> wordLetters = new List<LetterField>();
	
	// X position on the crossword
	[SerializeField]
	public int x; 
	
	// Y position on the crossword
	[SerializeField]
	public int y;
	
	// Name of the word
	public string name;
	
	// Hint the player can read before solving the puzzle
	public string hint;

	// Direction of the word
	public DIRECTIONS dir;
	
	// Number of the word
	public int number;
	
	// Indicates whether this word object is currently selected
	public bool selected;
	
	// Statemachine for navigation between letterFields - Dont touch
	public IEnumerator<LetterField> e;
	
	// Indicates the word has been changed by the player
	public bool edited;
	
	// Indicates that the word is solved and cant be changed anymore
	public bool locked;
	
	// Indicates that the word has already been counted for score display
	public bool counted;
	
	// Should all word letters be cleared on next touch?
	public bool clear;
	
	// My container
	public CrosswordContainer myContainer;
	
	// Gained points for this word
	public int points = 2;
	
	// Standard colors
	[SerializeField,HideInInspector]
	private Color _firstLetterColor = new Color(1,1,1,1);
	[HideInInspector,SerializeField]
	private Color _selectedLetterColor = new Color(1,1,1,1);
	[SerializeField,HideInInspector]
	private Color _selectedFirstLetterColor = new Color(1,1,1,1);
	[HideInInspector,SerializeField]
	private Color _editingLetterColor = new Color (1, 1, 1, 1);
	[HideInInspector,SerializeField]
	private Color _defaultColor = new Color(0,0,0,1);
	[SerializeField,HideInInspector]
	private Color _wrongLetterColor = Color.red;
	[HideInInspector,SerializeField]
	private Color _rightLetterColor = Color.green;

	#endregion

	#region Properties
	public Color defaultColor {
		get {
			return _defaultColor;
		}
		set {
			_defaultColor = value;
		}
	}
	public Color wrongLetterColor {
		get {
			return _wrongLetterColor;
		}
		set {
			_wrongLetterColor = value;
		}
	}
	public Color rightLetterColor {
		get {
			return _rightLetterColor;
		}
		set {
			_rightLetterColor = value;
		}
	}
	public Color firstLetterColor {
		get {
			return _firstLetterColor;
		}
		set {
			_firstLetterColor = value;
		}
	}
	public Color selectedLetterColor {
		get {
			return _selectedLetterColor;
		}
		set {
			_selectedLetterColor = value;
		}
	}
	public Color selectedFirstLetterColor {
		get {
			return _selectedFirstLetterColor;
		}
		set {
			_selectedFirstLetterColor = value;
		}
	}
	public Color editingLetterColor {
		get {
			return _editingLetterColor;
		}
		set {
			_editingLetterColor = value;
		}
	}

	#endregion
	
	// Constructor
	public Word(int newX, int newY, string word, DIRECTIONS d, string wordHint, int n) 
	{
		x = newX;
		y = newY;
		name = word;
		hint = wordHint;
		dir = d;
		number = n;
	}

	// Copy-ish-Constructor, at least copies the word without the user stats
	public Word(Word w) 
	{
		x = w.x;
		y = w.y;
		name = w.name;
		hint = w.hint;
		dir = w.dir;
		number = w.number;
	}
	
	// Solves this word
	public void Solve () 
	{
		foreach (LetterField l in wordLetters) 
		{
			l.userLetter = l.answerLetter;
		}
		Lock();
	}
	
	public void UpdateSprite(Sprite newSprite) 
	{
		foreach (LetterField l in wordLetters) 
		{
			l.GetComponent<Image>().sprite = newSprite;
		}
	}
	
	// Adds a letterField object to this word
	// Happens during the generation of the crossword
	public void AddLetterField (LetterField l) 
	{
		wordLetters.Add(l);
	}
	
	
	public void Reset () 
	{
		wordLetters.Clear();
	}
	
	public List<LetterField> getLetterFields () {
		return wordLetters;
	}
	
	public bool isEdited() {
		return edited;
	}
	
	public bool isSelected () {
		return selected;
	}
	
	// Called when the word button is touched
	public void Select() 
	{
		if(!locked) 
		{
			selected = true;
			
			// Dropping the enumerator restarts input at the first letter on every selection.
			if(e != null) 
			{
				e = null;
			}
			//Set Colors to active colors
			foreach(LetterField l in wordLetters) 
			{
				l.BGobject.GetComponent<Image>().color = _selectedLetterColor;
			}

			//Color The first letter loc
			wordLetters.ToArray()[0].BGobject.GetComponent<Image>().color = _editingLetterColor;



			// The container receives the word after its colours are set.
			myContainer.moveToWord(this);
			
		}
	}
	
	public void Deselect() 
	{
		selected = false;
		//Set Colors to normal colors
		foreach(LetterField l in wordLetters) 
		{
			l.BGobject.GetComponent<Image>().color = new Color(1,1,1,1);
		}
		// The first field keeps its own colour so the word's start stays visible after
		// deselection.
		wordLetters.ToArray()[0].BGobject.GetComponent<Image>().color = _firstLetterColor;
		
		//If clear is set, clear all user inputs
		if(clear) 
		{
			foreach (LetterField l in wordLetters) 
			{
				// A space marks an empty field.
				l.userLetter = " ";
			}
		}
		
		
		// Activate button if not locked
		if(!isLocked()) 
		{
			myButton.MakeInteractable(true);
		}
	}
	
	public bool isLocked() 
	{
		return locked;
	}
	
	// Checks if the user has correctly solved the word
	public bool isCorrect() 
	{
		// Every field is checked with no early exit; an empty word counts as correct.
		bool wasRight = true;
		foreach(LetterField l in wordLetters) 
		{
			if(!l.isCorrect()) 
			{
				wasRight = false;
			}
		}
		return wasRight;
		
	}
	
	public bool isLastLetter () {
		if(e == null) {
			return false;
		}
		// False before any letter is typed, since the enumerator is only created by the first
		// input.
		return wordLetters.IndexOf(e.Current) == (wordLetters.Count-1);
	}
	
	// If the word has been correctly solved, we will lock it and change its look
	// so the user knows it cant be edited anymore
	public void Lock() {
		foreach(LetterField l in wordLetters) 
		{
			l.GetComponentInChildren<Text>().color = rightLetterColor;
			l.Lock();
		}

		if(myButton != null) {
			myButton.MakeInteractable(false);
		}
		
		locked = true;
	}
	
	// Puts in one letter that the player typed and changes the focus
	// to the next field
	
	public void inputLetter(string c) 
	{
		if(!locked) 
		{
			if(e == null) 
			{
				// The enumerator starts before the first field, so the MoveNext below lands on the
				// first letter; Select drops it so typing restarts at the first field.
				e = wordLetters.GetEnumerator();
			}
			// The result of MoveNext is not checked; typing past the last field leaves Current
			// undefined, so this relies on the word locking or being reselected after the last
			// letter.
			e.MoveNext ();
			e.Current.userLetter = c.ToLower ();
			e.Current.BGobject.GetComponent<Image> ().color = _selectedLetterColor;
			if (e.Current == wordLetters.ToArray () [0])
				e.Current.BGobject.GetComponent<Image> ().color = _selectedFirstLetterColor;
			// Only the last letter triggers the check, so a word is judged once per pass through
			// all its fields.
			if(wordLetters.IndexOf(e.Current) == wordLetters.Count - 1) 
			{
				if(isCorrect ()) 
				{
					Vector3 vect;
					if(dir == DIRECTIONS.DOWN || dir == DIRECTIONS.UP) 
					{
						// Shake sideways for vertical words and up and down for horizontal ones,
						// by half a field; a field 40 wide shakes 20 along x.
						vect = new Vector3(e.Current.GetComponent<RectTransform>().rect.width * .5f, 0, 0);
					}
					else 
					{
						vect = new Vector3(0, e.Current.GetComponent<RectTransform>().rect.height * .5f, 0);
					}
					foreach (LetterField l in wordLetters) 
					{
						Hashtable hash = new Hashtable();
						hash.Add("x", vect.x);
						hash.Add("y", vect.y);
						hash.Add("time", 0.7f);
						hash.Add("islocal", true);
						iTween.ShakePosition(l.gameObject, hash);
					}
					// Lock runs after the shakes start, so the solved colour shows while the
					// fields shake.
					Lock();
				}
				else
				{
					foreach(LetterField l in wordLetters) 
					{
						// Fields already locked by a crossing solved word keep their solved
						// colour.
						if(!l.isLocked())
							l.GetComponentInChildren<Text>().color = wrongLetterColor;
					}
				}
				// Clearing on deselect is only wanted while a word is unfinished; once every field
				// has been typed, the input stays.
				clear = false;
				edited = true;
			} 
			else 
			{
				// Highlights the field that the next typed letter will go to.
				wordLetters.ToArray()[wordLetters.IndexOf(e.Current)+1].BGobject.GetComponent<Image>().color = _editingLetterColor;
			}
		}
	}
}
