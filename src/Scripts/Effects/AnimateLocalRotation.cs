/*
 * Blends the local rotation between two quaternions as the phase advances.
 */
using UnityEngine;

public class AnimateLocalRotation : SimpleAnimator {
	public Quaternion from;
	public Quaternion to;

	protected override void UpdateAnimation (float t, float anticipation, float endBounce)
	{
		transform.localRotation = Quaternion.Lerp(from, to, t);
	}
}
