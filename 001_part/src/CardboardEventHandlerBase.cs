/*
 * Base component exposing a single inspector flag, startOnVRMode.
 */
using UnityEngine;


public class CardboardEventHandlerBase : MonoBehaviour {
    public bool startOnVRMode; 
}
