/*
 * Copies a source light's enabled state, color and scaled intensity onto this object's light every
 * LateUpdate, and each part can be switched off.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class CopyLightSettings : MonoBehaviour {

	public Light source;
	Light dest;

	public bool copyEnable = true;
	public bool copyColor = true;
	public bool copyIntensity = true;
	public float intensityMultiplier = 1f;

	void Awake() {

		dest = GetComponent<Light>();
		if (dest == null) {
			Destroy(this);
		}


	}

	void LateUpdate() {

		if (source != null) {

			if (copyEnable) {
				dest.enabled = source.enabled;
			}

			if (copyColor) {
				dest.color = source.color;
			}

			if (copyIntensity) {
				// A disabled or inactive source gives intensity 0; otherwise, for example, 2 times
				// multiplier 0.5 gives 1.
				dest.intensity = (source.enabled && source.gameObject.activeInHierarchy ? source.intensity : 0f) * intensityMultiplier;
			}

		}

	}

}
