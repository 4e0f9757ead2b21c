/*
 * Shared base for group managers: it caches the managed items in _itemList, which subclasses fill
 * lazily through itemList; Refresh clears both caches so they rebuild, and removing the last item
 * destroys the manager.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseGroupingManager : ActionReceiver {

	protected List<ActionReceiver> _itemList;

#pragma warning disable 414
	[SerializeField] protected GroupComponent groupComponent = null;
#pragma warning restore 414

	protected void Reset() {
		groupComponent = gameObject.GetComponent<GroupComponent>();
		
		if (groupComponent == null) {
			DestroyImmediate(this);
		}
	}
	
	public void Destroy(ActionReceiver item) {
		itemList.Remove(item);
		
		if (itemList.Count == 0) {
			DestroyImmediate(this);
		}
	}

	public void Refresh() {
		_eventsList = null;
		_itemList = null;
	}

	public abstract string name { get; }
	protected abstract List<ActionReceiver> itemList { get; }
}
