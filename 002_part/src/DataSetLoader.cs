/*
 * Runs Vuforia AR for one active VuforiaComponent at a time: it wires up that component's events,
 * loads its dataset from temp files into the ObjectTracker, and attaches augmentation objects
 * (prefabs or videos) to detected trackables. Global VuforiaInterface events choose the active
 * component through SetActiveVuforiaComponent and OnStatusChanged, and SetStatus then loads or
 * reactivates its dataset and configures the camera. State for each component is kept in
 * dictionaries keyed by that component: its DataSet, the trackable behaviours taken from it, and
 * the target data built so far. On detection, InstantiateTargetObject builds a target's
 * augmentation and places it with AdjustVuforiaObject, which measures mesh bounds using SizeData.
 * ResetTrackables and OnVuforiaComponentDestroyed tear this down when a dataset is reloaded, a
 * component is destroyed or the loader is destroyed.
 */
using UnityEngine;
using Vuforia;
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;

public class DataSetLoader : MonoBehaviour
{
	#region Public fields
	/// <summary>
	/// Vuforia is started through this in Awake, SetStatus turns it on and off, and its transform
	/// is reset to the scene camera on center-mode changes. Awake stops early if it is not
	/// assigned.
	/// </summary>
	public VuforiaBehaviour vuforiaBehaviour				= null;
	/// <summary>
	/// Gets the active component and its video-config events, and its vuforiaSceneCamera supplies
	/// the position used in UpdateVuforiaCameraCenterMode.
	/// </summary>
	public SceneCameraImageHandler sceneCameraImageHandler	= null;
	#endregion
	
	#region Private fields
	
	/// <summary>
	/// The component whose events are subscribed and whose dictionary entries most methods act on.
	/// UnsubscribeObjectDependentEvents sets it back to null.
	/// </summary>
	private VuforiaComponent currentVuforiaComponent 												= null;
	private TrackableBehaviour activeTrackableBehaviour												= null;
	/// <summary>
	/// Trackable behaviours taken from each component's dataset by ReloadTargetObjects. They are
	/// used to reset their local pose and are destroyed through the state manager on reset.
	/// </summary>
	private Dictionary<VuforiaComponent, List<TrackableBehaviour>> trackableDictionary 				= new Dictionary<VuforiaComponent, List<TrackableBehaviour>>();
	/// <summary>
	/// Each bundle is unloaded together with its loaded objects, and the map is cleared in
	/// OnDestroy.
	/// </summary>
	private Dictionary<string, AssetBundle> loadedAssetBundles 										= new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Target data already handled for each component. An entry here stops InstantiateTargetObject
	/// from building the same target twice.
	/// </summary>
	private Dictionary<VuforiaComponent, List<VuforiaComponent.TargetData>> targetDataDictionary 	= new Dictionary<VuforiaComponent, List<VuforiaComponent.TargetData>>();
	/// <summary>
	/// The DataSet that LoadDataSet created for each component. A missing key or a null value means
	/// nothing has been loaded yet, and SetStatus uses that to choose between a full load and a
	/// reactivation.
	/// </summary>
	private Dictionary<VuforiaComponent, DataSet> dataSetDictionay 	= new Dictionary<VuforiaComponent, DataSet>();
	/// <summary>
	/// Set to true at the end of AjustVuforiaCamera. Being static, it is shared by every instance.
	/// </summary>
	private static bool cameraIsRunning														= false;
	/// <summary>
	/// Name of the trackable currently in view. ReloadTargetObjects uses it to rebuild the
	/// augmentation at once for a target that is still visible. An empty string means none.
	/// </summary>
	private string activeTrackableBehaviourName												= string.Empty;
	#endregion
	
	#region Private			
	/// <summary>
	/// Connects the current component's events to this loader's handlers and routes
	/// DefaultTrackableEventHandler's static find/lose events to the component. It must be paired
	/// with UnsubscribeObjectDependentEvents on the same component, because removal relies on the
	/// same delegate references.
	/// </summary>
	private void SubscribeObjectDependentEvents()
	{
		if(currentVuforiaComponent != null)
		{
			if(sceneCameraImageHandler != null)
			{
				sceneCameraImageHandler.vuforiaComponent = currentVuforiaComponent;
				currentVuforiaComponent.onVuforiaVideoConfigChangedEvent += sceneCameraImageHandler.AjustCameraProperties;
			}
			else
			{
				UnifyDebugger.LogError("SceneCameraImageHandler not set on the DataSetLoader script..");
			}
			
			// These events are static, so only the component subscribed here gets target
			// found/lost notifications until it is unsubscribed.
			DefaultTrackableEventHandler.onFindTarget += currentVuforiaComponent.RaiseTargetFoundEvent;
			DefaultTrackableEventHandler.onLoseTarget += currentVuforiaComponent.RaiseTargetLostEvent;
			
			//VuforiaComponent events
			currentVuforiaComponent.onVuforiaTargetChangedEvent 	+= ReloadTargetObjects;
			currentVuforiaComponent.onVuforiaTargetUpdatedEvent 	+= UpdateTargetObjects;
			// The camera-direction handler is attached only outside the editor. The unsubscribe
			// side checks the same condition, so adding and removing stay symmetric.
			if(!Application.isEditor)
			{
				currentVuforiaComponent.onVuforiaCameraDirectionChangedEvent	+= AjustVuforiaCamera;
			}
			currentVuforiaComponent.onVuforiaVideoConfigChangedEvent			+= UpdateVuforiaCameraCenterMode;
			currentVuforiaComponent.onVuforiaDataSetChangedEvent	+= LoadDataSet;
			currentVuforiaComponent.onVuforiaTrackingStatusChangedEvent 		+= OnChangeDataSetStatus;
		}
		else
		{
			UnifyDebugger.LogError("Vuforia Component object not set.");
		}
	}
	
