/*
 * Sends BottomHit up the hierarchy whenever the player or any rigidbody enters this trigger.
 */
using UnityEngine;

public class HydroLiftBottom : MonoBehaviour {
	void OnTriggerEnter(Collider other)
	{
		Rigidbody rb = other.attachedRigidbody;
		if(other.GetComponent<Player>() != null || rb != null)
		{
			transform.SendMessageUpwards("BottomHit", SendMessageOptions.DontRequireReceiver);
		}
    }
}
