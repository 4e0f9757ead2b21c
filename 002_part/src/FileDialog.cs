using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;


/// <summary>
/// Class to generate an in-game prefab screen to navigate between
/// directories. It contains an unusual behavior to trigger the load function,
/// by clicking twice to the same button in less than 0.2 seconds.
/// </summary>
public class FileDialog : MonoBehaviour
{

	/// <summary>
	/// The scroll window bar.
	/// </summary>
	public ScrollRect folderScroll;

	/// <summary>
	/// The buttons container.
	/// </summary>
	public RectTransform folderContent;

	/// <summary>
	/// The back button;
	/// </summary>
	public Button backButton;

	/// <summary>
	/// The forward button.
	/// </summary>
	public Button forwardButton;

	/// <summary>
	/// The refresh button.
	/// </summary>
	public Button refreshButton;

	/// <summary>
	/// The folder up button.
	/// </summary>
	public Button folderUpButton;

	/// <summary>
	/// The select button.
	/// </summary>
	public Button selectButton;

	/// <summary>
	/// The cancel button.
	/// </summary>
	public Button cancelButton;

	/// <summary>
	/// The grid view button.
	/// </summary>
	public Button gridViewButton;

	/// <summary>
	/// The list view button.
	/// </summary>
	public Button listViewButton;

	/// <summary>
	/// The path input.
	/// </summary>
	public InputField pathInput;

	/// <summary>
	/// The file input.
	/// </summary>
	public InputField fileInput;

	/// <summary>
	/// The directory button.
	/// </summary>
	public Button directoryButton;

	/// <summary>
	/// The file button.
	/// </summary>
	public Button fileButton;

	/// <summary>
	/// The directory list item.
	/// </summary>
	public Button directoryListItem;

	/// <summary>
	/// The file list item.
	/// </summary>
	public Button fileListItem;

	/// <summary>
	/// Every listing, Back/Forward entry and Refresh reads from this path.
	/// </summary>
	private String currentDirectory;
	/// <summary>
	/// The selected directory.
	/// </summary>
	private String selectedFileDirectory;
	/// <summary>
	/// The timer.
	/// </summary>
	public float timer;
	/// <summary>
	/// The is list view.
	/// </summary>
	private bool isListView;
	/// <summary>
	/// The back stack.
	/// </summary>
	private Stack<String> backStack;
	/// <summary>
	/// The forward stack.
	/// </summary>
	private Stack<String> forwardStack;
	/// <summary>
	/// The selected button.
	/// </summary>
	private Button selectedButton;

	/// <summary>
	/// Delegate to invoke when the file is done.
	/// </summary>
	public FunctionToCall bytesDestination;

	/// <summary>
	/// Delegate to invoke when is cancelled.
	/// </summary>
	public CancelCall cancelCall;

	/// <summary>
	/// States which pattern of file/folder format should be inputed to the screen.
	/// </summary>
	private string searchPattern = String.Empty;

	/// <summary>
	/// Refresh the content.
	/// </summary>
	public void Refresh ()
	{
		searchPattern = String.Empty;
		fileInput.text = String.Empty;
		SwitchDirectory (currentDirectory);
	}

	/// <summary>
	/// Back to the last folder.
	/// </summary>
	public void Back ()
	{
		// Back and Forward move the current path between the two stacks, so Back then Forward
		// returns to the same folder.
		if (backStack.Count > 0) {
			forwardStack.Push (currentDirectory);
			SwitchDirectory (backStack.Pop ());
		}
	}

	/// <summary>
	/// Forward to the last folder.
	/// </summary>
	public void Forward ()
	{
		if (forwardStack.Count > 0) {
			backStack.Push (currentDirectory);
			SwitchDirectory (forwardStack.Pop ());
		}
	}

	/// <summary>
	/// Folders up.
	/// </summary>
	public void FolderUp ()
	{
		// GetParent returns null at a root, so Folder Up does nothing there.
		if (Directory.GetParent (currentDirectory) != null) {
			string parentDir = Directory.GetParent (currentDirectory).FullName;
			backStack.Push (currentDirectory);
			SwitchDirectory (parentDir);
		}
	}

	/// <summary>
	/// Inputs new path.
	/// </summary>
	/// <param name="i">The folder/route inputed.</param>
	public void InputPath (InputField i)
	{
		// Typed paths that do not exist are ignored, and the current listing stays as it is.
		if (!String.IsNullOrEmpty (i.text) && Directory.Exists (i.text)) {
			SwitchDirectory (i.text);
		}
	}

