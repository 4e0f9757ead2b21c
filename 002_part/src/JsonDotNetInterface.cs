using UnityEngine;
using System; 
using Newtonsoft.Json;

public class JsonDotNetInterface : MonoBehaviour 
{

	/// <summary>
	/// Registers this component as the handler for the shared serialize and deserialize events
	/// while it is enabled.
	/// </summary>
	void OnEnable()
	{
		UnifyDebugger.Log ("Initializing Json dot Net interface.");

		// Import the wrapper in the event receive
		JsonDotNetEvents.onDeserializeEvent += DeserializeObject;
		JsonDotNetEvents.onSerializeEvent += SerializeObject;
	}

	void OnDisable()
	{
		// Remove from the event receive
		JsonDotNetEvents.onDeserializeEvent -= DeserializeObject;
		JsonDotNetEvents.onSerializeEvent -= SerializeObject;
	}

	/// <summary>
	/// Deserialize the specified object from content using type.
	/// </summary>
	/// <param name="content">Content to be converted.</param>
	/// <param name="type">Type of the object to be converted.</param>
	public void DeserializeObject(string content, Type type, JsonDotNetEvents.DeserializeCallbackEvents callback)
	{
		// With no callback, the content is never parsed at all.
		if(callback != null)
			callback (JsonConvert.DeserializeObject(content,type));
	}

	/// <summary>
	/// Serializes an object.
	/// </summary>
	/// <param name="content">Content to serialize.</param>
	/// <param name="callback">Callback with response.</param>
	public void SerializeObject(object content, JsonDotNetEvents.SerializeCallbackEvents callback)
	{
		if(callback != null)
			callback (JsonConvert.SerializeObject(content));
	}
}
