using UnityEngine;

public class AnimateLocalPosition : SimpleAnimator {
	public Vector3 from;
	public Vector3 to;
	public bool additional;

	private Rigidbody rb;
	public bool isRandom;
	public bool useMovePositionOnRigidbodies = true; // Rigidbodies will always act strangely if you call MovePosition and not when you just set positions to a transform. Set this to false if you would lie to be able to set a transform manually

	protected override void Start()
	{
		base.Start ();
		rb = this.GetComponent<Rigidbody> ();
		if (isRandom) {
			SetPhase(Random.value);
		}
	}
	
	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		Vector3 lp = Vector3.zero;
		if (additional) {
			lp = from + Vector3.Lerp (Vector3.zero, to, phase);
		}
		else {
			lp = Vector3.Lerp(from, to, phase);    
		}

		if (anticipation > 0) {
			lp += (from - to).normalized * anticipation;
		}
		if (endBounce > 0) {
			if (type == AnimationType.NORMAL && reverse == false) {
				lp += (to - from).normalized * endBounce;
			}
			else {
				lp += (from - to).normalized * endBounce;
			}
		}
		if (rb && transform.parent && useMovePositionOnRigidbodies) {
			rb.MovePosition (transform.parent.TransformPoint(lp));
		} else {
			transform.localPosition = lp;
		}
	}
}
