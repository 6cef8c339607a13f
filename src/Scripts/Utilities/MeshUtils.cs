// Code from: http://answers.unity3d.com/questions/7789/calculating-tangents-vector4.html

using UnityEngine;

public class MeshUtils {

	/// <summary>
	/// Builds per-vertex tangents from triangle positions and UVs; uv and normals must be as long
	/// as vertices.
	/// </summary>
	public static void CalculateMeshTangents(Mesh mesh) {

		//speed up math by copying the mesh arrays
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;

		//variable definitions
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;

		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];

		Vector4[] tangents = new Vector4[vertexCount];

		// Each triangle's UV-space tangent (sdir) and bitangent (tdir) are summed into all three
		// of its vertices.
		for (long a = 0; a < triangleCount; a += 3) {
			long i1 = triangles[a + 0];
			long i2 = triangles[a + 1];
			long i3 = triangles[a + 2];

			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];

			Vector2 w1 = uv[i1];
			Vector2 w2 = uv[i2];
			Vector2 w3 = uv[i3];

			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;

			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;

			// Inverse of the UV edge determinant, used to solve for the position directions in
			// which u and v increase.
			float r = 1.0f / (s1 * t2 - s2 * t1);

			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;

			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}

		for (long a = 0; a < vertexCount; ++a) {
			Vector3 n = normals[a];
			Vector3 t = tan1[a];

			// The summed tangent is made unit length and perpendicular to the normal.
			Vector3.OrthoNormalize(ref n, ref t);
			tangents[a].x = t.x;
			tangents[a].y = t.y;
			tangents[a].z = t.z;

			// w records handedness: -1 when the accumulated bitangent opposes cross(n, t),
			// otherwise 1.
			tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
		}

		mesh.tangents = tangents;
	}

	public static void SmoothNormals(Mesh mesh) {
		Vector3[] verts = mesh.vertices;
		Vector3[] normals = mesh.normals;
		int cur = 0;
		// Vertices are taken in pairs from index 1; a pair at one position gets its two normals
		// averaged, otherwise normals[cur] and normals[i] are averaged and cur moves to i+1.
		for (int i = 1; i < verts.Length - 1; i += 2) {
			if (verts[i] == verts[i + 1]) {
				Vector3 nn = (normals[i] + normals[i + 1]) * 0.5f;
				normals[i] = nn;
				normals[i + 1] = nn;
			} else {
				Vector3 nn = (normals[cur] + normals[i]) * 0.5f;
				normals[cur] = nn;
				normals[i] = nn;
				cur = i + 1;
			}
		}
		mesh.normals = normals;
	}

}
