using UnityEngine;

public static class GameObjectExtensions
{
	// Sets the layer of the object and of everything under it.
	public static void SetLayer(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayer(layer);
		}
	}
}
