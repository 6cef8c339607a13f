/*
 * Scales the object between two local scales, and both start at unit scale.
 */
using UnityEngine;

public class AnimateLocalScale : SimpleAnimator {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		transform.localScale = Vector3.Lerp(from, to, phase);;
	}
}
