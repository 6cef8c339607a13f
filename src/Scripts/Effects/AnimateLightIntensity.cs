/*
 * Moves a light's intensity between two values, and can reshape the phase through a custom curve
 * first.
 */
using UnityEngine;

public class AnimateLightIntensity : SimpleAnimator {
	public Light targetLight;
	public float from;
	public float to;

	protected override void Start()
	{
		// Uses the Light on this object when none is assigned, before the base Start runs.
		if(targetLight == null)
		{
			targetLight = GetComponent<Light> ();
		}
		base.Start();
	}
	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		if (useCustomCurve) {
			targetLight.intensity = Mathf.Lerp(from, to, customCurve.Evaluate(phase));
		}	
		else {
			targetLight.intensity = Mathf.Lerp(from, to, phase);
		}
	}
}
