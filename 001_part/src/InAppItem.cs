/*
 * Holds one in-app product. Only the exact string "consumable" gives CONSUMABLE; any other type
 * string, including an empty one, gives NONCONSUMABLE.
 */
using UnityEngine;

public class InAppItem
{
	public enum InAppType
	{
		NONCONSUMABLE,
		CONSUMABLE
	}

	public string id;

	public InAppType type;

	public string name;

	public string description;

	public InAppItem(string id, string type, string name, string description)
	{
		this.id = id;
		this.type = ((!(type == "consumable")) ? InAppType.NONCONSUMABLE : InAppType.CONSUMABLE);
		this.name = name;
		this.description = description;
	}

	public InAppItem()
		: this(string.Empty, string.Empty, string.Empty, string.Empty)
	{
	}
}
