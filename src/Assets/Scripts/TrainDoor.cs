/*
 * When the player enters the trigger, opens every portal in setOpen and closes every portal in
 * setClosed.
 */
using UnityEngine;

public class TrainDoor : MonoBehaviour {
	public RoomPortal[] setOpen;
	public RoomPortal[] setClosed;

	private void OnTriggerEnter(Collider other) {
		if(other.tag == "Player") {
			for(int i = 0 ; i < setOpen.Length ; i++) {
				setOpen[i].SetOpen(true);
			}

			for(int i = 0 ; i < setClosed.Length ; i++) {
				setClosed[i].SetOpen(false);
			}
		}
	}
}
