// The player's capsule mover: moves the capsule by a step, stopped and slid along by colliders in its mask, reporting what it hits.
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerCapsule : MonoBehaviour {

	// While set (the VR rig detached), the capsule moves through everything, reporting the bodies it passes.
	public static bool passThrough;

	public CapsuleCollider capsule;
	public LayerMask mask = ~0;
	public LayerMask onlyPushMask;   // bodies that are pushed but never stop the capsule
	public float skinWidth = 0.02f;
	public bool freeze;
	public bool checkClimbAngle;     // slopes steeper than MAX_CLIMB_ANGLE act as walls
	public Action<Rigidbody> onRigidbodyHit;
	public Action<Rigidbody> onMoveThroughObjectHit;

	const float MAX_CLIMB_ANGLE = 50f;
	const int MAX_SLIDES = 3;

	Vector3 velocity, lastCollisionNormal, lastCollisionPos;
	float lastMovementDistance;

	void Awake() {
		if (capsule == null) capsule = GetComponent<CapsuleCollider>();
	}

	public float GetHeight() { return capsule.height; }
	public void SetHeight(float height) { capsule.height = height; }
	public float GetRadius() { return capsule.radius; }
	public Vector3 GetVelocity() { return velocity; }
	public Vector3 GetLastCollisionNormal() { return lastCollisionNormal; }
	public Vector3 GetLastCollisionPos() { return lastCollisionPos; }
	public float GetLastMovementDistance() { return lastMovementDistance; }

	// Moves by distance, sliding along what it hits; bodies in onlyPushMask in the input direction are reported. True if it collided.
	public bool Move(Vector3 distance, Vector3 inputDir, float deltaTime) {
		Vector3 start = transform.position;
		bool collided = false;
		if (!freeze) {
			if (passThrough) {
				Report(distance, mask, onMoveThroughObjectHit);
				transform.position += distance;
			} else {
				Vector3 pushDir = inputDir.sqrMagnitude > 0 ? inputDir.normalized : distance.normalized;
				Report(pushDir * (distance.magnitude + skinWidth), onlyPushMask, onRigidbodyHit);
				Vector3 remaining = distance;
				for (int i = 0; i < MAX_SLIDES && remaining.sqrMagnitude > 1e-10f; i++) {
					Vector3 before = transform.position;
					Vector3 normal;
					if (!Step(remaining, out normal)) break;
					collided = true;
					remaining -= transform.position - before;
					if (checkClimbAngle && Vector3.Angle(normal, Vector3.up) > MAX_CLIMB_ANGLE && (normal.x != 0 || normal.z != 0)) {
						normal.y = 0;
						normal.Normalize();
					}
					remaining = Vector3.ProjectOnPlane(remaining, normal);
				}
			}
		}
		lastMovementDistance = (transform.position - start).magnitude;
		velocity = deltaTime > 0 ? (transform.position - start) / deltaTime : Vector3.zero;
		return collided;
	}

	// Puts the capsule at from and moves it by move until something stops it. True if nothing did.
	public bool TryMove(Vector3 from, Vector3 move) {
		if (freeze) return false;
		transform.position = from;
		if (passThrough) {
			transform.position += move;
			return true;
		}
		Vector3 normal;
		return !Step(move, out normal);
	}

	bool Step(Vector3 move, out Vector3 normal) {
		normal = Vector3.zero;
		float dist = move.magnitude;
		if (dist < 1e-6f) return false;
		Vector3 dir = move / dist;
		RaycastHit hit;
		if (!Cast(dir, dist + skinWidth, (int)mask & ~(int)onlyPushMask, out hit)) {
			transform.position += move;
			return false;
		}
		transform.position += dir * Mathf.Max(0, hit.distance - skinWidth);
		normal = lastCollisionNormal = hit.normal;
		lastCollisionPos = hit.point;
		if (hit.rigidbody != null && onRigidbodyHit != null) onRigidbodyHit(hit.rigidbody);
		return true;
	}

	// The capsule swept as spheres at its bottom, middle and top, a skin thinner than the capsule.
	RaycastHit[] Sweep(Vector3 dir, float dist, int layers) {
		Vector3 center = transform.TransformPoint(capsule.center);
		float radius = Mathf.Max(0.01f, capsule.radius - skinWidth);
		Vector3 half = transform.up * Mathf.Max(0, capsule.height * 0.5f - capsule.radius);
		List<RaycastHit> hits = new List<RaycastHit>();
		foreach (Vector3 origin in new[] { center - half, center, center + half }) {
			foreach (RaycastHit hit in Physics.SphereCastAll(origin, radius, dir, dist, layers)) {
				if (hit.distance > 0 && !hit.collider.isTrigger && hit.collider.transform != transform && !Utils.IsParentInHierarchy(hit.collider.transform, transform)) hits.Add(hit);
			}
		}
		return hits.ToArray();
	}

	bool Cast(Vector3 dir, float dist, int layers, out RaycastHit nearest) {
		nearest = new RaycastHit();
		bool found = false;
		foreach (RaycastHit hit in Sweep(dir, dist, layers)) {
			if (!found || hit.distance < nearest.distance) {
				nearest = hit;
				found = true;
			}
		}
		return found;
	}

	void Report(Vector3 move, int layers, Action<Rigidbody> callback) {
		float dist = move.magnitude;
		if (callback == null || dist < 1e-6f) return;
		HashSet<Rigidbody> reported = new HashSet<Rigidbody>();
		foreach (RaycastHit hit in Sweep(move / dist, dist, layers)) {
			Rigidbody rb = hit.collider.attachedRigidbody;
			if (rb != null && reported.Add(rb)) callback(rb);
		}
	}
}
