/*
 * Asks the parent object to run ForceOpen when the player enters this trigger.
 */
using UnityEngine;

public class GenericDoorTriggerCollider : MonoBehaviour
{

	private void OnTriggerEnter(Collider other)
	{
		if (other.transform.tag == "Player")
		{
			base.transform.parent.SendMessage("ForceOpen");
		}
	}
}
