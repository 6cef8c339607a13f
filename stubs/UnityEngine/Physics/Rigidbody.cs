// Engine stand-in: Rigidbody, integrated each fixed step (gravity, forces, drag; stopped at the solid colliders in its way), and its enums.
using System.Collections.Generic;

namespace UnityEngine {
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	[System.Flags]
	public enum RigidbodyConstraints {
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component {
		// PhysX lets a body fall asleep after its energy stayed below the threshold this long.
		const float SleepDelay = 0.4f;

		Vector3 linearVelocity, spin;
		Vector3 acceleration, velocityChange, angularAcceleration, angularVelocityChange;
		bool sleeping;
		float restTime;
		bool kinematic;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// Interpolation, collision detection mode, solver iterations, depenetration velocity and
		/// max depenetration are only stored here; this stub's integration does not read them,
		/// while Unity's physics uses them.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		public float maxDepenetrationVelocity { get; set; } = 1e32f;
		public int solverIterations { get; set; } = 6;
		public float sleepThreshold { get; set; } = 0.005f;
		public Vector3 centerOfMass { get; set; }

		static Rigidbody() {
			Host.FixedStepped += Physics.Simulate;
		}

		public Vector3 velocity {
			get => linearVelocity;
			set { linearVelocity = value; WakeUp(); }
		}

		public Vector3 angularVelocity {
			get => spin;
			set { spin = value; WakeUp(); }
		}

		public bool isKinematic {
			get => kinematic;
			set {
				if (kinematic && !value)
					WakeUp();
				kinematic = value;
			}
		}

		public bool freezeRotation {
			get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
			set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
		}

		public Vector3 position {
			get => transform.position;
			set => transform.position = value;
		}

		public Quaternion rotation {
			get => transform.rotation;
			set => transform.rotation = value;
		}

		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

		/// <summary>
		/// The transform jumps at once, unlike Unity, where MovePosition takes effect during the
		/// next physics step and, for kinematic bodies, moves them through it.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }

		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		public void Sleep() {
			sleeping = true;
			linearVelocity = spin = Vector3.zero;
			acceleration = velocityChange = angularAcceleration = angularVelocityChange = Vector3.zero;
		}

		public void WakeUp() {
			sleeping = false;
			restTime = 0f;
		}

		public bool IsSleeping() => sleeping;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: acceleration += force / mass; break;
				case ForceMode.Acceleration: acceleration += force; break;
				case ForceMode.Impulse: velocityChange += force / mass; break;
				case ForceMode.VelocityChange: velocityChange += force; break;
			}
			WakeUp();
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

		// The inertia tensor is taken as mass times identity.
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: angularAcceleration += torque / mass; break;
				case ForceMode.Acceleration: angularAcceleration += torque; break;
				case ForceMode.Impulse: angularVelocityChange += torque / mass; break;
				case ForceMode.VelocityChange: angularVelocityChange += torque; break;
			}
			WakeUp();
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public Vector3 ClosestPointOnBounds(Vector3 position) {
			Bounds? all = CollidersBounds();
			return all.HasValue ? all.Value.ClosestPoint(position) : transform.position;
		}

		// Sweeps the bounds of the body's colliders along direction.
		public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance = float.PositiveInfinity) {
			Bounds? all = CollidersBounds();
			if (!all.HasValue)
				return new RaycastHit[0];
			return Physics.Cast(all.Value.center, direction, all.Value.extents, maxDistance, Physics.AllLayers, true, this).ToArray();
		}

		Bounds? CollidersBounds() {
			Bounds? all = null;
			foreach (Collider c in GetComponentsInChildren<Collider>()) {
				if (!c.enabled || !c.HasShape || c.attachedRigidbody != this)
					continue;
				if (all.HasValue) {
					Bounds b = all.Value;
					b.Encapsulate(c.bounds);
					all = b;
				} else
					all = c.bounds;
			}
			return all;
		}

		// A moving body that detects collisions stops where it meets a solid collider (live: the step's colliders).
		internal void Integrate(float dt, List<Collider> live) {
			if (kinematic || sleeping) {
				acceleration = velocityChange = angularAcceleration = angularVelocityChange = Vector3.zero;
				return;
			}
			// A Force or Acceleration adds its acceleration times dt, while Impulse and
			// VelocityChange add their whole change; for example, AddForce of (0, 10, 0) on mass 2
			// over a 0.02 step adds 0.1 to v.y.
			Vector3 v = linearVelocity + velocityChange + acceleration * dt;
			if (useGravity)
				v += Physics.gravity * dt;
			v *= 1f / (1f + drag * dt);
			Vector3 w = spin + angularVelocityChange + angularAcceleration * dt;
			w *= 1f / (1f + angularDrag * dt);
			if (w.magnitude > maxAngularVelocity)
				w = w.normalized * maxAngularVelocity;
			acceleration = velocityChange = angularAcceleration = angularVelocityChange = Vector3.zero;
			RigidbodyConstraints k = constraints;
			if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
			if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
			linearVelocity = v;
			spin = w;
			// Meeting a solid collider it stops moving into it and turning, and goes on along it.
			float left = dt;
			for (int i = 0; i < 3 && left > 0f && v.sqrMagnitude > 0f; i++) {
				Vector3 delta = v * left;
				Collider own = null, other = null;
				int axis = 0;
				float t = detectCollisions ? Physics.Sweep(this, live, delta, out own, out other, out axis) : -1f;
				if (t < 0f) {
					transform.position += delta;
					break;
				}
				transform.position += delta * t;
				left *= 1f - t;
				Rigidbody otherBody = other.attachedRigidbody;
				Vector3 relative = (otherBody != null ? otherBody.linearVelocity : Vector3.zero) - v;
				// Only the velocity along the hit axis is zeroed and the spin dropped; unlike
				// Unity, there is no bounce, friction or push on the other body, whatever the
				// masses or material.
				v[axis] = 0f;
				w = Vector3.zero;
				linearVelocity = v;
				spin = w;
				Physics.Hit(own, other, relative);
				if (kinematic || sleeping)
					break;
				v = linearVelocity;
				w = spin;
			}
			float radians = w.magnitude * dt;
			if (radians > 0f)
				transform.rotation = Quaternion.AngleAxis(radians * (180f / (float)System.Math.PI), w / w.magnitude) * transform.rotation;
			if (0.5f * (v.sqrMagnitude + w.sqrMagnitude) < sleepThreshold) {
				restTime += dt;
				if (restTime >= SleepDelay)
					Sleep();
			} else
				restTime = 0f;
		}
	}
}