	/// <summary>
	/// Mirrors SubscribeObjectDependentEvents and then clears currentVuforiaComponent. Any caller
	/// that still needs the component as a dictionary key must finish with it before calling this.
	/// </summary>
	private void UnsubscribeObjectDependentEvents()
	{
		if(currentVuforiaComponent != null)
		{
			if(sceneCameraImageHandler != null)
			{
				sceneCameraImageHandler.vuforiaComponent = null;
				currentVuforiaComponent.onVuforiaVideoConfigChangedEvent -= sceneCameraImageHandler.AjustCameraProperties;
			}
			else
			{
				UnifyDebugger.LogError("SceneCameraImageHandler not set on the DataSetLoader script..");
			}
			
			DefaultTrackableEventHandler.onFindTarget -= currentVuforiaComponent.RaiseTargetFoundEvent;
			DefaultTrackableEventHandler.onLoseTarget -= currentVuforiaComponent.RaiseTargetLostEvent;
			
			currentVuforiaComponent.onVuforiaTargetChangedEvent 	-= ReloadTargetObjects;
			currentVuforiaComponent.onVuforiaTargetUpdatedEvent 	-= UpdateTargetObjects;
			if(!Application.isEditor)
			{
				currentVuforiaComponent.onVuforiaCameraDirectionChangedEvent	-= AjustVuforiaCamera;	
			}
			currentVuforiaComponent.onVuforiaVideoConfigChangedEvent			-= UpdateVuforiaCameraCenterMode;
			currentVuforiaComponent.onVuforiaDataSetChangedEvent	-= LoadDataSet;
			currentVuforiaComponent.onVuforiaTrackingStatusChangedEvent 		-= OnChangeDataSetStatus;
			
			currentVuforiaComponent = null;
		}
		else
		{
			UnifyDebugger.LogError("Vuforia Component object not set.");
		}
	}
	
	/// <summary>
	/// Does nothing for null or for the component that is already active. Otherwise it detaches the
	/// previous component, subscribes the new one and enables it through SetStatus(true), which
	/// loads or reactivates its dataset.
	/// </summary>
	private void SetActiveVuforiaComponent(VuforiaComponent _vuforiaComponent)
	{
		if(_vuforiaComponent == null || currentVuforiaComponent == _vuforiaComponent)
		{
			return;
		}
		
		if(currentVuforiaComponent != null)
		{
			UnsubscribeObjectDependentEvents();
		}
		
		currentVuforiaComponent = _vuforiaComponent;
		
		SubscribeObjectDependentEvents();
		
		SetStatus(true);
	}
	
	/// <summary>
	/// For a component that is not current, true switches to it and false is ignored. For the
	/// current component, the status is passed on to SetStatus. Example: with A active, B reporting
	/// true makes B active and unsubscribes A, while B reporting false changes nothing.
	/// </summary>
	private void OnStatusChanged(bool status, VuforiaComponent _vuforiaComponent)
	{
		if(currentVuforiaComponent != _vuforiaComponent)
		{
			if(status)
			{
				SetActiveVuforiaComponent(_vuforiaComponent);
			}
			else
			{
				return;
			}
		}
		else
		{
			SetStatus(status);
		}
	}
	
	/// <summary>
	/// The true path loads the dataset the first time or reactivates the stored DataSet and
	/// refreshes built targets, then configures the camera. The false path deactivates the dataset
	/// and detaches the component, but only if it has a DataSet.
	/// </summary>
	private void SetStatus(bool status)
	{
		vuforiaBehaviour.enabled = status;
		
		if(status)
		{
			// Without a linked dataset xml nothing is loaded, but the camera setup below still
			// runs.
			if(currentVuforiaComponent.dataSetXml != null)
			{
				if(vuforiaBehaviour != null)
				{
					// Only a component that has never been loaded goes through LoadDataSet, which
					// writes temp files and creates a new DataSet. Otherwise the existing DataSet
					// is reused without touching files.
					if(!dataSetDictionay.ContainsKey(currentVuforiaComponent) || dataSetDictionay[currentVuforiaComponent] == null)
					{
						LoadDataSet();
					}
					else
					{
						OnChangeDataSetStatus(true);
						UpdateTargetObjects();
					}
				}
				else
				{
					UnifyDebugger.LogError("VuforiaBehaviour instance is returned null.");
				}
			}
			else
			{
				UnifyDebugger.Message(TextManager.GetText("No dataset linked."));
			}
			
			UpdateVuforiaCameraCenterMode();
			AjustVuforiaCamera();
			sceneCameraImageHandler.AjustCameraProperties();
		}
		else
		{
			// If the component has no DataSet, turning it off does nothing and it stays
			// subscribed.
			if(dataSetDictionay.ContainsKey(currentVuforiaComponent) && dataSetDictionay[currentVuforiaComponent] != null)
			{
				// Deactivation has to come first, because unsubscribing nulls
				// currentVuforiaComponent, which OnChangeDataSetStatus uses as its dictionary key.
				OnChangeDataSetStatus(false);
				UnsubscribeObjectDependentEvents();
			}
		}		
	}
	
