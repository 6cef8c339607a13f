/*
 * Turns a set of lights on and off together and keeps an electronics hum in step with the first
 * light, stopping the hum when the object is disabled.
 */
using UnityEngine;

public class MriScanner : MonoBehaviour {
	
	public Light[] lights;
	private Sound.SoundRef sound = null;
	
	void OnDisable () {
		if (sound != null && sound.IsPlaying()) {
			sound.Stop();
		}
	}
	
	void OnEnable () {
		// Only the first light decides whether the hum plays.
		if (lights[0].enabled) {
			sound = Sound.PlaySound("amb_generic_electronics_05", gameObject, 0.5f, 0.8f);
		}
	}

	public void Toggle () {
		for (int i = 0; i < lights.Length; i++) {
			lights[i].enabled = !lights[i].enabled;
		}

		if (lights[0].enabled) {
			sound = Sound.PlaySound("amb_generic_electronics_05", gameObject, 0.5f, 0.8f);
		} else if (sound != null && sound.IsPlaying()) {
			sound.Stop();
		}
	}
}