	/// <summary>
	/// Sets the pattern of files to be searched.
	/// </summary>
	/// <param name="i">Pattern of filenames, such as *.jpg.</param>
	public void InputPattern (InputField i)
	{
		// The pattern filters both folders and files, for example "*.jpg".
		if (!String.IsNullOrEmpty (i.text)) {
			searchPattern = i.text;
		} else {
			searchPattern = String.Empty;	
		}

		SwitchDirectory (currentDirectory);
	}

	/// <summary>
	/// Folder button to open a certain folder.
	/// </summary>
	/// <param name="button">Button.</param>
	public void FolderButtonClick (Button button)
	{
		// Check if user double clicked on same button
		if (button == selectedButton && timer <= 0.2f) {
			FolderButtonTrigger (button.GetComponentInChildren<Text> ().text);
			timer = 0f;
		} else {
			SelectButton (button);
			timer = 0f;
			// The select button's caption decides what Select does: "Open" enters the folder,
			// "Select" returns the file.
			selectButton.GetComponentInChildren <Text> ().text = "Open";
		}
	}

	/// <summary>
	/// Buttons the click.
	/// </summary>
	/// <param name="button">Button.</param>
	public void FileButtonClick (Button button)
	{
		// On a double click timer is not reset here, because SendAndClose destroys the dialog.
		if (button == selectedButton && timer <= 0.2f) {
			string path = selectedFileDirectory + Path.DirectorySeparatorChar + button.GetComponentInChildren<Text> ().text;
			if (File.Exists (path)) {
				SendAndClose (path);
			}
		} else {
			SelectButton (button);
			timer = 0f;
			// Remembers which folder the file was in, so the path is still right if the user moves
			// to another folder before confirming.
			selectedFileDirectory = currentDirectory;
			selectButton.GetComponentInChildren <Text> ().text = "Select";
		}
	}

	/// <summary>
	/// Cancel the instance.
	/// </summary>
	public void Cancel ()
	{
		cancelCall ();
		Destroy (this.gameObject);
	}

	/// <summary>
	/// Select and send button behavior.
	/// </summary>
	/// <param name="buttonText">Button text.</param>
	public void Select (Text buttonText)
	{
		if (buttonText.text.Equals ("Select")) {
			// The path is built from the editable file field, so a typed name works; a name that
			// does not exist does nothing.
			string path = selectedFileDirectory + Path.DirectorySeparatorChar + fileInput.text;
			if (File.Exists (path)) {
				SendAndClose (path);
			}
		} else {
			// Reached for any caption other than "Select". It throws if no button has been
			// selected yet.
			FolderButtonTrigger (selectedButton.GetComponentInChildren <Text> ().text);
		}
	}

	/// <summary>
	/// Selects the button.
	/// </summary>
	/// <returns>The button.</returns>
	/// <param name="button">Button.</param>
	public void SelectButton (Button button)
	{
		selectedButton = button;
		fileInput.text = button.GetComponentInChildren<Text> ().text;
	}

	/// <summary>
	/// Render list view.
	/// </summary>
	public void ListView ()
	{
		isListView = true;
		// Cell size is copied from the list-item template, so the grid layout lays items out as
		// rows.
		folderContent.GetComponent<GridLayoutGroup> ().cellSize = new Vector2 (fileListItem.GetComponent<RectTransform> ().sizeDelta.x, fileListItem.GetComponent<RectTransform> ().sizeDelta.y);
		SwitchDirectory (currentDirectory);
	}

	/// <summary>
	/// Render grid view.
	/// </summary>
	public void GridView ()
	{
		isListView = false;
		folderContent.GetComponent<GridLayoutGroup> ().cellSize = new Vector2 (fileButton.GetComponent<RectTransform> ().sizeDelta.x, fileButton.GetComponent<RectTransform> ().sizeDelta.y);
		SwitchDirectory (currentDirectory);
	}

	/// <summary>
	/// Sends the and close.
	/// </summary>
	/// <param name="path">Path.</param>
	private void SendAndClose (String path)
	{
		// The destination is optional, but the dialog is destroyed either way.
		if (bytesDestination != null) {
			bytesDestination (path);
		}

		Destroy (this.gameObject);
	}

