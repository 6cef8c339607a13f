/*
 * Keeps this trigger on a head transform each frame and counts overlaps with non-trigger colliders
 * outside the excluded layers. While any overlap remains, it flags the player's head as inside a
 * wall and fades the camera brightness toward zero. The last exit, or disabling, clears the flag
 * and restores full brightness.
 */
using UnityEngine;

public class OculusCameraCollider : Singleton<OculusCameraCollider> {
	public float brightness = 0.0f;
	public const float BLACKNESS_RATE = 5f;

	int collisionRefCount = 0;

	public Transform centerPos;

	private string[] ignoredLayers = new string[] {"Player", "Trigger", "PlayerOnlyCollision", "Ignore Raycast", "Terrain", "ObjectInHands"};

	void OnEnable ()
	{
		gameObject.layer = LayerMask.NameToLayer ("Default");
		GetComponent <Rigidbody> ().isKinematic = false;
	}

	void OnDisable ()
	{
		// Read before clearing, so brightness is restored only if it was darkened.
		bool darkened = Player.instance.isHeadInsideWall;
		Player.instance.isHeadInsideWall = false;
		collisionRefCount = 0;
		brightness = 1f;
		if (darkened) {
			Player.instance.cameraEffects.SetDesaturate(0f, 1f);
		}
	}

	bool IsCollidingWithValidLayer (int layer)
	{
		for (int i = 0; i < ignoredLayers.Length; i ++) {
			if (layer == LayerMask.NameToLayer(ignoredLayers[i])) {
				return false;
			}
		}
		return true;
	}

	void OnTriggerEnter (Collider other)
	{
		if (enabled && IsCollidingWithValidLayer(other.gameObject.layer) && !other.GetComponent<Collider>().isTrigger) {
			collisionRefCount ++;
			if (!Player.instance.isHeadInsideWall) {
				Player.instance.isHeadInsideWall = true;
				// Restart the fade from full brightness.
				brightness = 1f;
			}
		}
	}

	void Update ()
	{
		transform.position = centerPos.position;
		transform.rotation = centerPos.rotation;

		if (Player.instance.isHeadInsideWall) {
			if (brightness > -0.1f) {
				// At rate 5, going from 1 to below -0.1 takes about 0.22 seconds.
				brightness -= BLACKNESS_RATE * Time.deltaTime;
				Player.instance.cameraEffects.SetDesaturate(0f, Mathf.Clamp01(brightness));
			} else {
				Player.instance.cameraEffects.SetDesaturate(0f, 0f);
			}
		} else {
			if (brightness < 1.1f) {
				brightness += BLACKNESS_RATE * Time.deltaTime;
			}
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (enabled && IsCollidingWithValidLayer(other.gameObject.layer) && !other.GetComponent<Collider>().isTrigger) {
			collisionRefCount --;
			// Clamp to zero so an unmatched exit cannot leave the count negative.
			if (collisionRefCount <= 0) {
				Player.instance.isHeadInsideWall = false;
				collisionRefCount = 0;
				Player.instance.cameraEffects.SetDesaturate(0f, 1f);
			}
		}
	}
}
