// An emissive surface lit by its light: its global-illumination emission follows the light's colour and intensity; updateGI = false skips the update for the current frame.
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class EmissiveLight : MonoBehaviour {
	public static bool updateGI = true;
	static int skippedFrame = -1;

	private Renderer rend;
	private Light source;

	void Start() {
		rend = GetComponent<Renderer>();
		source = GetComponentInChildren<Light>();
	}

	void LateUpdate() {
		if (!updateGI) {
			skippedFrame = Time.frameCount;
			updateGI = true;
		}
		if (skippedFrame == Time.frameCount || source == null)
			return;
		DynamicGI.SetEmissive(rend, source.enabled ? source.color * source.intensity : Color.black);
	}
}