	/// <summary>
	/// Does for the destroyed component, current or not, what ResetTrackables does for the current
	/// one. It drops the component's target and trackable entries, moves video objects off their
	/// trackable, and destroys its trackable behaviours through the state manager.
	/// </summary>
	private void OnVuforiaComponentDestroyed(VuforiaComponent componentDestroyed)
	{
		List<VuforiaComponent.TargetData> 	targetDataListToDestroy 	= new List<VuforiaComponent.TargetData>();
		List<TrackableBehaviour> 			trackableListBehaviours 	= new List<TrackableBehaviour>();
		
		if(componentDestroyed != null)
		{
			sceneCameraImageHandler.OnVuforiaComponentDestroyed(componentDestroyed);
			
			if(targetDataDictionary.ContainsKey(componentDestroyed))
			{
				targetDataListToDestroy = targetDataDictionary[componentDestroyed];
				targetDataDictionary.Remove(componentDestroyed);
			}
			
			if(trackableDictionary.ContainsKey(componentDestroyed))
			{
				trackableListBehaviours = trackableDictionary[componentDestroyed];
				trackableDictionary.Remove(componentDestroyed);
			}
			
			if(trackableDictionary.ContainsKey(componentDestroyed))
			{
				trackableDictionary.Remove(componentDestroyed);
			}
			
			// Only video targets are moved. vuforiaParent is the trackable they were attached to,
			// so they go to that trackable's parent and are kept out of the trackable objects
			// destroyed below.
			foreach(VuforiaComponent.TargetData targetData in targetDataListToDestroy.Where(x => x.uiVideo != null))
			{
				targetData.sceneObject.transform.SetParent(targetData.vuforiaParent.parent, false);
			}
			
			foreach(TrackableBehaviour trackableBehaviour in trackableListBehaviours)
			{
				if(trackableBehaviour.Trackable != null)
				{
					TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(trackableBehaviour.Trackable, true);
				}
			}
		}
	}
	#endregion
	
	#region Private
	/// <summary>
	/// InstantiateTargetObject is added to onDetectTrackable before OnDetectTarget, so on a
	/// detection the augmentation is built before the active name is recorded. Vuforia is started
	/// once with the license key, and the started callback switches it off again and sets
	/// VuforiaComponent.vuforiaStarted, so it stays off until SetStatus enables it for a component.
	/// </summary>
	private void Awake()
	{
		//subscribe to global events
		VuforiaInterface.onVuforiaInitializeEvent += SetActiveVuforiaComponent;
		VuforiaInterface.onVuforiaStatusChangedEvent += OnStatusChanged;
		VuforiaInterface.onDestroyEvent += OnVuforiaComponentDestroyed;
		DefaultTrackableEventHandler.onDetectTrackable += InstantiateTargetObject;
		DefaultTrackableEventHandler.onDetectTrackable += OnDetectTarget;
		DefaultTrackableEventHandler.onLoseTrackable += OnLoseTarget;
		
		// The global subscriptions above are made even when this link is missing, and OnDestroy
		// removes them either way.
		if(vuforiaBehaviour == null)
		{
			UnifyDebugger.LogError("Missing DataSetLoder Object links.");
			return;
		}
		
		if(!vuforiaBehaviour.isActiveAndEnabled)
		{
			vuforiaBehaviour.SetAppLicenseKey(MasterData.VuforiaKey);
			
			//start vuforia
			vuforiaBehaviour.enabled = true;
		}
		
		vuforiaBehaviour.RegisterVuforiaStartedCallback
		(
			delegate()
			{
				vuforiaBehaviour.enabled = false;
				VuforiaComponent.vuforiaStarted = true;
			}
		);
	}
	
	/// <summary>
	/// Records the trackable in view for ReloadTargetObjects. OnLoseTarget clears it.
	/// </summary>
	private void OnDetectTarget(TrackableBehaviour trackableBehaviour)
	{
		activeTrackableBehaviour = trackableBehaviour;
		activeTrackableBehaviourName = trackableBehaviour.TrackableName;
	}
	
	private void OnLoseTarget(TrackableBehaviour trackableBehaviour)
	{
		activeTrackableBehaviour = null;
		activeTrackableBehaviourName = string.Empty;
	}
	
	/// <summary>
	/// Moves the Vuforia behaviour to the scene camera's position with zero local rotation and maps
	/// the component's centerMode to a Vuforia world center mode, where unknown values fall back to
	/// CAMERA. It then zeroes the local pose of the component's trackables so they start from a
	/// clean pose.
	/// </summary>
	private void UpdateVuforiaCameraCenterMode()
	{
		//reset vuforia behaviour transform
		vuforiaBehaviour.transform.position = this.sceneCameraImageHandler.vuforiaSceneCamera.transform.position;
		vuforiaBehaviour.transform.localRotation = Quaternion.Euler(Vector3.zero);
		
		switch((VuforiaComponent.CenterMode)currentVuforiaComponent.centerMode)
		{
		case VuforiaComponent.CenterMode.TARGET:
			vuforiaBehaviour.SetWorldCenterMode(VuforiaAbstractBehaviour.WorldCenterMode.FIRST_TARGET);
			break;
		case VuforiaComponent.CenterMode.CAMERA:
			vuforiaBehaviour.SetWorldCenterMode(VuforiaAbstractBehaviour.WorldCenterMode.CAMERA);
			break;
		default:
			vuforiaBehaviour.SetWorldCenterMode(VuforiaAbstractBehaviour.WorldCenterMode.CAMERA);
			break;
		}
		
		if(currentVuforiaComponent != null)
		{
			if(trackableDictionary.ContainsKey(currentVuforiaComponent))
			{
				foreach(TrackableBehaviour dTrackableBehaviour in trackableDictionary[currentVuforiaComponent])
				{
					dTrackableBehaviour.transform.localRotation = Quaternion.Euler(Vector3.zero);
					dTrackableBehaviour.transform.localPosition = Vector3.zero;
				}
			}
		}
	}
	
