// The player's flashlight: a light that follows its holder point with a little lag, switched on and off.
using UnityEngine;

public class Flashlight : MonoBehaviour {

	public Transform followPos;
	public float followSpeed = 12f;
	Light flashlightLight;

	void Awake() {
		flashlightLight = GetComponentInChildren<Light>();
	}

	public bool GetEnabled() {
		return flashlightLight != null && flashlightLight.enabled;
	}

	public void SetEnabled(bool on) {
		if (flashlightLight != null) flashlightLight.enabled = on;
	}

	public void Toggle() {
		SetEnabled(!GetEnabled());
	}

	void LateUpdate() {
		if (followPos == null) return;
		transform.position = followPos.position;
		transform.rotation = Quaternion.Slerp(transform.rotation, followPos.rotation, Mathf.Clamp01(followSpeed * Time.deltaTime));
	}
}
