/*
 * Moves a bee around its parent transform. When it is idle, Update picks a random point near the
 * parent, limits it by height, by distance from the parent, by the optional box and by a sphere
 * cast against walls, then starts a coroutine that waits and drives an AnimateWorldPosition
 * component to that point. The waiting flag is set when a coroutine is queued and cleared when the
 * flight begins, so only one target is pending at a time. A camera that is too close, or beyond
 * maximumDistance, cancels any pending wait and starts a flight at once. The fleeing flag stops
 * this from repeating until the camera is back in range.
 */
using UnityEngine;
using System.Collections;

public class Bee : MonoBehaviour {
	public float flyingSpeed = 1f;
	public float maxDistanceFromParent = 7f;
	public float maxHeight = 5f;

	public bool runAwayFromPlayer = true;
	public float playerDistanceLimit = 3.5f;
	public float escapeDistance = 6f;

	public Sound buzzSound;

	public GameObject model;

	public float minDistanceFromWalls = 0.25f;

	public bool vMiddleAlign = false;

	public float maximumDistance = -1f;

	public BoxCollider flyArea;

	public SkinnedMeshRenderer beeRenderer;
	/// <summary>
	/// Two blend-shape weights, starting at 10 and 0, each bounce between 0 and 100 at beeAnimSpeed
	/// per second, with beeAnimUp holding the direction. At 80 per second, one sweep takes 1.25 s.
	/// </summary>
	private float[] beeAnim = new float[]{ 10, 0};
	private bool[] beeAnimUp = new bool[]{false, false};
	private float beeAnimSpeed = 80f;

	private bool waiting = false;

	private bool fleeing = false;

	private AnimateWorldPosition moveAnimator;

	private float pitchModOffset;
	private float pitchOffset;

	void Start () {
		moveAnimator = gameObject.AddComponent<AnimateWorldPosition>();
		moveAnimator.type = SimpleAnimator.AnimationType.NORMAL;
		moveAnimator.destroyWhenDone = false;

		// The random phase keeps bees out of sync. pitchOffset falls in [-0.02, 0.02], so the
		// final pitch stays within about 0.955 to 1.045.
		pitchModOffset = Random.value * Random.Range(4f, 6f);
		pitchOffset = Random.value * 0.04f - 0.02f;
	}
	
	void Update () {
		// Rotate to face direction of movement.
		if (moveAnimator.IsAnimating() && model != null) {
			// Turns at most π radians per second toward the from→to direction of the current move,
			// not toward the actual velocity.
			model.transform.forward = Vector3.RotateTowards(model.transform.forward, (moveAnimator.to - moveAnimator.from).normalized, Mathf.PI * Time.deltaTime, 0f);
		}

		if (buzzSound) {
			buzzSound.SetPitch(
				1f + pitchOffset +
				Mathf.Sin(pitchModOffset + Time.realtimeSinceStartup * 3) * 0.02f +
				Mathf.Sin(pitchModOffset + Time.realtimeSinceStartup * 0.7f) * 0.005f);
		}

		if (beeRenderer != null) {
			UpdateAnim(0);
			UpdateAnim(1);
		}

		float sqrDisToCam = (transform.position - Player.instance.GetCameraPos()).sqrMagnitude;

		// Distances are compared squared. A maximumDistance of zero or less turns off the far
		// check.
		if (sqrDisToCam < playerDistanceLimit * playerDistanceLimit || (maximumDistance > 0 && sqrDisToCam > maximumDistance * maximumDistance)) {
			// Run away from the player if too close or too far away from the player.
			if (runAwayFromPlayer && !fleeing) {
				Vector3 dirFromPlayer = (transform.position - Player.instance.GetCameraPos()).normalized;
				// Jitters x and z by up to ±0.05 and keeps y, then normalizes.
				Vector3 rndDir = new Vector3(dirFromPlayer.x + (Random.value - 0.5f) * 0.1f, dirFromPlayer.y, dirFromPlayer.z + (Random.value - 0.5f) * 0.1f).normalized;
				
				Vector3 targetPos = transform.position + rndDir * escapeDistance;

				// If too far away from the player, it'll go towards the player instead of away from the player.
				if (maximumDistance > 0 && sqrDisToCam > maximumDistance * maximumDistance) {
					rndDir = -dirFromPlayer;
					// Distance = current distance − maximumDistance + up to 15% of
					// maximumDistance. For example, with the camera 12 away and a limit of 10, the
					// bee moves 2 to 3.5 units toward it.
					targetPos = transform.position + rndDir * (Mathf.Sqrt(sqrDisToCam) - maximumDistance + (Random.value * maximumDistance * 0.15f));
				}

				targetPos = ApplyFlyAreaToPos(targetPos);
				
				Vector3 moveDir = targetPos - transform.position;
				
				RaycastHit hit = new RaycastHit();
				
				// On a hit, the target is pulled back to the hit distance along rndDir and nudged
				// off the surface by at most 0.1 (10% of the hit distance).
				if (Physics.SphereCast(new Ray(transform.position, moveDir.normalized), minDistanceFromWalls, out hit, moveDir.magnitude)) {
					targetPos = transform.position + rndDir * hit.distance + hit.normal * Mathf.Min(hit.distance * 0.1f, 0.1f);
				}

				// Stops the current move and any queued wait so the flight starts with no delay.
				moveAnimator.StopAnimating();
				StopAllCoroutines();
				StartCoroutine(WaitAndFlyToPos(targetPos, 0f));
				waiting = true;
				fleeing = true;
			}
		} else {
			fleeing = false;
		}

		if (!waiting && !moveAnimator.IsAnimating()) {
			// The offset reaches up to 10 units, because the unit sphere is scaled by 2 to 10. The
			// height is then replaced: parent y + [0, maxHeight], or centred on the parent when
			// vMiddleAlign is set (maxHeight 5 gives -2.5 to 2.5).
			Vector3 targetPos = transform.position + Random.insideUnitSphere * (2 + Random.value * 8);
			targetPos.y = transform.parent.position.y + Random.value * maxHeight + (vMiddleAlign ? -maxHeight * 0.5f : 0f);

			// Clamps the target onto a sphere of radius maxDistanceFromParent around the parent.
			if (Vector3.Distance(targetPos, transform.parent.position) > maxDistanceFromParent) {
				targetPos = transform.parent.position + (targetPos - transform.parent.position).normalized * maxDistanceFromParent;
			}

			targetPos = ApplyFlyAreaToPos(targetPos);

			RaycastHit hit = new RaycastHit();
			Vector3 moveDir = targetPos - transform.position;

			if (Physics.SphereCast(new Ray(transform.position, moveDir.normalized), minDistanceFromWalls, out hit, moveDir.magnitude)) {
				targetPos = transform.position + moveDir.normalized * hit.distance + hit.normal * Mathf.Min(hit.distance * 0.1f, 0.1f);
			}

			float lingerFactor = Random.value;
			// There is a 70% chance of lingering for 1 + r²·10 seconds, which is 1 to 11 s;
			// squaring biases it toward short waits. Otherwise the wait is zero.
			StartCoroutine(WaitAndFlyToPos(targetPos, Random.value < 0.7f ? 1f + lingerFactor * lingerFactor * 10f : 0f));
			waiting = true;
		}
	}
	