	private void AjustVuforiaCamera()
	{
		// The current direction and mode are captured so the camera is restarted only when the
		// component asks for something different.
		CameraDevice.CameraDirection prevCurrentCameraDirection 	= CameraDevice.Instance.GetCameraDirection();
		CameraDevice.CameraDeviceMode prevCurrentCameraDeviceMode 	= CameraDevice.CameraDeviceMode.MODE_DEFAULT;
		
		// When no video mode can be read it counts as default, so a component requesting DEFAULT
		// does not cause a restart.
		if(CameraDevice.Instance.GetSelectedVideoMode(out prevCurrentCameraDeviceMode) == false)
		{
			prevCurrentCameraDeviceMode = CameraDevice.CameraDeviceMode.MODE_DEFAULT;
		}
		
		CameraDevice.CameraDirection currentCameraDirection;
		CameraDevice.CameraDeviceMode currentCameraDeviceMode;
		
		// Unknown values in either switch fall back to the default direction or mode.
		switch((VuforiaComponent.CameraDirection)currentVuforiaComponent.cameraDirection)
		{
		case VuforiaComponent.CameraDirection.DEFAULT:
			currentCameraDirection = CameraDevice.CameraDirection.CAMERA_DEFAULT;
			break;
		case VuforiaComponent.CameraDirection.BACK:
			currentCameraDirection = CameraDevice.CameraDirection.CAMERA_BACK;
			break;
		case VuforiaComponent.CameraDirection.FRONT:
			currentCameraDirection = CameraDevice.CameraDirection.CAMERA_FRONT;
			break;
		default:
			currentCameraDirection = CameraDevice.CameraDirection.CAMERA_DEFAULT;
			break;
		}
		
		switch((VuforiaComponent.CameraDeviceMode)currentVuforiaComponent.cameraDeviceMode)
		{
		case VuforiaComponent.CameraDeviceMode.DEFAULT:
			currentCameraDeviceMode = CameraDevice.CameraDeviceMode.MODE_DEFAULT;
			break;
		case VuforiaComponent.CameraDeviceMode.QUALITY:
			currentCameraDeviceMode = CameraDevice.CameraDeviceMode.MODE_OPTIMIZE_QUALITY;
			break;
		case VuforiaComponent.CameraDeviceMode.SPEED:
			currentCameraDeviceMode = CameraDevice.CameraDeviceMode.MODE_OPTIMIZE_SPEED;
			break;
		default:
			currentCameraDeviceMode = CameraDevice.CameraDeviceMode.MODE_DEFAULT;
			break;
		}
		
		// Restarts the camera in a fixed order (stop, deinit, init with the new direction, select
		// the mode, start) and then notifies the image handler. For example, a camera on BACK with
		// a component asking for FRONT restarts, while matching values only reach the focus setup
		// below.
		if(prevCurrentCameraDirection != currentCameraDirection || prevCurrentCameraDeviceMode != currentCameraDeviceMode)
		{
			CameraDevice.Instance.Stop();
			CameraDevice.Instance.Deinit();
			CameraDevice.Instance.Init(currentCameraDirection);
			CameraDevice.Instance.SelectVideoMode(currentCameraDeviceMode);
			CameraDevice.Instance.Start();
			
			this.sceneCameraImageHandler.OnTrackablesUpdated();
		}
		
		// Continuous autofocus is tried first, and normal focus is used if the device refuses it.
		var focusModeSet = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
		
		if (!focusModeSet)
		{
			CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
		}
		
		cameraIsRunning = true;
	}
	
	/// <summary>
	/// Removes the Awake subscriptions, resets the trackables of every component if one is active,
	/// and unloads the asset bundles.
	/// </summary>
	private void OnDestroy()
	{
		//unsubscribe from events
		VuforiaInterface.onVuforiaInitializeEvent -= SetActiveVuforiaComponent;
		VuforiaInterface.onVuforiaStatusChangedEvent -= OnStatusChanged;
		VuforiaInterface.onDestroyEvent -= OnVuforiaComponentDestroyed;
		DefaultTrackableEventHandler.onDetectTrackable -= InstantiateTargetObject;
		DefaultTrackableEventHandler.onDetectTrackable -= OnDetectTarget;
		DefaultTrackableEventHandler.onLoseTrackable -= OnLoseTarget;
		
		if(currentVuforiaComponent != null)
		{
			// With resetAll, entries of every component are collected, not just those of the
			// current one.
			ResetTrackables(true);
		}
		
		//unload asset bundles
		foreach(AssetBundle assetBundle in loadedAssetBundles.Select(x => x.Value))
		{
			assetBundle.Unload(true);
		}
		loadedAssetBundles.Clear();
	}

	/// <summary>
	/// With resetAll it gathers the entries of every component and clears both dictionaries.
	/// Otherwise it removes only the current component's entries. Videos are then moved off their
	/// trackables and trackable behaviours are destroyed. DataSet entries are not touched.
	/// </summary>
	private void ResetTrackables(bool resetAll = false)
	{
		List<VuforiaComponent.TargetData> 	targetDataListToDestroy 	= new List<VuforiaComponent.TargetData>();
		List<TrackableBehaviour> 			trackableListBehaviours 	= new List<TrackableBehaviour>();
		
		if(resetAll)
		{
			//add all data
			foreach(List<VuforiaComponent.TargetData> value in targetDataDictionary.Select(x => x.Value).ToArray())
			{
				targetDataListToDestroy.AddRange(value);
			}
			
			foreach(List<TrackableBehaviour> value in trackableDictionary.Select(x => x.Value).ToArray())
			{
				trackableListBehaviours.AddRange(value);
			}
			
			//clear dictionaries
			targetDataDictionary.Clear();
			trackableDictionary.Clear();
		}
		else
		{
			if(currentVuforiaComponent != null)
			{
				//remove specific data
				if(targetDataDictionary.ContainsKey(currentVuforiaComponent))
				{
					targetDataListToDestroy = targetDataDictionary[currentVuforiaComponent];
					targetDataDictionary.Remove(currentVuforiaComponent);
				}
				
				if(trackableDictionary.ContainsKey(currentVuforiaComponent))
				{
					trackableListBehaviours = trackableDictionary[currentVuforiaComponent];
					trackableDictionary.Remove(currentVuforiaComponent);
				}
			}
		}
		
		foreach(VuforiaComponent.TargetData targetData in targetDataListToDestroy.Where(x => x.uiVideo != null))
		{
			targetData.sceneObject.transform.SetParent(targetData.vuforiaParent.parent, false);
		}
		
		foreach(TrackableBehaviour trackableBehaviour in trackableListBehaviours)
		{
			if(trackableBehaviour.Trackable != null)
			{
				TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(trackableBehaviour.Trackable, true);
			}
		}
	}

