/*
 * Fades a UI label's text, background and outline in and out together by moving one progress value
 * between 0 and 1 and mapping it through an animation curve. Show and Hide each cancel the running
 * fade and start the other one, so a reversal continues from the current progress instead of
 * jumping. Awake records the starting colors as the fully shown state and applies progress 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ObjectLocalizationAnim : MonoBehaviour {
	public Image bg;
	public Outline outline;
	public Text text;
	public AnimationCurve fadeCurve;
	public float fadeSpeed;

	private Color textColor;
	private Color bgColor;
	private Color outlineColor;
	private Color textClearColor;
	private Color bgClearColor;
	private Color outlineClearColor;
	/// <summary>
	/// Fade progress. Each coroutine clamps it to exactly 0 or 1 when it finishes.
	/// </summary>
	private float showValue;

	[HideInInspector]
	public bool isShowing;

	private void Awake() {
		textColor = text.color;
		textClearColor = textColor;
		textClearColor.a = 0;
		bgColor = bg.color;
		bgClearColor = bgColor;
		bgClearColor.a = 0;
		outlineColor = outline.effectColor;
		outlineClearColor = outlineColor;
		outlineClearColor.a = 0;
		showValue = 0;
		UpdateShowValue();
		isShowing = false;
	}

	public void Show() {
		isShowing = true;
		// Stopping first keeps two coroutines from pushing showValue in opposite directions.
		StopAllCoroutines();
		StartCoroutine("ShowAnim");
	}

	public void Hide() {
		isShowing = false;
		StopAllCoroutines();
		StartCoroutine("HideAnim");
	}

	private void UpdateShowValue() {
		float t = fadeCurve.Evaluate(showValue);
		text.color = Color.Lerp(textClearColor, textColor, t);
		bg.color = Color.Lerp(bgClearColor, bgColor, t);
		outline.effectColor = Color.Lerp(outlineClearColor, outlineColor, t);
	}

	private IEnumerator ShowAnim() {
		outline.enabled = bg.enabled = text.enabled = true;
		while(showValue < 1f) {
			// With fadeSpeed 2, a full fade takes about half a second. Any overshoot past 1 is
			// reset after the loop.
			showValue += Time.deltaTime * fadeSpeed;
			UpdateShowValue();
			yield return null;
		}
		showValue = 1f;
		UpdateShowValue();
	}

	private IEnumerator HideAnim() {
		while(showValue > 0f) {
			showValue -= Time.deltaTime * fadeSpeed;
			UpdateShowValue();
			yield return null;
		}
		showValue = 0f;
		UpdateShowValue();
		// The components are disabled only after the fade reaches zero, so they stay visible while
		// fading.
		outline.enabled = bg.enabled = text.enabled = false;
	}

}