	/// <summary>
	/// Buttons the click.
	/// </summary>
	/// <param name="buttonName">Button name.</param>
	private void FolderButtonTrigger (String buttonName)
	{
		String newFolderPath = currentDirectory + Path.DirectorySeparatorChar + buttonName;
		// Opening a folder pushes onto the back stack but does not clear the forward stack.
		backStack.Push (currentDirectory);
		SwitchDirectory (newFolderPath);
	}

	/// <summary>
	/// Creates a Folder Button.
	/// </summary>
	/// <param name="dirName">Dir name.</param>
	private void CreateFolderButton (string dirName)
	{
		Button b;
		if (isListView)
			b = Instantiate (directoryListItem);
		else
			b = Instantiate (directoryButton);
		b.GetComponentInChildren <Text> ().text = dirName;
		b.transform.SetParent (folderContent.gameObject.transform);
		b.gameObject.SetActive (true);
	}

	/// <summary>
	/// Creates a File Button.
	/// </summary>
	/// <param name="fileName">File name.</param>
	private void CreateFileButton (string fileName)
	{
		Button b;
		if (isListView)
			b = Instantiate (fileListItem);
		else
			b = Instantiate (fileButton);
		b.GetComponentInChildren <Text> ().text = fileName;
		b.transform.SetParent (folderContent.gameObject.transform);
		b.gameObject.SetActive (true);
	}

	/// <summary>
	/// Clears the folder content.
	/// </summary>
	private void ClearFolderContent ()
	{
		// Destroy takes effect at the end of the frame, so the old buttons are still children
		// while the new ones are added.
		foreach (Transform button in folderContent.transform) {
			Destroy (button.gameObject);
		}
	}

	/// <summary>
	/// Reads the folder content.
	/// </summary>
	private void ReadFolderContent ()
	{
		String[] dirs, files;
		if (String.IsNullOrEmpty (searchPattern)) {
			dirs = Directory.GetDirectories (currentDirectory);
			files = Directory.GetFiles (currentDirectory);

		} else {
			dirs = Directory.GetDirectories (currentDirectory, searchPattern);
			files = Directory.GetFiles (currentDirectory, searchPattern);
		}

		foreach (var dir in dirs) {
			CreateFolderButton (new DirectoryInfo (dir).Name);
		}

		foreach (var f in files) {
			CreateFileButton (Path.GetFileName (f));
		}

		// A value of 1 scrolls the list back to the top after each reload.
		folderScroll.verticalScrollbar.value = 1;
	}

	/// <summary>
	/// Finally clears, reads and changes folders.
	/// </summary>
	/// <param name="newDir">New dir.</param>
	private void SwitchDirectory (String newDir)
	{
		String previousDirectory = this.currentDirectory;
		this.currentDirectory = newDir;
		pathInput.text = this.currentDirectory;
		// Clear must run before Read, or the new entries are appended to the old ones.
		ClearFolderContent ();
		try {
			ReadFolderContent ();
		} catch (Exception e) {
			if (previousDirectory == null)
				throw;
			if (e is ArgumentException)
				searchPattern = String.Empty;
			this.currentDirectory = previousDirectory;
			pathInput.text = this.currentDirectory;
			ClearFolderContent ();
			ReadFolderContent ();
		}
	}

	/// <summary>
	/// Starts the instance.
	/// </summary>
	private void Start ()
	{
		backStack = new Stack<String> ();
		forwardStack = new Stack<String> ();
		// Browsing starts from the process working directory.
		SwitchDirectory (Directory.GetCurrentDirectory ());

		// The UI buttons need an EventSystem to get clicks; one is created only if the scene has
		// none.
		if (FindObjectOfType<EventSystem> () == null) {
			GameObject go = new GameObject ("EventSystem", typeof(EventSystem));
			go.AddComponent <StandaloneInputModule> ();
			go.AddComponent <TouchInputModule> ();
		}
	}

	/// <summary>
	/// Updates the instance.
	/// </summary>
	private void Update ()
	{
		// Grows without limit until the next first click resets it.
		timer += Time.deltaTime;
	}

	/// <summary>
	/// Function to call response. When is set to a function pointer from other wrappers
	/// will allow to subscribe to this event.
	/// </summary>
	public delegate void FunctionToCall (string path);

	/// <summary>
	/// Cancel function to call in case of cancelling the screen.
	/// </summary>
	public delegate void CancelCall ();
}
