/*
 * Maps signed display layers from -10 to 10 onto Unity layers 11 to 31 and onto a z depth. Layer 0
 * maps to 21, layers 1 to 10 map to 11 to 20, and layers -1 to -10 map to 22 to 31.
 */
using UnityEngine;

public static class LayerManager
{
	public static readonly int layerSize = 100;

	public static void ChangeLayerRecursively(GameObject target, int layerToSet)
	{
		target.layer = layerToSet;
		foreach (Transform transform in target.transform)
		{
			ChangeLayerRecursively(transform.gameObject, layerToSet);
		}
	}

	public static bool InsertComponentInLayer(BaseComponent component, int fakeLayer)
	{
		if (fakeLayer < -10 || fakeLayer > 10)
		{
			return false;
		}
		int depth = 0;
		if (component.isThreeSixty)
		{
			// Depth is linear from -950 at -10 to 950 at 10; for example, layer 5 gives a fraction
			// of 0.75 and a depth of 475.
			float fraction = (10f + fakeLayer) / 20f;
			depth = Mathf.FloorToInt(-950f + 1900f * fraction);
		}
		else
		{
			if (fakeLayer == 0)
			{
				depth = -1500;
			}
			else
			{
				int offset = 0;
				if (fakeLayer > 0)
				{
					// For example, layer 2 gives -2150 + 50 = -2100, layer -2 gives -1100 + 200 +
					// 50 = -850, and layer 0 gives a fixed -1500.
					offset = -100 * fakeLayer - 1950;
				}
				else
				{
					offset = -100 * fakeLayer - 1100;
				}
				depth = Mathf.FloorToInt(offset + layerSize / 2f);
			}
		}
		component.transform.localPosition = new Vector3(component.transform.localPosition.x, component.transform.localPosition.y, depth);
		if (!component.isThreeSixty)
		{
			component.layer = FromFakeToReal(fakeLayer);
		}
		else
		{
			// A 360 component keeps Unity layer 21 and stores its mapped layer in layer360.
			component.layer = FromFakeToReal(0);
			component.layer360 = FromFakeToReal(fakeLayer);
		}
		return true;
	}

	public static bool SnapComponentToLayer(BaseComponent component, bool isRight)
	{
		int realLayer;
		if (component.isThreeSixty)
		{
			realLayer = component.layer360;
		}
		else
		{
			realLayer = component.layer;
		}
		// Only the mapped range from 11 to 31 can be snapped; anything else is left unchanged.
		if (realLayer < 11 || realLayer > 31)
		{
			return false;
		}
		int fakeLayer = FromRealToFake(realLayer);
		// Snapping right turns -1 into 1, any positive layer into 10, and 0 or any other negative
		// layer into -1. Snapping left turns 1 into -1, any other positive layer into 1, and 0 or
		// any negative layer into -10.
		if (isRight)
		{
			if (fakeLayer == -1)
			{
				InsertComponentInLayer(component, 1);
			}
			else if (fakeLayer > 0)
			{
				InsertComponentInLayer(component, 10);
			}
			else
			{
				InsertComponentInLayer(component, -1);
			}
		}
		else if (fakeLayer == 1)
		{
			InsertComponentInLayer(component, -1);
		}
		else if (fakeLayer > 0)
		{
			InsertComponentInLayer(component, 1);
		}
		else
		{
			InsertComponentInLayer(component, -10);
		}
		return true;
	}

	public static int FromRealToFake(int realLayer)
	{
		int result = 0;
		if (realLayer == 21)
		{
			result = 0;
		}
		else if (realLayer > 21)
		{
			// For example, layer 25 gives -4 and layer 15 gives 5.
			result = (realLayer - 21) * -1;
		}
		else
		{
			result = realLayer - 10;
		}
		return result;
	}

	public static int FromFakeToReal(int fakeLayer)
	{
		int result = -1;
		if (fakeLayer == 0)
		{
			result = 21;
		}
		else if (fakeLayer > 0)
		{
			result = fakeLayer + 10;
		}
		else
		{
			result = Mathf.Abs(fakeLayer) + 21;
		}
		return result;
	}

	public static int GetNextLayer(GameObject page)
	{
		BaseComponent[] componentsInChildren = page.GetComponentsInChildren<BaseComponent>(includeInactive: true);
		// The result is one above the highest positive fake `layer` of the children (layer360 is
		// not read), with a floor of 1, capped at 10. Exactly one component gives 1, and none
		// gives 2. For example, children on 11 and 14 (fake 1 and 4) give 5.
		int maxLayer = 1;
		if (componentsInChildren.Length == 1)
		{
			return maxLayer;
		}
		foreach (BaseComponent baseComponent in componentsInChildren)
		{
			int childLayer = FromRealToFake(baseComponent.layer);
			if (childLayer > maxLayer)
			{
				maxLayer = childLayer;
			}
		}
		if (maxLayer < 10)
		{
			if (maxLayer == -1)
			{
				return 1;
			}
			return maxLayer + 1;
		}
		return maxLayer;
	}
}
