/*
 * While the player is inside the trigger, raises the door interaction's minimum value to 0.5, and
 * restores it to 0 on exit. Trigger events raised during player physics matrix updates are
 * ignored.
 */
using UnityEngine;

public class CleaningClosetDoor : MonoBehaviour
{
	public GeneralInteraction door;

	private void OnTriggerEnter (Collider other)
	{
		if (other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix ()) {
			door.minValue = 0.5f;
		}
	}

	private void OnTriggerExit (Collider other)
	{
		if (other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix ()) {
			door.minValue = 0f;
		}
	}
}
