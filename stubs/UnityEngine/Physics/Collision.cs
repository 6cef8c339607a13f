// Engine stand-in: Collision and ContactPoint, the data of the collision messages the host delivers.
namespace UnityEngine {
	public struct ContactPoint {
		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider) {
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
	}

	public class Collision {
		public Collision() { contacts = new ContactPoint[0]; }

		// other: the collider that was hit, as the receiver sees it.
		internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint[] contacts) {
			collider = other;
			this.relativeVelocity = relativeVelocity;
			this.contacts = contacts ?? new ContactPoint[0];
		}

		public Collider collider { get; }
		public ContactPoint[] contacts { get; }
		public Vector3 relativeVelocity { get; }
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
		public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
		public GameObject gameObject => collider != null ? collider.gameObject : null;
	}
}
