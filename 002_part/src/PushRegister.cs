/*
 * Empty MonoBehaviour, so attaching it adds no behavior to its GameObject.
 */
using UnityEngine;

public class PushRegister : MonoBehaviour {
}