	/// <summary>
	/// Stops the tracker, then either activates the current component's DataSet and starts the
	/// tracker again, or deactivates the DataSet and leaves the tracker stopped. Without a DataSet
	/// entry it logs an error and returns.
	/// </summary>
	private void OnChangeDataSetStatus(bool status)
	{
		ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
		
		if(tracker == null || !dataSetDictionay.ContainsKey(currentVuforiaComponent) || dataSetDictionay[currentVuforiaComponent] == null)
		{
			UnifyDebugger.LogError("Could not change dataset status. ObjectTracker instance is null.");
			return;
		}
		
		bool currentTrackerStatus = tracker.IsActive;
		
		tracker.Stop();
		
		if(status)
		{
			tracker.ActivateDataSet(dataSetDictionay[currentVuforiaComponent]);
			tracker.Start();
		}
		else
		{
			tracker.DeactivateDataSet(dataSetDictionay[currentVuforiaComponent]);
		}
	}
	
	/// <summary>
	/// Replaces the current component's DataSet. It stops the tracker, deactivates the old DataSet,
	/// resets its trackables and destroys it, creates a new one, writes the temp files and loads
	/// them by absolute path. It then activates, starts the tracker and takes over the new
	/// trackable behaviours.
	/// </summary>
	private void LoadDataSet()
	{
		ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
		
		if(tracker == null)
		{
			UnifyDebugger.LogError("Could not get the Vuforia ObjectTracker.");
			return;
		}
		
		if(tracker.IsActive)
		{
			tracker.Stop();
		}
		
		if(dataSetDictionay.ContainsKey(currentVuforiaComponent))
		{
			if(dataSetDictionay[currentVuforiaComponent] != null)
			{
				tracker.DeactivateDataSet(dataSetDictionay[currentVuforiaComponent]);
				// The component's target objects and trackable behaviours are cleared while the
				// old DataSet still exists.
				ResetTrackables();
				
				tracker.DestroyDataSet(dataSetDictionay[currentVuforiaComponent], false);
			}
			// An existing key whose value is null, or whose DataSet was just destroyed, gets the
			// fresh DataSet.
			dataSetDictionay[currentVuforiaComponent] = tracker.CreateDataSet();
		}
		else
		{
			dataSetDictionay.Add(currentVuforiaComponent, tracker.CreateDataSet()); //add
		}
		
		//load linked dataset
		string dataSetFilePath = GenerateTempDataSetFiles();
		
		// An empty path means the name, xml or dat is missing. The new empty DataSet stays stored
		// and the tracker stays stopped.
		if(!string.IsNullOrEmpty(dataSetFilePath))
		{
			if(dataSetDictionay[currentVuforiaComponent].Load(dataSetFilePath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
			{
				if(!tracker.ActivateDataSet(dataSetDictionay[currentVuforiaComponent]))
				{
					UnifyDebugger.Message("<color=yellow>Failed to Activate DataSet: " + currentVuforiaComponent.dataSetName + "</color>");
				}
				
				// Failure to activate or to start is only reported, and ReloadTargetObjects still
				// runs.
				if(!tracker.Start())
				{
					UnifyDebugger.Message("<color=yellow>Tracker Failed to Start.</color>");
				}
				
				ReloadTargetObjects();
			}
			else
			{
				UnifyDebugger.LogError("<color=yellow>Failed to load dataset: '" + currentVuforiaComponent.dataSetName + "'</color>");
			}
		}
	}
	
	/// <summary>
	/// Runs on each detection. It looks for target data named like the trackable that has not been
	/// handled yet. If enableTrack is set, it builds the prefab or attaches the video, records the
	/// data and may start extended tracking. If enableTrack is not set, the trackable's behaviours
	/// are destroyed.
	/// </summary>
	private void InstantiateTargetObject(TrackableBehaviour trackableBehaviour)
	{
		if(currentVuforiaComponent == null)
		{
			UnifyDebugger.LogError("Vuforia object not active on target detection.");
			return;
		}
		
		if(!targetDataDictionary.ContainsKey(currentVuforiaComponent))
		{
			targetDataDictionary.Add(currentVuforiaComponent, new List<VuforiaComponent.TargetData>());
		}
		
		//check if prefab should be instantiated
		if
		(
			currentVuforiaComponent.targetDataList.Any
			(
				x => x.name == trackableBehaviour.TrackableName &&
				!targetDataDictionary[currentVuforiaComponent].Any(y => y == x)
			)
		)
		{
			// Only the first entry with the trackable's name is used.
			VuforiaComponent.TargetData data = currentVuforiaComponent.targetDataList.FirstOrDefault(x => x.name == trackableBehaviour.TrackableName);
			
			if(data.enableTrack)
			{
				GameObject instance = null;
				
				if(data.objectType == VuforiaComponent.ObjectType.PREFAB)
				{
					if(data.objectToInstantiate != null)
					{
						// The instance is wrapped in a new parent that carries a CanvasGroup with
						// interaction and raycast blocking off. The parent is attached to the
						// trackable with its local pose kept. The parent takes the offset and
						// reference rotation, and the child takes the rotation and scale.
						instance = Instantiate(data.objectToInstantiate) as GameObject;
						
						GameObject instanceParent = new GameObject(instance.name + "_Parent");
						
						CanvasGroup canvasGroup = instanceParent.AddComponent<CanvasGroup>();
						canvasGroup.interactable = false;
						canvasGroup.blocksRaycasts = false;
						data.runtimeCanvasGroup = canvasGroup;
						
						data.sceneObject = instanceParent;
						data.myTransform = instance.transform;
						
						instanceParent.transform.SetParent(trackableBehaviour.gameObject.transform, false);
						
						//parent the instance to the var
						instance.transform.parent = data.sceneObject.transform;

						// The whole hierarchy is moved to the layer that
						// LayerManager.FromFakeToReal(1) returns.
						ChangeLayerRecursively(data.sceneObject, LayerManager.FromFakeToReal(1));
						
						//scale the OBJ
						instance.transform.localScale = Vector3.one * data.scale;
						AdjustVuforiaObject(instanceParent.transform, instance.transform, data);
						instance.gameObject.SetActive(true);
					}
					else
					{
						UnifyDebugger.Log("<color=yellow>Warning: No augmentation object specified for: " + trackableBehaviour.TrackableName + "</color>");
					}				 
				}
				else if(data.objectType == VuforiaComponent.ObjectType.VIDEO)
				{
					//set Video
					if(data.sceneObject != null)
					{
						// Videos reuse an existing scene object and its uiVideo. They are attached
						// by setting the parent, which keeps their world position.
						instance = data.uiVideo.gameObject;
						data.sceneObject.transform.parent = trackableBehaviour.gameObject.transform;
						instance.transform.parent = data.sceneObject.transform;
						
						ChangeLayerRecursively(data.sceneObject, LayerManager.FromFakeToReal(1));
						
						UIVideoComponent videoComponent = instance.GetComponent<UIVideoComponent>();
						Vector2 videoSize = videoComponent.videoSize;
						// Dividing by the video height makes videoSize.y times the scale equal
						// data.scale. For example, a height of 720 with a scale of 0.5 gives about
						// 0.000694 on each axis.
						instance.transform.localScale = new Vector3(1f, 1f, (float)1) * data.scale / videoSize.y;
						
						AdjustVuforiaObject(data.sceneObject.transform, instance.transform, data);
						data.uiVideo.visibleSelf = true;
					}
					else
					{
						UnifyDebugger.Log("<color=yellow>Warning: No video object specified for: " + trackableBehaviour.TrackableName + "</color>");
					}

				}
				
				if(instance != null)
				{
					// The trackable the object was attached to is stored, so a reset can move a
					// video to that trackable's parent.
					data.vuforiaParent = data.sceneObject.transform.parent;
				}
				
				// The data is recorded even when nothing was built, so the missing-object warning
				// appears once per load.
				targetDataDictionary[currentVuforiaComponent].Add(data);

				// Extended tracking is started on whichever image or cylinder target the trackable
				// object carries.
				if(data.useExtendedTracking)
				{
					ImageTargetBehaviour imageTargetBehaviour =trackableBehaviour.gameObject.GetComponent<ImageTargetBehaviour>();
					if(imageTargetBehaviour != null)
					{
						imageTargetBehaviour.ImageTarget.StartExtendedTracking();
					}
					
					CylinderTargetBehaviour cylinderTargetBehaviour = trackableBehaviour.gameObject.GetComponent<CylinderTargetBehaviour>();
					if(cylinderTargetBehaviour != null)
					{
						cylinderTargetBehaviour.CylinderTarget.StartExtendedTracking();
					}
				}
			}
			else
			{
				TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(trackableBehaviour.Trackable, true);
			}
		}
	}
	
	/// <summary>
	/// Sets the parent's rotation to VuforiaComponent.rotationReference and its scale to one, then
	/// measures the child. Videos use videoSize x, y, x times the video's local scale, and other
	/// objects use combined mesh bounds. The parent is moved by the offset scaled per axis by that
	/// size and then rotated. Example: offset (0,0.5,0), size (2,4,2) and zero reference rotation
	/// put the parent at (0,2,0).
	/// </summary>
	private void AdjustVuforiaObject(Transform parent, Transform child, VuforiaComponent.TargetData data)
	{
		//reset transform
		parent.localRotation = Quaternion.Euler(VuforiaComponent.rotationReference);
		parent.localScale = Vector3.one;
		
		//adjust scale
		Vector3 childrenScale = Vector3.one;
		//check if it's a video
		if(data.uiVideo != null)
		{
			childrenScale = Vector3.Scale(new Vector3(data.uiVideo.videoSize.x, data.uiVideo.videoSize.y, data.uiVideo.videoSize.x), data.uiVideo.transform.localScale);
		}
		else
		{
			Vector3 maxEdge = Vector3.zero;
			Vector3 minEdge = Vector3.zero;
			
			MeshFilter meshFilter = child.GetComponent<MeshFilter>();
			Mesh mesh = null;
			if(meshFilter != null)
			{
				mesh = meshFilter.sharedMesh;
			}
			else
			{
				SkinnedMeshRenderer skinnedMeshRenderer = child.GetComponent<SkinnedMeshRenderer>();
				if(skinnedMeshRenderer != null)
				{
					mesh = skinnedMeshRenderer.sharedMesh;
				}	
			}
			
			if(mesh != null)
			{
				// The edges start at zero, so the box always includes the origin. For example, a
				// mesh spanning y 1 to 3 gives a minimum of 0, a maximum of 3 and a size of 3.
				maxEdge = Vector3.Max(maxEdge, Vector3.Scale(mesh.bounds.center + mesh.bounds.extents, child.localScale));
				minEdge = Vector3.Min(minEdge, Vector3.Scale(mesh.bounds.center - mesh.bounds.extents, child.localScale));
			}
			
			// The descendants' box is joined with the child's own mesh box using SizeData's union.
			childrenScale = (GetChildrenSizeRecursively(child) + new SizeData(maxEdge, minEdge)).localSize;
		}
		
		// Only a size of zero on every axis is replaced, so that the offset then applies in plain
		// units.
		if(childrenScale == Vector3.zero)
		{
			childrenScale = Vector3.one;
		}
		
		//adjust position
		parent.localPosition = parent.localRotation * Vector3.Scale(data.offset, childrenScale);
		
		child.localPosition = Vector3.zero;
		
		child.localRotation = Quaternion.Euler(data.rotation);
	}
	
	/// <summary>
	/// Returns a box in the parent's local space that covers the meshes of all descendants. For
	/// each child, its mesh box is moved by its localPosition and scaled by its localScale, then
	/// joined with its descendants' box. Child rotations are not applied, and the result is scaled
	/// by the parent's localScale. An empty hierarchy gives zero center and size.
	/// </summary>
	SizeData GetChildrenSizeRecursively(Transform parent)
	{
		SizeData childrenSizeData = new SizeData();
		
		foreach(Transform child in parent)
		{
			SizeData subChildrenSizeData = GetChildrenSizeRecursively(child);
			SizeData returnedSize = subChildrenSizeData;
			
			MeshFilter meshFilter = child.GetComponent<MeshFilter>();
			Mesh mesh = null;
			if(meshFilter != null)
			{
				mesh = meshFilter.sharedMesh;
			}
			else
			{
				SkinnedMeshRenderer skinnedMeshRenderer = child.GetComponent<SkinnedMeshRenderer>();
				if(skinnedMeshRenderer != null)
				{
					mesh = skinnedMeshRenderer.sharedMesh;
				}	
			}
			
			Vector3 maxEdge = Vector3.zero;
			Vector3 minEdge = Vector3.zero;
			
			if(mesh != null)
			{
				maxEdge = Vector3.Max(maxEdge, child.localPosition + Vector3.Scale(mesh.bounds.center + mesh.bounds.extents, child.localScale));
				minEdge = Vector3.Min(minEdge, child.localPosition + Vector3.Scale(mesh.bounds.center - mesh.bounds.extents, child.localScale));
			}
			
			childrenSizeData = childrenSizeData + returnedSize + new SizeData(maxEdge, minEdge);				
		}
		
		childrenSizeData.localCenter = Vector3.Scale(childrenSizeData.localCenter, parent.localScale);
		childrenSizeData.localSize = Vector3.Scale(childrenSizeData.localSize, parent.localScale);
		
		return childrenSizeData;
	}
	
	/// <summary>
	/// Destroys the scene objects of recorded prefab targets (videos are kept for reuse) and
	/// forgets the recorded data. It then takes every trackable behaviour whose trackable ID
	/// belongs to the current DataSet, and rebuilds at once the target still in view. It requires a
	/// DataSet entry for the current component.
	/// </summary>
	private void ReloadTargetObjects()
	{
		if(currentVuforiaComponent == null)
		{
			UnifyDebugger.LogError("Vuforia object is not active.");
			return;
		}
		
		if(targetDataDictionary.ContainsKey(currentVuforiaComponent))
		{
			GameObject[] sceneObjectsToDestroy = targetDataDictionary[currentVuforiaComponent].Where(x => x.uiVideo == null).Select(x => x.sceneObject).ToArray();
			
			for(int x = sceneObjectsToDestroy.Length - 1; x >= 0; x--)
			{
				if(sceneObjectsToDestroy[x] != null)
				{
					Destroy(sceneObjectsToDestroy[x]);
				}
			}
			
			targetDataDictionary.Remove(currentVuforiaComponent);
		}
		
		IEnumerable<TrackableBehaviour> trackableBehaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
		IEnumerable<Trackable> dataSetTrackables = dataSetDictionay[currentVuforiaComponent].GetTrackables();
		
		if(!trackableDictionary.ContainsKey(currentVuforiaComponent))
		{
			trackableDictionary.Add(currentVuforiaComponent, new List<TrackableBehaviour>());
		}
		
		// The matches are copied into an array first. Each one is parented under the component
		// with its world pose kept, gets the event handler and TurnOffBehaviour, and is named by a
		// running index: with 2 already stored, the next is named "3 : Name".
		foreach(TrackableBehaviour trackableBehaviour in trackableBehaviours.Where(x=> dataSetTrackables.Any(y => y.ID == x.Trackable.ID)).ToArray())
		{
			trackableBehaviour.gameObject.name = (trackableDictionary[currentVuforiaComponent].Count + 1) + " : " + trackableBehaviour.TrackableName;
			trackableBehaviour.transform.SetParent(currentVuforiaComponent.transform, true);
			trackableBehaviour.gameObject.AddComponent<DefaultTrackableEventHandler>();
			trackableBehaviour.gameObject.AddComponent<TurnOffBehaviour>();
			
			trackableDictionary[currentVuforiaComponent].Add(trackableBehaviour);
			
			if(!string.IsNullOrEmpty(activeTrackableBehaviourName))
			{
				if(activeTrackableBehaviourName == trackableBehaviour.TrackableName)
				{
					InstantiateTargetObject(trackableBehaviour);
				}
			}
		}
	}
	
	/// <summary>
	/// Reapplies scale, placement and the extended-tracking flag to targets already built after
	/// their settings change. Only entries that have a scene object and enableTrack set are
	/// handled, and no new targets are built.
	/// </summary>
	private void UpdateTargetObjects()
	{
		if(!targetDataDictionary.ContainsKey(currentVuforiaComponent))
		{
			return;
		}
		
		foreach(VuforiaComponent.TargetData data in targetDataDictionary[currentVuforiaComponent].Where(x => x.sceneObject != null).ToArray())
		{
			if(data.enableTrack)
			{
				GameObject instance = data.myTransform.gameObject;
				
				if(data.objectType == VuforiaComponent.ObjectType.PREFAB)
				{
					//scale the OBJ
					if(data.objectToInstantiate != null)
					{
						instance.transform.localScale = Vector3.one * data.scale;
						AdjustVuforiaObject(data.sceneObject.transform, instance.transform, data);
					}
				}
				else if(data.objectType == VuforiaComponent.ObjectType.VIDEO)
				{
					//set Video
					if(data.sceneObject != null)
					{
						UIVideoComponent videoComponent = instance.GetComponent<UIVideoComponent>();
						Vector2 videoSize = videoComponent.videoSize;
						instance.transform.localScale = new Vector3(1f, 1f, (float)1) * data.scale / videoSize.y;
						AdjustVuforiaObject(data.sceneObject.transform, instance.transform, data);
					}
				}
				
				// The scene object's parent is the trackable object, which carries any image or
				// cylinder target component. Extended tracking is started or stopped to match the
				// current flag.
				ImageTargetBehaviour imageTargetBehaviour = data.sceneObject.transform.parent.GetComponent<ImageTargetBehaviour>();
				if(imageTargetBehaviour != null)
				{
					if(data.useExtendedTracking)
					{
						imageTargetBehaviour.ImageTarget.StartExtendedTracking();
					}
					else
					{
						imageTargetBehaviour.ImageTarget.StopExtendedTracking();
					}
				}
				
				CylinderTargetBehaviour cylinderTargetBehaviour = data.sceneObject.transform.parent.GetComponent<CylinderTargetBehaviour>();
				if(cylinderTargetBehaviour != null)
				{
					if(data.useExtendedTracking)
					{
						cylinderTargetBehaviour.CylinderTarget.StartExtendedTracking();
					}
					else
					{
						cylinderTargetBehaviour.CylinderTarget.StopExtendedTracking();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the layer depth-first on the object and on every descendant.
	/// </summary>
	private void ChangeLayerRecursively(GameObject target, int layerToSet)
	{
		target.layer = layerToSet;
		
		foreach(Transform child in target.transform)
		{
			ChangeLayerRecursively(child.gameObject, layerToSet);
		}
	}
	#endregion

	#region Public	
	
	/// <summary>
	/// Writes the processed xml and the dat bytes into persistentDataPath, overwriting any existing
	/// files, and returns the xml path. Both names include the guid, for example
	/// "Cards_&lt;guid&gt;.xml". It returns an empty string when the name is empty or either asset
	/// is missing.
	/// </summary>
	public string GenerateTempDataSetFiles()
	{	
		if(!string.IsNullOrEmpty(currentVuforiaComponent.dataSetName) && currentVuforiaComponent.dataSetXml != null && currentVuforiaComponent.dataSetDat != null)
		{
			//create unique temp file names
			string dataSetXmlFileName 	= string.Format("{0}_{1}.xml", currentVuforiaComponent.dataSetName, currentVuforiaComponent.guid );
			string dataSetDatFileName 	= string.Format("{0}_{1}.dat", currentVuforiaComponent.dataSetName, currentVuforiaComponent.guid );
			var dataSetXmlPath 			= Path.Combine(Application.persistentDataPath, dataSetXmlFileName);
			
			//process the data set xml before writing it
			string finalXmlSet;
			currentVuforiaComponent.CheckAndProcessDataSetXml(currentVuforiaComponent.dataSetXml.text, out finalXmlSet);
			
			File.WriteAllText(dataSetXmlPath, finalXmlSet);
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, dataSetDatFileName), currentVuforiaComponent.dataSetDat.bytes);
			
			return dataSetXmlPath;
		}
		
		return string.Empty;
	}
	
	#endregion
	
	#region Data
	
	/// <summary>
	/// An axis-aligned box stored as center and size. The constructor builds it from its max and
	/// min corners, and the parameterless one gives a zero box at the origin.
	/// </summary>
	private class SizeData
	{
		public Vector3 localCenter = Vector3.zero;
		public Vector3 localSize = Vector3.zero;
		
		public SizeData(Vector3 maxEdge, Vector3 minEdge)
		{
			localCenter = (maxEdge + minEdge) * 0.5f;
			localSize = maxEdge - minEdge;
		}
		
		public SizeData()
		{			
		}
		
		/// <summary>
		/// Returns the smallest box containing both. For example, center (0,0,0) size (2,2,2)
		/// joined with center (3,0,0) size (2,2,2) gives min (-1,-1,-1), max (4,1,1), center
		/// (1.5,0,0) and size (5,2,2).
		/// </summary>
		public static SizeData operator +(SizeData a, SizeData b)
		{
			Vector3 maxEdge = Vector3.Max((a.localCenter + a.localSize * 0.5f), (b.localCenter + b.localSize * 0.5f));
			Vector3 minEdge = Vector3.Min((a.localCenter - a.localSize * 0.5f), (b.localCenter - b.localSize * 0.5f));
			
			return new SizeData(maxEdge, minEdge);
		}
		
	}
	#endregion
}
