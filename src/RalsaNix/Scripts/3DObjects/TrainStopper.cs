/*
 * Stops the assigned train, opening the configured doors, when its own collider enters this
 * trigger.
 */
using UnityEngine;

public class TrainStopper : MonoBehaviour {

	public PassengerTrain train;

	public Collider trainCollider;

	public bool openRightDoor = false;

	public bool openLeftDoor = true;

	void OnTriggerEnter (Collider other)
	{
		if (other == trainCollider)
		{
			train.Stop(openLeftDoor, openRightDoor);
		}
	}

}