	/// <summary>
	/// The direction flips only after a bound is crossed, so a weight can overshoot 0 or 100 by one
	/// frame's step.
	/// </summary>
	private void UpdateAnim (int index) {
		if (beeAnimUp[index]) {
			beeAnim[index] += beeAnimSpeed * Time.deltaTime;
			
			if (beeAnim[index] >= 100f) {
				beeAnimUp[index] = false;
			}
		} else {
			beeAnim[index] -= beeAnimSpeed * Time.deltaTime;
			
			if (beeAnim[index] <= 0f) {
				beeAnimUp[index] = true;
			}
		}
		
		if (beeRenderer != null) {
			beeRenderer.SetBlendShapeWeight(index, beeAnim[index]);
		}
	}

	/// <summary>
	/// A point outside the collider's world bounds snaps to the nearest bounds point, then steps
	/// minDistanceFromWalls toward the collider's transform position. Points inside the bounds, or
	/// any point when flyArea is null, are returned unchanged.
	/// </summary>
	Vector3 ApplyFlyAreaToPos (Vector3 pos) {
		if (flyArea != null) {
			if (!flyArea.bounds.Contains(pos)) {
				Vector3 closestPoint = flyArea.ClosestPointOnBounds(pos);
				pos = closestPoint + (flyArea.transform.position - pos).normalized * minDistanceFromWalls;
			}
		}

		return pos;
	}

	IEnumerator WaitAndFlyToPos (Vector3 pos, float waitTime) {
		yield return new WaitForSeconds(waitTime);

		waiting = false;

		moveAnimator.from = transform.position;
		moveAnimator.to = pos;
		// flyingSpeed acts as seconds per unit, so a larger value is slower. For example, 4 units
		// at 1 gives 4 to 7 s.
		moveAnimator.duration = Vector3.Distance(transform.position, pos) * flyingSpeed + Random.value * 3f;
		moveAnimator.smooth = true;
		// Quadratic is chosen 33% of the time, cubic about 22% (0.67 × 0.33) and sinusoidal about
		// 45%; the end mode is chosen the same way.
		moveAnimator.startSmoothMode = Random.value < 0.33f ? SimpleAnimator.SmoothMode.QUADRATIC : (Random.value < 0.33f ? SimpleAnimator.SmoothMode.CUBIC : SimpleAnimator.SmoothMode.SINUSOIDAL);
		moveAnimator.endSmoothMode = Random.value < 0.33f ? SimpleAnimator.SmoothMode.QUADRATIC : (Random.value < 0.33f ? SimpleAnimator.SmoothMode.CUBIC : SimpleAnimator.SmoothMode.SINUSOIDAL);
		moveAnimator.StartAnimating();
	}

}
