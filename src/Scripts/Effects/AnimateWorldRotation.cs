/*
 * Blends the world rotation between two quaternions as the phase advances.
 */
using UnityEngine;

public class AnimateWorldRotation : SimpleAnimator {
	public Quaternion from;
	public Quaternion to;

	protected override void UpdateAnimation (float t, float anticipation, float endBounce)
	{
		transform.rotation = Quaternion.Lerp(from, to, t);
	}
}
