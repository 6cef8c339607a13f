/*
 * Sets rotation every late frame: the camera's rig-relative turn, applied over the player's
 * rotation.
 */
using UnityEngine;

public class FlashLightTransform : MonoBehaviour {

	void LateUpdate () {

		Player player = Player.instance;

		transform.rotation = player.screenCamera.transform.rotation * Quaternion.Inverse (player.screenRig.transform.rotation) * player.transform.rotation;
	
	}
}
