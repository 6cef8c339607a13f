/*
 * Registers with an AndroidLock above it, starts off, and on each NaturalInteraction trigger
 * toggles its state and asks the lock to recheck; green marks on, black off.
 */
using UnityEngine;

public class AndroidLockItem : MonoBehaviour {

	public bool on;
	// Use this for initialization
	void Start () {
		SendMessageUpwards("AddItem", this, SendMessageOptions.DontRequireReceiver);
		NaturalInteraction n = GetComponent<NaturalInteraction>();
		if (n != null)
			n.triggerCallback = delegate (NaturalInteraction i) {
				SetState(!on);
				SendMessageUpwards("LockItemChanged", this, SendMessageOptions.DontRequireReceiver);
			};
		SetState(false);
	}

	void OnDestroy()
	{
		// Unregisters so the lock stops checking this item.
		SendMessageUpwards("RemoveItem", this, SendMessageOptions.DontRequireReceiver);
	}

	void SetState(bool on){
		this.on = on;
		if (GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null)
			GetComponent<Renderer>().material.color = on ? Color.green : Color.black;
	}
}
