/*
 * Event data carrying one selected index, set only by the constructor.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;

public class SlideshowEventArgs : System.EventArgs
{
	public SlideshowEventArgs(int s)
	{selectedIndex = s;}

	public int selectedIndex{get; private set;}
}
