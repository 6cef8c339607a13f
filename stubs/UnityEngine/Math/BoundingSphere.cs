// Engine stand-in: BoundingSphere, a position and radius for CullingGroup.
namespace UnityEngine {
	public struct BoundingSphere {
		public Vector3 position;
		public float radius;

		public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
	}
}
