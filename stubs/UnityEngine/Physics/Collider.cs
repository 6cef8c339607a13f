// Engine stand-in: colliders (box, sphere, capsule, mesh) with their world bounds, and PhysicMaterial.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		bool ownMaterial;

		public PhysicMaterial material {
			get {
				if (!ownMaterial) {
					sharedMaterial = sharedMaterial != null ? (PhysicMaterial)Instantiate(sharedMaterial) : new PhysicMaterial();
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}

		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		internal virtual bool HasShape => true;

		internal virtual void LocalBox(out Vector3 center, out Vector3 extents) {
			center = Vector3.zero;
			extents = Vector3.zero;
		}

		public Bounds bounds {
			get {
				LocalBox(out Vector3 c, out Vector3 e);
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 wc = m.MultiplyPoint3x4(c);
				Vector3 we = new Vector3(
					System.Math.Abs(m.m00) * e.x + System.Math.Abs(m.m01) * e.y + System.Math.Abs(m.m02) * e.z,
					System.Math.Abs(m.m10) * e.x + System.Math.Abs(m.m11) * e.y + System.Math.Abs(m.m12) * e.z,
					System.Math.Abs(m.m20) * e.x + System.Math.Abs(m.m21) * e.y + System.Math.Abs(m.m22) * e.z);
				return new Bounds(wc, we * 2f);
			}
		}

		/// <summary>
		/// The point is found on the world bounding box, not on the collider's own shape as in
		/// Unity, so a sphere or capsule gets points near its box corners.
		/// </summary>
		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

		/// <summary>
		/// The ray is tested against the world bounding box rather than the true sphere, capsule or
		/// mesh shape that Unity tests.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			if (!HasShape)
				return false;
			return Physics.CastOne(this, ray.origin, ray.direction.normalized, Vector3.zero, maxDistance, false, out hitInfo);
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override void LocalBox(out Vector3 c, out Vector3 e) {
			c = center;
			e = new Vector3(System.Math.Abs(size.x), System.Math.Abs(size.y), System.Math.Abs(size.z)) * 0.5f;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override void LocalBox(out Vector3 c, out Vector3 e) {
			c = center;
			e = Vector3.one * System.Math.Abs(radius);
		}
	}

	public class CapsuleCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override void LocalBox(out Vector3 c, out Vector3 e) {
			c = center;
			float r = System.Math.Abs(radius);
			e = new Vector3(r, r, r);
			e[direction] = System.Math.Max(System.Math.Abs(height) * 0.5f, r);
		}
	}

	public class MeshCollider : Collider {
		Mesh mesh;
		bool meshSet;

		public bool convex { get; set; }

		// As Unity does when the collider is added, the mesh of the object's MeshFilter is taken unless one is set.
		public Mesh sharedMesh {
			get {
				if (!meshSet && mesh == null) {
					MeshFilter filter = GetComponent<MeshFilter>();
					if (filter != null)
						mesh = filter.sharedMesh;
				}
				return mesh;
			}
			set { mesh = value; meshSet = true; }
		}

		internal override bool HasShape => sharedMesh != null;

		internal override void LocalBox(out Vector3 c, out Vector3 e) {
			Mesh m = sharedMesh;
			if (m == null) {
				c = Vector3.zero;
				e = Vector3.zero;
				return;
			}
			Bounds b = m.bounds;
			c = b.center;
			e = b.extents;
		}
	}

	public class PhysicMaterial : Object {
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}
}
