using UnityEngine;

/// <summary>
/// Describes a point in space with the corrispectives latitude and longitude.
/// </summary>
public class ReferencePointDescription : UnityEngine.MonoBehaviour {
	#region PROPERTIES NAME & DESCRIPTIONS
	private const string namePropertyName = "name";
	private const string namePropertyDesc = "Description for the <b>name</b> property.";
	
	private const string latitudeTextPropertyName = "latitudeText";
	private const string latitudeTextPropertyDesc = "Description for the <b>latitudeText</b> property.";

	private const string longitudeTextPropertyName = "longitudeText";
	private const string longitudeTextPropertyDesc = "Description for the <b>longitudeText</b> property.";

	private const string scenePositionPropertyName = "scenePosition";
	private const string scenePositionPropertyDesc = "Description for the <b>scenePosition</b> property.";
	
	private const string latitudePropertyName = "latitude";
	private const string latitudePropertyDesc = "Description for the <b>latitude</b> property.";
	
	private const string longitudePropertyName = "longitude";
	private const string longitudePropertyDesc = "Description for the <b>longitude</b> property.";
	#endregion

	#region SERIALIZED FIELDS
	// Point latitude
	[SerializeField,HideInInspector]
	private double _latitude;
	// Point longitude
	[SerializeField,HideInInspector]
	private double _longitude;
	// Point name
	[SerializeField,HideInInspector]
	private string _name = "default";
	// Point position in screen
	[SerializeField,HideInInspector]
	private Vector2 _scenePosition = new Vector2 ();
	// Point longitude in text format
	[SerializeField,HideInInspector]
	private string _longitudeText = "0";
	// Point latitude in text format
	[SerializeField,HideInInspector]
	private string _latitudeText = "0";
	#endregion

	#region PROPERTIES

	/// <summary>
	/// Returns the element's name.
	/// </summary>
	/// <settingsBlock>
	/// <title>Name</title>
	/// <para>Description for the name property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// string value = element.name;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.name = "newValue";
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>name</propertyName>
	/// <dataType>String</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(namePropertyName, namePropertyDesc)]
	public string name { get { return _name; } set { _name = value; } }

	/// <summary>
	/// Returns the element's latitude string.
	/// </summary>
	/// <settingsBlock>
	/// <title>latitudeText</title>
	/// <para>Description for the latitudeText property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// string value = element.latitudeText;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.latitudeText = "newValue";
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>latitudeText</propertyName>
	/// <dataType>String</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(latitudeTextPropertyName, latitudeTextPropertyDesc)]
	public string latitudeText { get { return _latitudeText; } set { _latitudeText = value; } }

	/// <summary>
	/// Returns the element's longitude string.
	/// </summary>
	/// <settingsBlock>
	/// <title>longitudeText</title>
	/// <para>Description for the longitudeText property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// string value = element.longitudeText;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.longitudeText = "newValue";
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>longitudeText</propertyName>
	/// <dataType>String</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(longitudeTextPropertyName, longitudeTextPropertyDesc)]
	public string longitudeText { get { return _longitudeText; } set { _longitudeText = value; } }

	/// <summary>
	/// Returns the element's scene position.
	/// </summary>
	/// <settingsBlock>
	/// <title>scenePosition</title>
	/// <para>Description for the scenePosition property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// Vector2 value = element.scenePosition;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.scenePosition = new Vector2();
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>scenePosition</propertyName>
	/// <dataType>Vector2</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(scenePositionPropertyName, scenePositionPropertyDesc)]
	public Vector2 scenePosition { get { return _scenePosition; } set { _scenePosition = value; } }

	/// <summary>
	/// Returns the element's latitude.
	/// </summary>
	/// <settingsBlock>
	/// <title>latitude</title>
	/// <para>Description for the latitude property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// double value = element.latitude;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.latitude = 0;
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>latitude</propertyName>
	/// <dataType>Double</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(latitudePropertyName, latitudePropertyDesc)]
	public double latitude { get { return _latitude; } set { _latitude = value; } }

	/// <summary>
	/// Returns the element's longitude.
	/// </summary>
	/// <settingsBlock>
	/// <title>longitude</title>
	/// <para>Description for the longitude property.</para>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// double value = element.longitude;
	/// </code>
	/// You can get the current value of the property.
	/// </example>
	/// <example>
	/// <code>
	/// Element element = ...;
	/// element.longitude = 0;
	/// </code>
	/// You can set a new value for the property.
	/// </example>
	/// <settingsProperty>
	/// <propertyName>longitude</propertyName>
	/// <dataType>Double</dataType>
	/// <defaultValue></defaultValue>
	/// </settingsProperty>
	/// </settingsBlock>
	[SuperTriggerProperty(longitudePropertyName, longitudePropertyDesc)]
	public double longitude { get { return _longitude; } set { _longitude = value; } }
	#endregion
}
