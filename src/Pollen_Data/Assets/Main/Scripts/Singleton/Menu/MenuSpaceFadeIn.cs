// The main menu's space backdrop: fades the screen in from black when it appears, while updateBrightness lets it.
using UnityEngine;
using System.Collections;

public class MenuSpaceFadeIn : MonoBehaviour {
	const float FADE_TIME = 2f;

	public bool updateBrightness = true;
	private float brightness = 0f;

	void OnEnable() {
		brightness = 0f;
		StartCoroutine(FadeIn());
	}

	IEnumerator FadeIn() {
		for (float t = 0f; t < FADE_TIME; t += Time.deltaTime) {
			brightness = t / FADE_TIME;
			yield return null;
		}
		brightness = 1f;
	}

	void Update() {
		if (updateBrightness && Player.instance != null && Player.instance.cameraEffects != null)
			Player.instance.cameraEffects.SetDesaturate(Player.instance.cameraEffects.currDesaturate, brightness);
	}
}
