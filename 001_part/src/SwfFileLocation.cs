/*
 * Component holding one location string, set in the Inspector.
 */
using UnityEngine;

public class SwfFileLocation : MonoBehaviour {
	public string swfLocation;
}
