/*
 * Moves the object in world space between two points, adding an optional pull-back for
 * anticipation and an overshoot at the end, and moves it through its Rigidbody when it has one.
 */
using UnityEngine;

public class AnimateWorldPosition : SimpleAnimator {
	public Vector3 from;
	public Vector3 to;

	private bool triedToGetRigidbody = false;
	private Rigidbody rb;

	/// <summary>
	/// Looks up the Rigidbody on the first call only and caches the result, even when none is
	/// found.
	/// </summary>
	private Rigidbody GetRigidbody() {
		if(!triedToGetRigidbody)
		{
			rb = GetComponent<Rigidbody>();
			triedToGetRigidbody = true;
		}
		return rb;
	}

	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		Vector3 wp = transform.position;
		wp = Vector3.Lerp(from, to, phase);
		if (anticipation > 0) {
			wp += (from - to).normalized * anticipation;
		}
		if (endBounce > 0) {
			if (type == AnimationType.NORMAL && reverse == false) {
				wp += (to - from).normalized * endBounce;
			}
			else {
				wp += (from - to).normalized * endBounce;
			}
		}
		Rigidbody rb = GetRigidbody();
		if (rb) {
			rb.MovePosition(wp);
		} else {
			transform.position = wp;
		}
	}
}
