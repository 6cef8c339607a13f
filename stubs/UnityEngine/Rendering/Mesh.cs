// Engine stand-in: Mesh, holding its vertex data and triangles (arrays copied in and out as Unity does), with bounds and normals computed.
namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector4[] _tangents = new Vector4[0];
		Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];
		int[] _triangles = new int[0];

		public Bounds bounds;

		// The arrays are only ever replaced, never written in place, so a member-wise clone is a full copy.
		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
		/// <summary>
		/// No length checks are made here, so arrays of any size are kept, whereas Unity rejects
		/// normals, uv or colors whose length differs from the vertex count and logs an error.
		/// </summary>
		public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(_uv2); } set { _uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }
		public int vertexCount { get { return _vertices.Length; } }

		// Like Unity, setting the triangles recomputes the bounds.
		public int[] triangles {
			get { return Copy(_triangles); }
			set { _triangles = Copy(value); RecalculateBounds(); }
		}

		public void Clear() {
			_vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0];
			_uv = new Vector2[0]; _uv2 = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds() {
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices) {
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals() {
			Vector3[] n = new Vector3[_vertices.Length];
			for (int i = 0; i + 2 < _triangles.Length; i += 3) {
				int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
				Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}

		internal void CopyFrom(Mesh source) {
			_vertices = source._vertices; _normals = source._normals; _tangents = source._tangents;
			_uv = source._uv; _uv2 = source._uv2; _colors = source._colors; _triangles = source._triangles;
			bounds = source.bounds;
		}

		// The mesh GameObject.CreatePrimitive gives: a unit cube (24 vertices, 36 indices) scaled to the primitive's size.
		internal static Mesh CreatePrimitiveMesh(PrimitiveType type) {
			// Every primitive type gets this box shape here, including Sphere, Capsule, Cylinder,
			// Plane and Quad, whereas Unity gives each of them its own mesh, such as a four-vertex
			// quad.
			Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f)
				: type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f)
				: type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f)
				: Vector3.one;
			Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
			Vector3[] v = new Vector3[24], n = new Vector3[24];
			Vector2[] uv = new Vector2[24];
			int[] t = new int[36];
			for (int f = 0; f < 6; f++) {
				Vector3 normal = axes[f];
				Vector3 u = f < 2 ? Vector3.forward : Vector3.right;
				Vector3 w = Vector3.Cross(normal, u);
				for (int k = 0; k < 4; k++) {
					float su = (k == 1 || k == 2) ? 0.5f : -0.5f, sw = k >= 2 ? 0.5f : -0.5f;
					v[f * 4 + k] = Vector3.Scale(normal * 0.5f + u * su + w * sw, size);
					n[f * 4 + k] = normal;
					uv[f * 4 + k] = new Vector2(su + 0.5f, sw + 0.5f);
				}
				int[] quad = { 0, 1, 2, 0, 2, 3 };
				for (int k = 0; k < 6; k++) t[f * 6 + k] = f * 4 + quad[k];
			}
			Mesh mesh = new Mesh { name = type.ToString() };
			mesh.vertices = v;
			mesh.normals = n;
			mesh.uv = uv;
			mesh.triangles = t;
			return mesh;
		}
	}
}
