/*
 * Holds named, numbered lists of GPS checkpoints, each made of a class identifier and
 * double-precision coordinates, loaded lazily from gps_checkpoints.json the same way the
 * checkpoint classes are loaded. Every read returns the lists sorted by listID. The setter
 * replaces the cache, so later reads skip the file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityObject = UnityEngine.Object;

public class GPSCheckpoint {
	public string classIdentifier;
	public DoubleVector3 coordinates;
	public bool hasIdentifier;
	public string checkpointIdentifier;

	/// <summary>
	/// The constructor leaves hasIdentifier false and checkpointIdentifier null.
	/// </summary>
	public GPSCheckpoint(string _classIdentifier, DoubleVector3 _coordinates) {
		this.classIdentifier = _classIdentifier;
		this.coordinates = _coordinates;
	}
}

public class GPSCheckpointList {
	public static readonly string EditorFilePath = "./Assets/Unify/Resources/gps_checkpoints.json";

	private static List<GPSCheckpointList> _GPSCheckpointLists;

	public string listIdentifier;
	public int listID;
	public List<GPSCheckpoint> list = new List<GPSCheckpoint>();

	public GPSCheckpointList(string _listIdentifier, int _listID) {
		this.listIdentifier = _listIdentifier;
		this.listID = _listID;
	}

	public static List<GPSCheckpointList> GPSCheckpointLists {
		get { 
			if (_GPSCheckpointLists == null) {
				string buffer = string.Empty;

				if (Application.isEditor) {
					if (File.Exists (EditorFilePath))
						buffer = File.ReadAllText (EditorFilePath);
				} else buffer = Resources.Load<TextAsset> (Path.GetFileNameWithoutExtension (EditorFilePath)).text;

				if (!string.IsNullOrEmpty (buffer)) {
					string json = buffer;
					Type type = typeof(List<GPSCheckpointList>);

					if (!JsonDotNetEvents.OnDeserializeEventTrigger (json, type, x => {
						_GPSCheckpointLists = (List<GPSCheckpointList>)x;
					})) {
						UnifyDebugger.LogError("Could not parse gps_checkpoints.json.");
					}
				}
			}

			if (_GPSCheckpointLists == null)
				_GPSCheckpointLists = new List<GPSCheckpointList>();
			else _GPSCheckpointLists = _GPSCheckpointLists.OrderBy(x => x.listID).ToList();
			
			return _GPSCheckpointLists;
		}
		set { 
			_GPSCheckpointLists = value;
		}
	}
}
