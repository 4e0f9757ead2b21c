/*
 * Places a Unity object on a 2D map from live GPS readings and raises GPS-driven events. Each
 * frame, Update reads GPSServiceController's last location and converts it to map coordinates
 * through GetPositionReference. That conversion uses reference points, each pairing a scene
 * position with a latitude and longitude. Update then moves the object, sizes a tinted precision
 * sphere from the estimated error and raises the position events. It also tracks which checkpoints
 * of the chosen group lie inside their class's visible range, raising an activation or
 * deactivation event on each crossing. SetReferencePoint and RemoveReferencePoint keep matching
 * child GameObjects, and the editor gizmo draws each checkpoint's range as a ring using the same
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class GPSLocationBehaviour : BaseBehaviour // Use "GPSLocationBehaviour" as file name when implementing
{
	/// <summary>
	/// Parent object of the tinted sphere that shows the error area. DeployPrecisionMesh creates it
	/// when null, Update scales it to the estimated map precision, and OnDestroying destroys it.
	/// </summary>
	public GameObject precisionMesh;
    [HideInInspector]
	public ScrollComponent parentScroll;
	private bool dataSyncronized;

	/// <summary>
	/// Latest raw GPS coordinates, with x compared against latitude and y against longitude
	/// elsewhere. Update replaces it with a new object on every frame while the service runs, so a
	/// reference taken earlier does not change.
	/// </summary>
	[NonSerialized]
	private DoubleVector3 _location = new DoubleVector3();

	public static readonly double gpsPrecision = 0.00001;
	/// <summary>
	/// Cap on how many nearest reference points GetPositionReference combines; every three-point
	/// subset of them yields at most one candidate position.
	/// </summary>
	public static readonly int maxNumberOfReferencesPerProcess = 5;

	/// <summary>
	/// Meshes for the editor range rings, reused by checkpoint index across gizmo redraws. The
	/// field is static, so all instances share this one cache.
	/// </summary>
	private static List<Mesh> editorDounutMesh = new List<Mesh>();

	/// <summary>
	/// Checkpoints currently inside their visible range. Events fire only when a checkpoint enters
	/// or leaves this list, so each crossing fires once rather than every frame.
	/// </summary>
	private List<GPSCheckpoint> activeCheckpointList = new List<GPSCheckpoint>();

	// Invokers
	private EventHandler<EventArgs> positionUpdatedInvoker;
	private EventHandler<EventArgs> checkpointActivatedInvoker;
	private EventHandler<EventArgs> checkpointDeactivatedInvoker;

	// Settings
	[SerializeField]
	[HideInInspector]
	private int _checkpointGroupID = -1;
	[SerializeField]
	[HideInInspector]
	private bool _fixScale;
	[SerializeField]
	[HideInInspector]
	private bool _lockParentScroll;
	[SerializeField]
	[HideInInspector]
	private bool _usePrecisionThreshold;
	[SerializeField]
	[HideInInspector]
	private UnityEngine.GameObject referencePointsContainer;
	/// <summary>
	/// Target world (lossy) scale that Update restores while fixScale is on. It is captured from
	/// localScale at Start or when fixScale turns on.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private Vector3 _fixedScale = Vector3.one;
	[SerializeField]
	[HideInInspector]
	private List<ReferencePointDescription> _referencePoints = new List<ReferencePointDescription>();
	[SerializeField]
	[HideInInspector]
	private Color _precisionColor = new Color(1.0f, 1.0f, 1.0f, 0.2f);
	[SerializeField]
	[HideInInspector]
	private bool _showPrecision = true;
	[SerializeField]
	[HideInInspector]
	private Vector2 _referencePointsScrollPos = Vector2.zero;
	[SerializeField]
	[HideInInspector]
	private bool _showCoordinatesOnScene = true;
	[SerializeField]
	[HideInInspector]
	private bool _showCheckpointsOnScene = true;
	/// <summary>
	/// Upper bound on estimatedRealPrecision, in the distance units CalculateRelativePosition
	/// returns. When usePrecisionThreshold is on and the error exceeds it, Update hides the
	/// component and the precision mesh.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private float _precisionThreshold = 100.0f;
	/// <summary>
	/// These four identifiers are written just before the matching event is raised, so handlers can
	/// read which checkpoint changed through the public getters. The plain identifier is empty when
	/// the checkpoint has none.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private string _lastActiveCheckpointClassIdentifier = string.Empty;
	[SerializeField]
	[HideInInspector]
	private string _lastActiveCheckpointIdentifier = string.Empty;
	[SerializeField]
	[HideInInspector]
	private string _lastDeactiveCheckpointClassIdentifier = string.Empty;
	[SerializeField]
	[HideInInspector]
	private string _lastDeactiveCheckpointIdentifier = string.Empty;

	// Internal Logic
	private bool scrollHadTouchBeforeLock;
	/// <summary>
	/// Guards against subscribing twice. Unity calls OnEnable before Start, and OnDisable clears
	/// the flag so a later OnEnable subscribes again.
	/// </summary>
	private bool isSubscribedToLocationService;

	// Setting Names
	#region Setting Names
	private const string locationPropertyName = "location";
	private const string locationPropertyDesc = "Vector (double) containing the GPS coordinates";

	// Fix Scale
	private const string fixScalePropertyName = "Fix Scale";
	private const string fixScalePropertyDesc = "Boolean indicating if the component attached will have it's scale adjusted if the parent scroll's zoom is modified.";

	// Lock Parent Scroll
	private const string lockParentScrollPropertyName = "Lock Parent Scroll";
	private const string lockParentScrollPropertyDesc = "If the parent of the component that the GPS behaviour is attached to is a scroll, it will lock the scroll and keep track of it's position.";

	// Show Precision Area
	private const string showPrecisionPropertyName = "Show Precision";
	private const string showPrecisionPropertyDesc = "Boolean indicating if the GPS precision area is enabled.";


	// GPS Horizontal Precision
	private const string gpsHorizontalPrecisionPropertyName = "GPS Horizontal Precision";
	private const string gpsHorizontalPrecisionPropertyDesc = "If the GPS service is available it returns the horizontal precision, otherwise returns 0.";

	private const string lastActiveCheckpointClassIdentifierPropertyName = "Last Active Checkpoint Class Identifier";
	private const string lastActiveCheckpointClassIdentifierPropertyDesc = "Contains the identifier of the last checkpoints actived.";

	private const string lastActiveCheckpointIdentifierPropertyName = "Last Active Checkpoint Identifier";
	private const string lastActiveCheckpointIdentifierPropertyDesc = "Contains the class identifier of the last checkpoints actived.";

	private const string lastDeactiveCheckpointClassIdentifierPropertyName = "Last Deactive Checkpoint Class Identifier";
	private const string lastDeactiveCheckpointClassIdentifierPropertyDesc = "Contains the identifier of the last checkpoints deactived.";

	private const string lastDeactiveCheckpointIdentifierPropertyName = "Last Deactive Checkpoint Identifier";
	private const string lastDeactiveCheckpointIdentifierPropertyDesc = "Contains the class identifier of the last checkpoints deactived.";


	// Lock Parent Scroll
	private const string lockParentScrollActionName = "Lock Parent Scroll";
	private const string lockParentScrollActionDesc = "Locks parent scroll position to calculated GPS position.";
	private const string lockParentScrollActionParam0 = "Locked";

	// Show Precision Area
	private const string showPrecisionAreaActionName = "Show Precision Area";
	private const string showPrecisionAreaActionDesc = "Shows GPS precision area.";

	// Hide Precision Area
	private const string hidePrecisionAreaActionName = "Hide Precision Area";
	private const string hidePrecisionAreaActionDesc = "Hides GPS precision area.";

	// On Position Updated Event
	private const string positionUpdatedEventName = "Position Updated";
	/// <summary>
	/// Same text as the event name constant. It serves as the key in eventsList and as the name
	/// Update passes to RaiseEvent.
	/// </summary>
	public static readonly string positionUpdated = "Position Updated";
	private const string positionUpdatedEventDesc = "Event triggered every time the position is updated.";

	// On Checkpoint Actived Event
	private const string checkpointActivatedEventName = "Checkpoint Activated";
	private const string checkpointActivatedEventDesc = "Event triggered every time a checkpoint enters it's active area.";

	// On Checkpoint Deactived Event
	private const string checkpointDeactivatedEventName = "Checkpoint Deactivated";
	private const string checkpointDeactivatedEventDesc = "Event triggered every time a checkpoint exits it's active area.";

	#endregion

	#region Events

	/// <summary>
	/// The event accessors store handlers in the private invoker fields, which Update hands to
	/// RaiseEvent. The attributes expose each event under its display name and description.
	/// </summary>
	[SuperTriggerEvent(positionUpdatedEventName, positionUpdatedEventDesc)]
	public event EventHandler<EventArgs> positionUpdatedEvent
	{
		add { positionUpdatedInvoker += value; }
		remove { positionUpdatedInvoker -= value; }
	}

	[SuperTriggerEvent(checkpointActivatedEventName, checkpointActivatedEventDesc)]
	public event EventHandler<EventArgs> checkpointActivatedEvent
	{
		add { checkpointActivatedInvoker += value; }
		remove { checkpointActivatedInvoker -= value; }
	}

	[SuperTriggerEvent(checkpointDeactivatedEventName, checkpointDeactivatedEventDesc)]
	public event EventHandler<EventArgs> checkpointDeactivatedEvent
	{
		add { checkpointDeactivatedInvoker += value; }
		remove { checkpointDeactivatedInvoker -= value; }
	}
	#endregion

	#region Properties
	// GPS Horizontal Precision
	[SuperTriggerProperty(gpsHorizontalPrecisionPropertyName, gpsHorizontalPrecisionPropertyDesc)]
	public float gpsHorizontalPrecision
	{
		get
		{
			// Reports the x component of the last location's accuracy only while the location
			// service runs; any other status gives 0.
			if (GPSServiceController.status == LocationServiceStatus.Running)
				return GPSServiceController.lastLocation.accuracy.x;
			else return 0.0f;
		}
	}

	[SuperTriggerProperty(lastActiveCheckpointClassIdentifierPropertyName, lastActiveCheckpointClassIdentifierPropertyDesc)]
	public string lastActiveCheckpointClassIdentifier
	{
		get
		{
			return _lastActiveCheckpointClassIdentifier;
		}
	}

	[SuperTriggerProperty(lastActiveCheckpointIdentifierPropertyName, lastActiveCheckpointIdentifierPropertyDesc)]
	public string lastActiveCheckpointIdentifiers
	{
		get
		{
			return _lastActiveCheckpointIdentifier;
		}
	}

	[SuperTriggerProperty(lastDeactiveCheckpointClassIdentifierPropertyName, lastDeactiveCheckpointClassIdentifierPropertyDesc)]
	public string lastDeactiveCheckpointClassIdentifier
	{
		get
		{
			return _lastDeactiveCheckpointClassIdentifier;
		}
	}

	[SuperTriggerProperty(lastDeactiveCheckpointIdentifierPropertyName, lastDeactiveCheckpointIdentifierPropertyDesc)]
	public string lastDeactiveCheckpointIdentifiers
	{
		get
		{
			return _lastDeactiveCheckpointIdentifier;
		}
	}

	/// <summary>
	/// Selects which GPSCheckpointList, matched by listID, Update and the gizmo use. With the
	/// default -1, nothing is tracked unless some list has that ID.
	/// </summary>
	public int checkpointGroupID
	{
		get { return _checkpointGroupID; }
		set
		{
			_checkpointGroupID = value;
		}
	}
	/// <summary>
	/// The setter only swaps the list; it does not create or destroy the child GameObjects that
	/// SetReferencePoint made.
	/// </summary>
	public List<ReferencePointDescription> referencePoints
	{
		get { return _referencePoints; }
		set { _referencePoints = value; }
	}

	public Color precisionColor
	{
		get { return _precisionColor; }
		set
		{
			_precisionColor = value;
			if (precisionMesh != null)
			{
				// The search includes inactive children, but only the first MeshRenderer found is
				// tinted. Reading .material gives that renderer its own material instance, so
				// other users of the shared material keep their colour.
				var tempMeshRenderers = precisionMesh.GetComponentsInChildren<MeshRenderer>(true);
				if (tempMeshRenderers.Length > 0)
					tempMeshRenderers[0].material.SetColor("_Color", precisionColor);
			}
		}
	}

	public Vector2 referencePointsScrollPos
	{
		get { return _referencePointsScrollPos; }
		set { _referencePointsScrollPos = value; }
	}

	// Lock Parent Scroll
	[SuperTriggerProperty(lockParentScrollPropertyName, lockParentScrollPropertyDesc)]
	public bool lockParentScroll
	{
		get { return _lockParentScroll; }
		set { _lockParentScroll = value; }
	}

	// Fix Scale
	[SuperTriggerProperty(fixScalePropertyName, fixScalePropertyDesc)]
	public bool fixScale
	{
		get { return _fixScale; }
		set
		{
			// The scale is captured only on a false-to-true change, so setting true again keeps
			// the scale captured the first time.
			if (value && !_fixScale)
			{
				_fixedScale = this.transform.localScale;
			}
			_fixScale = value;
		}
	}

	// Show Precision Area
	[SuperTriggerProperty(showPrecisionPropertyName, showPrecisionPropertyDesc)]
	public bool showPrecision
	{
		get { return _showPrecision; }
		set
		{
			_showPrecision = value;
			// This only activates or deactivates an existing mesh. Update deploys a new one if
			// showPrecision is on and none exists.
			if (precisionMesh != null)
			{
				precisionMesh.SetActive(value);
			}
		}
	}

	public bool showCoordinatesOnScene
	{
		get { return _showCoordinatesOnScene; }
		set
		{
			_showCoordinatesOnScene = value;
		}
	}
	public bool showCheckpointsOnScene
	{
		get { return _showCheckpointsOnScene; }
		set
		{
			_showCheckpointsOnScene = value;
		}
	}

	public bool usePrecisionThreshold
	{
		get { return _usePrecisionThreshold; }
		set { _usePrecisionThreshold = value; }
	}

	public float precisionThreshold
	{
		get { return _precisionThreshold; }
		set { _precisionThreshold = value; }
	}

	#endregion

	#region Settings Getter/Setter
	// Locaition
	[SuperTriggerProperty(locationPropertyName, locationPropertyDesc)]
	public DoubleVector3 location
	{
		get { return _location; }
	}
	#endregion

	#region Class Specific Functions

	/// <summary>
	/// Sets the reference point.
	/// </summary>
	/// <returns><c>true</c>, if set reference point was successful, <c>false</c> otherwise.</returns>
	/// <param name="pointPosition">Point position.</param>
	/// <param name="pointGPSCoordinates">Point GPS coordinates.</param>
	public bool SetReferencePoint(Vector2 pointPosition, DoubleVector3 pointGPSCoordinates)
	{
		// Rejects a point when an existing one has both the same latitude and longitude, or the
		// same scene position, because && binds tighter than ||. Unity's Vector2 == compares
		// approximately.
		if (!_referencePoints.Any(x => x.latitude == pointGPSCoordinates.x && x.longitude == pointGPSCoordinates.y || x.scenePosition == pointPosition))
		{
			// The container is created on first use, parented to this object and placed at the
			// parent's position, so this object must have a parent at that moment.
			if (referencePointsContainer == null)
			{
				referencePointsContainer = new GameObject("ReferencePointsContainer");
				referencePointsContainer.transform.SetParent(this.transform);
				referencePointsContainer.transform.position = this.transform.parent.position;
			}
			ReferencePointDescription tempReferencePointDescription = null;
			// Each point's GameObject is named by its index in the list, such as "0" for the
			// first; RemoveReferencePoint renumbers the names to keep this true.
			tempReferencePointDescription = new GameObject(_referencePoints.Count.ToString()).AddComponent<ReferencePointDescription>();
			tempReferencePointDescription.gameObject.transform.SetParent(referencePointsContainer.transform);
			tempReferencePointDescription.gameObject.transform.position = this.transform.position;
			tempReferencePointDescription.latitude = pointGPSCoordinates.x;
			tempReferencePointDescription.longitude = pointGPSCoordinates.y;
			tempReferencePointDescription.scenePosition = pointPosition;
			// The local position inside the container combines the map position with this object's
			// own local z.
			tempReferencePointDescription.gameObject.transform.localPosition = new Vector3(pointPosition.x, pointPosition.y, this.transform.localPosition.z);
			tempReferencePointDescription.latitudeText = pointGPSCoordinates.x.ToString();
			tempReferencePointDescription.longitudeText = pointGPSCoordinates.y.ToString();
			_referencePoints.Add(tempReferencePointDescription);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the reference point.
	/// </summary>
	/// <returns><c>true</c>, if reference point was removed, <c>false</c> otherwise.</returns>
	/// <param name="referencePoint">Reference point.</param>
	public bool RemoveReferencePoint(ReferencePointDescription referencePoint)
	{
		// An unknown point returns false and touches no GameObject.
		if (_referencePoints.Contains(referencePoint))
		{
			if (referencePoint.gameObject != null)
				GameObject.DestroyImmediate(referencePoint.gameObject);
			_referencePoints.Remove(referencePoint);
			// Renaming keeps names equal to list indices. For example, removing "1" from "0", "1",
			// "2" renames the old "2" to "1".
			for (int i = 0; i < _referencePoints.Count; i++)
				_referencePoints[i].gameObject.name = i.ToString();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Converts a GPS position to map coordinates by treating every usable triple of nearby
	/// reference points as an affine frame, then averaging the candidates. After logging, it
	/// returns the zero result when no points exist or no triple is usable, such as with fewer than
	/// three points or all of them nearly collinear. gpsMetersPrecision is the reading's accuracy,
	/// which is scaled into map units for the precision.
	/// </summary>
	public EstimatedPosition GetPositionReference(DoubleVector3 gpsPosition, float gpsMetersPrecision)
	{
		if (referencePoints.Count <= 0)
		{
			UnifyDebugger.LogError("No refenrence points set.");
			return new EstimatedPosition();
		}
		List<Vector2> tempPossiblePositions = new List<Vector2>();
		List<float> distanceRatio = new List<float>();
		// Primary Reference
		DoubleVector3 firstRelation = new DoubleVector3();
		DoubleVector3 secondRelation = new DoubleVector3();
		Vector2 currentPlaceRelation = new Vector2(); // AB
		Vector2 currentPlaceRelation2 = new Vector2(); // AC

		Vector2 currentPos = new Vector2();
		float a = 0f;
		float b = 0f;
		float cprod = 0f;
		// The points are sorted by their distance to the GPS fix, and only the
		// maxNumberOfReferencesPerProcess nearest count, so there are at most C(5,3) = 10 triples.
		var orderedReferencePoints = referencePoints.OrderBy(x => GPSServiceController.CalculateRelativePosition(gpsPosition, new DoubleVector3(x.latitude, x.longitude, 0)).distance).ToArray();
		// Takes the smaller of 5 and the point count. With 4 points, the loops visit the 4 triples
		// (0,1,2), (0,1,3), (0,2,3) and (1,2,3).
		int maxNumberOfReferences = maxNumberOfReferencesPerProcess <= orderedReferencePoints.Length ? maxNumberOfReferencesPerProcess : orderedReferencePoints.Length;
		for (int i = 0; i < maxNumberOfReferences; i++)
		{
			for (int j = i + 1; j < maxNumberOfReferences; j++)
			{
				for (int k = j + 1; k < maxNumberOfReferences; k++)
				{
					// AB and AC are map vectors from P_i; the coordinate vectors below are built
					// from the same points in the same order, so the coefficients carry over.
					currentPlaceRelation = orderedReferencePoints[j].scenePosition - orderedReferencePoints[i].scenePosition;
					currentPlaceRelation2 = orderedReferencePoints[k].scenePosition - orderedReferencePoints[i].scenePosition;
					// The Vector2 operands widen to Vector3 with z = 0, so the magnitude equals
					// twice the area of the map triangle.
					cprod = Vector3.Cross(currentPlaceRelation, currentPlaceRelation2).magnitude;

					// Triples that are almost collinear on the map are skipped, because they
					// cannot span the plane and would produce huge coefficients. Collinearity in
					// coordinates is tested below.
					if (cprod <= 0.005f) continue;

					firstRelation.Set(orderedReferencePoints[j].latitude - orderedReferencePoints[i].latitude, orderedReferencePoints[j].longitude - orderedReferencePoints[i].longitude, 0);
					secondRelation.Set(orderedReferencePoints[k].latitude - orderedReferencePoints[i].latitude, orderedReferencePoints[k].longitude - orderedReferencePoints[i].longitude, 0);

					// Solves gps - P_i = a*(P_j - P_i) + b*(P_k - P_i) in latitude/longitude by
					// Cramer's rule. For example, with P_i = (0,0), P_j = (1,0), P_k = (0,1) and
					// gps = (0.3,0.6), the result is a = 0.3 and b = 0.6. Triples on one line in
					// coordinates have a zero determinant and are skipped like the map ones.
					double det = firstRelation.x * secondRelation.y - firstRelation.y * secondRelation.x;
					if (det == 0) continue;
					a = (float)(((gpsPosition.x - orderedReferencePoints[i].latitude) * secondRelation.y - (gpsPosition.y - orderedReferencePoints[i].longitude) * secondRelation.x) / det);
					b = (float)((firstRelation.x * (gpsPosition.y - orderedReferencePoints[i].longitude) - firstRelation.y * (gpsPosition.x - orderedReferencePoints[i].latitude)) / det);

					// The same coefficients applied to the map vectors give the candidate. With
					// map points (0,0), (100,0), (0,100) and a = 0.3, b = 0.6, the candidate is
					// (30,60).
					currentPos = orderedReferencePoints[i].scenePosition + a * currentPlaceRelation + b * currentPlaceRelation2;

					tempPossiblePositions.Add(currentPos);

					// Map units per real distance unit: the map distance from P_i to the candidate
					// divided by the real distance from P_i to the GPS position, for example 60 /
					// 120 = 0.5.
					distanceRatio.Add((float)(orderedReferencePoints[i].scenePosition - currentPos).magnitude
					/ GPSServiceController.CalculateRelativePosition(gpsPosition, new DoubleVector3(orderedReferencePoints[i].latitude, orderedReferencePoints[i].longitude, 0)).distance);
				}
			}
		}
		if (tempPossiblePositions.Count <= 0)
		{
			UnifyDebugger.LogError("Could not determine any position from given reference points.");
			return new EstimatedPosition();
		}
		// Every candidate counts with equal weight in the mean.
		float avgX = tempPossiblePositions.Average(x => x.x);
		float avgY = tempPossiblePositions.Average(x => x.y);

		Vector2 tempEstimatedPosition = new Vector2(avgX, avgY);
		float mapPrecision = 0;
		for (int i = 0; i < tempPossiblePositions.Count; i++)
		{
			// Sums squared deviations from the mean candidate. Candidates (0,0) and (2,0) around
			// mean (1,0) give 1 + 1 = 2, and the next step yields sqrt(2 / 2) = 1.
			mapPrecision += (tempEstimatedPosition - tempPossiblePositions[i]).magnitude * (tempEstimatedPosition - tempPossiblePositions[i]).magnitude;
		}
		mapPrecision = Mathf.Sqrt(mapPrecision / tempPossiblePositions.Count);

		// The reading's accuracy in map units: an accuracy of 10 with an average ratio of 0.5
		// gives 5.
		float tempAverageDistanceRatio = distanceRatio.Average(x => x) * gpsMetersPrecision;

		// The larger of the candidate spread and the converted accuracy becomes the map precision.
		// Dividing it by the average ratio converts it back to real units, for example 5 / 0.5 =
		// 10.
		float estimatedMapPrecision = mapPrecision > tempAverageDistanceRatio ? mapPrecision : tempAverageDistanceRatio;
		return new EstimatedPosition(tempEstimatedPosition, estimatedMapPrecision, estimatedMapPrecision / distanceRatio.Average(x => x));
	}

	/// <summary>
	/// Finds the parent scroll.
	/// </summary>
	/// <returns>The parent scroll.</returns>
	/// <param name="targetTransform">Target transform.</param>
	public ScrollComponent FindParentScroll(Transform targetTransform)
	{
		// Walks up one parent at a time, so the nearest ancestor with a ScrollComponent wins. The
		// target itself is never checked, and the walk returns null past the root.
		if (targetTransform != null && targetTransform.parent != null)
		{
			ScrollComponent tempScrollComponent = targetTransform.parent.GetComponent<ScrollComponent>();
			if (tempScrollComponent != null)
			{
				return tempScrollComponent;
			}
			return FindParentScroll(targetTransform.parent);
		}
		return null;
	}

	/// <summary>
	/// Builds a tinted, masked Image3D sphere inside an empty parent placed at local z 6 under this
	/// object. Update replaces the parent's initial 256x256 scale once a location arrives, and
	/// keeps the child's scale at the inverse of this object's scale.
	/// </summary>
	private void DeployPrecisionMesh()
	{
		if (precisionMesh == null)
		{
			GameObject tempPlaneGameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			Image3D tempImage3D = tempPlaneGameObject.AddComponent<Image3D>();
			tempImage3D.originalSize = new Vector2(1, 1);
			tempImage3D.transparentShader = Shader.Find("iMAX/Unlit/TransparentTint");
			tempImage3D.hasAlpha = true;
			tempImage3D.SetEffects(Image3D.EfxType.MASK);
			tempImage3D.SetTint(precisionColor);

			precisionMesh = new GameObject("Precision Mesh Parent");
			tempPlaneGameObject.transform.SetParent(precisionMesh.transform);

			tempPlaneGameObject.transform.localPosition = Vector3.zero;
			tempPlaneGameObject.transform.localScale = new Vector3(1, 1, 1);

			precisionMesh.transform.SetParent(this.transform);
			precisionMesh.transform.localPosition = new Vector3(0, 0, 6);
			precisionMesh.transform.localScale = new Vector3(256, 256, 1);
		}
	}

	#endregion

	#region Unity Defined Functions
	void Start()
	{
		// Captures the scale only when fixScale was already on from serialized data; the setter
		// handles later changes.
		if (_fixScale)
		{
			_fixedScale = this.transform.localScale;
		}
		// Normally already set by OnEnable, which Unity runs before Start.
		if (!isSubscribedToLocationService)
		{
			GPSServiceController.SubscribeToLocation(myComponent.guid + ":GPSBehaviour");
			isSubscribedToLocationService = true;
		}
		// Creates the precision mesh at start when it is shown. A mesh that was already assigned
		// is kept, and an error is logged.
		if (_showPrecision)
		{
			if (precisionMesh == null)
				DeployPrecisionMesh();
			else UnifyDebugger.LogError("Precision GameObject property was already set... this should not happen.");
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Divides the target scale by the parent's world scale per axis: a target of 1 under a
		// parent at 2 gives a local scale of 0.5. This line needs a parent transform.
		if (this._fixScale && this.transform.lossyScale != _fixedScale)
		{
			this.transform.localScale = Vector3.Scale(_fixedScale, new Vector3(1f / this.transform.parent.lossyScale.x, 1f / this.transform.parent.lossyScale.y, 1f / this.transform.parent.lossyScale.z));
		}

		var meshChild = precisionMesh != null ? precisionMesh.transform.GetChild(0) : null;
		// The mesh child receives the inverse of this object's local scale, which cancels it so
		// the sphere's size follows only the mesh parent's scale. For example, a local scale of 2
		// gives the child 0.5.
		var selfMeshReversedScale = new Vector3(1.0f / this.transform.localScale.x, 1.0f / this.transform.localScale.y, 1.0f / this.transform.localScale.z);

		if (precisionMesh != null && meshChild != null && meshChild.localScale != selfMeshReversedScale)
		{
			meshChild.localScale = selfMeshReversedScale;
		}

		// While locked, touch on the scroll is disabled every frame. When unlocked, touch is
		// re-enabled only if the scroll was touchable at some point during the lock.
		if (lockParentScroll)
		{
			if (parentScroll == null)
				parentScroll = FindParentScroll(this.transform);
			if (parentScroll != null)
			{
				// The OR keeps a true value for as long as the lock lasts, even if later frames
				// read false.
				scrollHadTouchBeforeLock = parentScroll.touchableSelf || scrollHadTouchBeforeLock;
				parentScroll.DisableTouch();
			}
			else
			{
				// With no scroll ancestor, the lock turns itself off with a warning instead of
				// searching again every frame.
				lockParentScroll = false;
				UnifyDebugger.LogWarning(TextManager.GetText("The GPS Location behaviour had the lockParentScroll property enabled when there is no parent scroll. It will be disabled"));
			}
		}
		else if (parentScroll != null && scrollHadTouchBeforeLock)
		{
			parentScroll.EnableTouch();
			scrollHadTouchBeforeLock = false;
		}

		// Position, precision and checkpoint work all happen only while the location service runs;
		// otherwise the object stays where it is.
		if (GPSServiceController.status == LocationServiceStatus.Running)
		{
			var tempVector = new DoubleVector3();
			tempVector.Set(GPSServiceController.lastLocation.coordinates.x, GPSServiceController.lastLocation.coordinates.y, GPSServiceController.lastLocation.coordinates.z);
			_location = tempVector;
			// When there are no reference points or no usable triple, the zero result places the
			// object at local (0,0).
			var tempPositionReference = GetPositionReference(tempVector, GPSServiceController.lastLocation.accuracy.x);
			this.transform.localPosition = new Vector3(tempPositionReference.estimatedPosition.x, tempPositionReference.estimatedPosition.y, this.transform.localPosition.z);
			if (lockParentScroll && parentScroll != null)
			{
				// Scrolls to the component's position after the move above.
				parentScroll.MoveToPoint(myComponent.position);
			}

			// Raises both the handler-based event and the named event that eventsList registers.
			RaiseEvent(positionUpdatedInvoker);
			RaiseEvent(positionUpdated);
			if (_showPrecision)
			{
				if (precisionMesh == null)
					DeployPrecisionMesh();
				// Sets the x and y scale of the mesh parent to the map precision; z stays 1.
				precisionMesh.transform.localScale = new Vector3(tempPositionReference.estimatedMapPrecision, tempPositionReference.estimatedMapPrecision, 1.0f);

				if (_usePrecisionThreshold)
				{
					// Hides the component and the mesh when the real error exceeds the threshold,
					// and shows both otherwise. This check runs only while showPrecision is on.
					if (tempPositionReference.estimatedRealPrecision > precisionThreshold)
					{
						myComponent.visibleSelf = false;
						precisionMesh.SetActive(false);
					}
					else
					{
						myComponent.visibleSelf = true;
						precisionMesh.SetActive(true);
					}
				}
			}
			// Checkpoints whose class identifier matches no GPSCheckpointClass are filtered out,
			// so their visible range is never looked up.
			if (GPSCheckpointList.GPSCheckpointLists.Any(x => x.listID == checkpointGroupID))
			{
				// FirstOrDefault cannot miss here because Any just matched the same condition.
				var tempCheckpointList = GPSCheckpointList.GPSCheckpointLists.FirstOrDefault(x => x.listID == checkpointGroupID).list;
				foreach (var checkpoint in tempCheckpointList.Where(x => GPSCheckpointClass.GPSCheckpointClassList.Any(y => y.classIdentifier == x.classIdentifier)))
				{
					var distance = GPSServiceController.CalculateRelativePosition(checkpoint.coordinates).distance;
					var tempCheckpointClass = GPSCheckpointClass.GPSCheckpointClassList.FirstOrDefault(x => x.classIdentifier == checkpoint.classIdentifier);
					// The range is inclusive at both ends, with x as the minimum and y as the
					// maximum. With (0, 50), a distance of 30 activates the checkpoint, and 60 on
					// a later frame deactivates it.
					bool inRange = distance >= tempCheckpointClass.visibleRange.x && distance <= tempCheckpointClass.visibleRange.y;
					if (activeCheckpointList.Contains(checkpoint))
					{
						if (inRange == false)
						{
							activeCheckpointList.Remove(checkpoint);
							_lastDeactiveCheckpointClassIdentifier = checkpoint.classIdentifier;
							_lastDeactiveCheckpointIdentifier = checkpoint.hasIdentifier ? checkpoint.checkpointIdentifier : string.Empty;
							RaiseEvent(checkpointDeactivatedInvoker);
						}
					}
					else
					{
						if (inRange)
						{
							activeCheckpointList.Add(checkpoint);
							_lastActiveCheckpointClassIdentifier = checkpoint.classIdentifier;
							_lastActiveCheckpointIdentifier = checkpoint.hasIdentifier ? checkpoint.checkpointIdentifier : string.Empty;
							RaiseEvent(checkpointActivatedInvoker);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets called on Destroy of the object
	/// </summary>
	public override void OnDestroying()
	{
		base.OnDestroying();
		// The child objects this behaviour created are destroyed immediately, together with the
		// behaviour.
		if (referencePointsContainer != null)
			GameObject.DestroyImmediate(referencePointsContainer);
		if (precisionMesh != null)
			GameObject.DestroyImmediate(precisionMesh);
	}

	private void OnEnable()
	{
		if (!isSubscribedToLocationService)
		{
			// Subscribes under the component's guid, the same key that OnDisable and OnDestroy
			// unsubscribe.
			GPSServiceController.SubscribeToLocation(myComponent.guid);
			isSubscribedToLocationService = true;
		}
	}

	private void OnDisable()
	{
		// Clearing the flag lets the next OnEnable subscribe again.
		GPSServiceController.UnsubscribeToLocation(myComponent.guid);
		isSubscribedToLocationService = false;
	}

	void OnDestroy()
	{
		GPSServiceController.UnsubscribeToLocation(myComponent.guid);
	}
	#endregion

	// Actions
	#region Actions
	[SuperTriggerAction(showPrecisionAreaActionName, showPrecisionAreaActionDesc)]
	public void ShowPrecitionArea()
	{
		// Goes through the property setter so that the precision mesh is toggled as well.
		showPrecision = true;
	}

	[SuperTriggerAction(hidePrecisionAreaActionName, hidePrecisionAreaActionDesc)]
	public void HidePrecitionArea()
	{
		showPrecision = false;
	}

	[SuperTriggerAction(lockParentScrollActionName, lockParentScrollActionDesc, lockParentScrollActionParam0)]
	public void LockParentScroll(bool lockScroll)
	{
		// Writes the field directly; the lock or unlock takes effect in the next Update.
		this._lockParentScroll = lockScroll;
	}

	#endregion

	#region Information, Actions & Events
	public override string name
	{
		get
		{
			return "GPS Location";
		}
	}

	public override string description
	{
		get
		{
			return string.Empty;
		}
	}

	public override Dictionary<string, Action> actionsList
	{
		get
		{
			// Built once and cached in the base-class field; only the lock and unlock actions are
			// listed.
			return _actionsList ?? (_actionsList = new Dictionary<string, Action>
			{
				{ lockParentScrollActionName, () => LockParentScroll(true) },
				{ "Unlock Parent Scroll", () => LockParentScroll(false) },
			});
		}
	}

	public override Dictionary<string, EventHandler<EventArgs>> eventsList
	{
		get
		{
			// The named event maps to a null handler here; Update raises it by name through
			// RaiseEvent.
			return _eventsList ?? (_eventsList = new Dictionary<string, EventHandler<EventArgs>>
			{
				{ positionUpdated, null },
			});
		}
	}
	#endregion

	#region Other Fuctions
	/// <summary>
	/// Gets called on Add Utility
	/// </summary>
	public override void OnAdd()
	{
		base.OnAdd();
	}
	#endregion
	/// <summary>
	/// Calls when object is selected in editor
	/// </summary>
	void OnDrawGizmosSelected()
	{
		// Draws one ring for each checkpoint of the selected group whose class exists. The ring is
		// centred on the checkpoint's map position and spans its visible range converted to map
		// units.
		if (Application.isEditor)
		{
			if (showCheckpointsOnScene)
			{
				if (GPSCheckpointList.GPSCheckpointLists.Any(x => x.listID == checkpointGroupID))
				{
					var tempCheckpointList = GPSCheckpointList.GPSCheckpointLists.FirstOrDefault(x => x.listID == checkpointGroupID);
					Gizmos.color = new Color(0.1f, 0.9f, 0.3f, 0.35f);
					int debugObject = 0;
					foreach (var checkpoint in tempCheckpointList.list)
					{
						if (!GPSCheckpointClass.GPSCheckpointClassList.Any(x => x.classIdentifier == checkpoint.classIdentifier))
						{
							continue;
						}
						GPSCheckpointClass classTemp = GPSCheckpointClass.GPSCheckpointClassList.FirstOrDefault(x => x.classIdentifier == checkpoint.classIdentifier);
						// Passing a range as the accuracy makes GetPositionReference return that
						// range in map units, but never less than the spread of the reference
						// candidates. Both calls give the same position; visibleRange.x sets the
						// inner radius and visibleRange.y the outer.
						var positionMax = GetPositionReference(checkpoint.coordinates, classTemp.visibleRange.x);
						var positionMin = GetPositionReference(checkpoint.coordinates, classTemp.visibleRange.y);
						var position = new Vector3(positionMin.estimatedPosition.x, positionMin.estimatedPosition.y, this.transform.localPosition.z);
						// Map coordinates are local to the parent, so they are moved into world
						// space for Gizmos.DrawMesh.
						if (this.transform.parent != null)
							position = this.transform.parent.TransformPoint(position);

						float outerRadius = positionMin.estimatedMapPrecision;
						float innerRadius = positionMax.estimatedMapPrecision;
						float angleOffset = 0;
						int angle = 12;
						// Each of the 12 segments gets six unshared vertices forming two
						// triangles, so every array holds 72 entries.
						Vector3[] points = new Vector3[angle * 6];
						Vector2[] uvs = new Vector2[angle * 6];
						int[] tris = new int[angle * 6];
						Vector3[] normals = new Vector3[angle * 6];

						//Calculate
						for (int i = 0; i < angle; i++)
						{
							int index = i;
							points[6 * i] = new Vector3(innerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), innerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);
							points[6 * i + 2] = new Vector3(outerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), outerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);
							points[6 * i + 3] = new Vector3(outerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), outerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);

							// The last segment wraps back to angle 0 so the ring closes.
							if (i + 1 >= angle)
							{
								index = 0;
							}
							else
							{
								index = i + 1;
							}

							// The first triangle is inner(i), inner(i+1), outer(i); the second is
							// outer(i), inner(i+1), outer(i+1).
							points[6 * i + 1] = new Vector3(innerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), innerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);
							points[6 * i + 4] = new Vector3(innerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), innerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);
							points[6 * i + 5] = new Vector3(outerRadius * Mathf.Cos(angleOffset + index * 2 * Mathf.PI / angle), outerRadius * Mathf.Sin(angleOffset + index * 2 * Mathf.PI / angle), this.transform.localPosition.z);

							//Texture Coordinates
							uvs[6 * i] = new Vector2(0, 0);
							uvs[6 * i + 1] = new Vector2(1, 0);
							uvs[6 * i + 2] = new Vector2(0, 1);
							uvs[6 * i + 3] = uvs[6 * i + 2];
							uvs[6 * i + 4] = uvs[6 * i + 1];
							uvs[6 * i + 5] = new Vector2(1, 1);

							tris[6 * i] = 6 * i; //(P1) 0
							tris[6 * i + 1] = 6 * i + 1; //(P2) 
							tris[6 * i + 2] = 6 * i + 2; //(P4) 2
							tris[6 * i + 3] = 6 * i + 3; //(P4)
							tris[6 * i + 4] = 6 * i + 4; //(P2)
							tris[6 * i + 5] = 6 * i + 5; //(P5)  SIX points per rectangle = Two triangles

							//Normals
							normals[6 * i] = -Vector3.forward;
							normals[6 * i + 1] = -Vector3.forward;
							normals[6 * i + 2] = -Vector3.forward;
							normals[6 * i + 3] = -Vector3.forward;
							normals[6 * i + 4] = -Vector3.forward;
							normals[6 * i + 5] = -Vector3.forward;
						}

						// Create Dounut Mesh
						if (editorDounutMesh.Count < (debugObject + 1))
						{
							editorDounutMesh.Add(new Mesh());
						}
						if (editorDounutMesh[debugObject] == null)
						{
							editorDounutMesh[debugObject] = new Mesh();
						}
						// Vertices are set before triangles so the triangle indices refer to
						// vertices that exist.
						editorDounutMesh[debugObject].vertices = points;
						editorDounutMesh[debugObject].triangles = tris;
						editorDounutMesh[debugObject].uv = uvs;
						editorDounutMesh[debugObject].normals = normals;

						Gizmos.DrawMesh(editorDounutMesh[debugObject], position);
						debugObject++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Result of GetPositionReference: the map position, the precision in map units, and that
	/// precision converted back to real distance units. The parameterless constructor gives the
	/// zero result used on failure.
	/// </summary>
	public class EstimatedPosition
	{
		public Vector2 estimatedPosition = new Vector2();
		public float estimatedMapPrecision;
		public float estimatedRealPrecision;

		public EstimatedPosition(Vector2 _estimatedPosition, float _estimatedMapPrecision = 0, float _estimatedRealPrecision = 0)
		{
			estimatedPosition = _estimatedPosition;
			estimatedMapPrecision = _estimatedMapPrecision;
			estimatedRealPrecision = _estimatedRealPrecision;
		}

		public EstimatedPosition()
		{
		}
	}
}
