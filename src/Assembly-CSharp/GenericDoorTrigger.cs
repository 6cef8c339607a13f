/*
 * Opens or closes a linked GenericDoor when the player enters or leaves this trigger. Events are
 * ignored while the player reports it is updating its physics matrix.
 */
using UnityEngine;

public class GenericDoorTrigger : MonoBehaviour
{
	public bool closeOnEnter;
	public bool openOnEnter;
	public bool closeOnExit = true;
	public bool openOnExit;
	public GenericDoor genericDoor;

	private void Start()
	{
		base.gameObject.layer = LayerMask.NameToLayer("Trigger");
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix())
		{
			// When both flags are set, the door is closed and then opened, so opening wins.
			if (closeOnEnter)
			{
				genericDoor.Close();
			}
			if (openOnEnter)
			{
				genericDoor.Open();
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix())
		{
			if (closeOnExit)
			{
				genericDoor.Close();
			}
			if (openOnExit)
			{
				genericDoor.Open();
			}
		}
	}
}
