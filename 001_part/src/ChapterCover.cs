using UnityEngine;

/// <summary>
/// Has no behaviour yet; it only marks the cover object.
/// </summary>
public class ChapterCover : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
