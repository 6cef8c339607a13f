/*
 * Turns a mesh's surface into a random point cloud. Each triangle receives particles in proportion
 * to its area and the requested density. Points are placed uniformly inside the triangle and
 * scaled per axis. Normals are interpolated the same way when asked for. The result is returned as
 * a ParticleMesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshToParticles
{
    const int maxParticleCount = 2000000;

    public static ParticleMesh GetParticles(Mesh mesh, float amount, Vector3 scale, bool doNormals = false, bool doColors = false)
    {
        var res = new ParticleMesh();
        var particles = new List<Vector4>();
        var allNormals = new List<Vector3>();
        var allColors = new List<Color>();

        Vector3 pos1 = new Vector3();
        Vector3 pos2 = new Vector3();
        Vector3 pos3 = new Vector3();

        Vector3 n1 = new Vector3();
        Vector3 n2 = new Vector3();
        Vector3 n3 = new Vector3();

        int particleCount = 0;
        for (int i = 0; i < mesh.triangles.Length; i += 3)
        {
            pos1 = mesh.vertices[mesh.triangles[i]];
            pos2 = mesh.vertices[mesh.triangles[i + 1]];
            pos3 = mesh.vertices[mesh.triangles[i + 2]];
            if (doNormals)
            {
                n1 = mesh.normals[mesh.triangles[i]];
                n2 = mesh.normals[mesh.triangles[i + 1]];
                n3 = mesh.normals[mesh.triangles[i + 2]];
            }

            // The density is applied to the unscaled area, and the fractional part is dropped for
            // each triangle. For example, 100 per unit area on a triangle of area 0.025 gives 2.5,
            // so 2 particles.
            float particleCountForTri = amount * MathUtils.TriangleArea(pos1, pos2, pos3);
            for (int j = 0; j < (int)particleCountForTri; ++j)
            {
                float u = Random.value;
                float v = Random.value;
                // Points past the diagonal are reflected back inside. For example, u = 0.7 and v =
                // 0.6 become 0.3 and 0.4, which keeps the distribution uniform over the triangle.
                if (u + v > 1f)
                {
                    u = 1f - u;
                    v = 1f - v;
                }
                Vector3 finalPos = pos1 + u * (pos2 - pos1) + v * (pos3 - pos1);
                if (doNormals)
                {
                    Vector3 finalNormal = n1 + u * (n2 - n1) + v * (n3 - n1);
                    Debug.Log("n=" + finalNormal);
                    allNormals.Add(finalNormal);
                }

                // The Vector3 is stored as a Vector4 with w = 0.
                particles.Add(Vector3.Scale(finalPos, scale));

                if (++particleCount >= maxParticleCount)
                {
                    Debug.LogWarning("Maximum particle count reached.");
                    break;
                }
            }
        }

        res.particles = particles.ToArray();
        if (doNormals)
        {
            res.normals = allNormals.ToArray();
        }
        if (doColors)
        {
            res.colors = allColors.ToArray();
        }
        return res;
    }
}
