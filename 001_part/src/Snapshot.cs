/*
 * Stores a serializable camera state (field of view, position, container rotation) with an id, and
 * formats it as a whole-number summary string.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Snapshot 
{
	public string id;
	public float cameraFOV;
	public Vector3 cameraPosition;
	public Vector3 container3DRotation;
	
	public Snapshot ()
	{

	}
	
	public override string ToString ()
	{
		// Position is negated and cast to Vector2, dropping z, so (3, -4, 10) prints as (-3, 4).
		return string.Format ("fov: {0}, pos: {1}, rot: {2}", 
		                      this.cameraFOV.ToString("F0"), 
		                      ((Vector2)(-1 * this.cameraPosition)).ToString("F0"), 
		                      this.container3DRotation.ToString("F0"));
	}
}
