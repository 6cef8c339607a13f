/*
 * Collects lock items reported by children and, whenever one changes, sends message to
 * messageObject if every collected item is on exactly when it is in requiredItems.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidLock : MonoBehaviour {
	public AndroidLockItem[] requiredItems;
	public GameObject messageObject;
	public string message;

	public List<AndroidLockItem> allItems = new List<AndroidLockItem>();
	
	public void AddItem(AndroidLockItem item)
	{
		allItems.Add(item);
	}

	public void RemoveItem(AndroidLockItem item)
	{
		allItems.Remove(item);
	}

	public void LockItemChanged(AndroidLockItem ali)
	{
		foreach (AndroidLockItem item in allItems){
			bool should_be_on = false;
			foreach (AndroidLockItem required_item in requiredItems){
				// A null item or required entry met here aborts without sending.
				if (item == null || required_item == null) { return; }
				if (required_item == item){
					should_be_on = true;
					break;
				}
			}
			// Any mismatch ends the check.
			if (should_be_on != item.on){
				return;
			}
		}
		if (messageObject != null)
		{
			messageObject.SendMessage(message);
		}
	}
}
