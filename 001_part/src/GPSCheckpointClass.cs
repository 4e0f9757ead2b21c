/*
 * Describes a category of GPS checkpoint (prefab paths, scale, UI size, visible range) and lazily
 * loads the shared list of categories from JSON. In the editor the file is read from disk only if
 * it exists; in a player it comes from a Resources text asset with the same base name. An empty or
 * unparsed file leaves an empty list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using UnityObject = UnityEngine.Object;

public class GPSCheckpointClass {
	public static readonly string EditorFilePath = "./Assets/Unify/Resources/gps_checkpoint_classes.json";

	private static List<GPSCheckpointClass> _GPSCheckpointClassList;

	public string classIdentifier;
	public string threeDPrefabPath;
	public Vector3 threeDScale;
	public string uiPrefabPath;
	public Vector2 uiRelativeSize;
	public Vector2 visibleRange;
	public string description;

	/// <summary>
	/// Only the identifier and range come from the caller; scale defaults to 1 on each axis and UI
	/// size to 0.4 on each axis, while the paths stay null.
	/// </summary>
	public GPSCheckpointClass(string _classIdentifier, Vector2 _visibleRange) {
		this.classIdentifier = _classIdentifier;
		this.visibleRange = _visibleRange;
		this.threeDScale = new Vector3(1.0f, 1.0f, 1.0f);
		this.uiRelativeSize = new Vector2(0.4f, 0.4f);
	}

	public static List<GPSCheckpointClass> GPSCheckpointClassList {
		get { 
			if (_GPSCheckpointClassList == null) {
				string buffer = string.Empty;

				if (Application.isEditor) {
					if (File.Exists (EditorFilePath))
						buffer = File.ReadAllText (EditorFilePath);
				} else buffer = Resources.Load<TextAsset> (Path.GetFileNameWithoutExtension (EditorFilePath)).text;

				if (!string.IsNullOrEmpty (buffer)) {
					string json = buffer;
					Type type = typeof(List<GPSCheckpointClass>);

					// Deserialization goes through an event; the lambda stores the result, and a
					// false return is logged as a parse failure.
					if (!JsonDotNetEvents.OnDeserializeEventTrigger (json, type, x => {
						_GPSCheckpointClassList = (List<GPSCheckpointClass>)x;
					})) {
						UnifyDebugger.LogError("Could not parse gps_checkpoint_classes.json.");
					}
				}
			}
			// Replacing null with an empty list keeps the getter from returning null, but it also
			// caches that empty list, so later reads never try the file again.
			if (_GPSCheckpointClassList == null)
			    _GPSCheckpointClassList = new List<GPSCheckpointClass>();

			return _GPSCheckpointClassList;
		}
	}
}
