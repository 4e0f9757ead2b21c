using UnityEngine;

/// <summary>
/// Holds only the per-page item count for now.
/// </summary>
public class ChapterIndexPage : MonoBehaviour
{
	// Number of items to display per "Page"/SubPageComponent
	public int indexPerPage = 20;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
