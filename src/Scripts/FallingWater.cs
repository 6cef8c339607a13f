/*
 * Builds a tube mesh for a falling stream of water and drives its shader. On Start, a ray is cast
 * straight down from the object for up to 100 m. If it hits, a tube of rings is generated from the
 * object down to the hit point and put into the MeshFilter; with no hit, no mesh is made.
 * LateUpdate then feeds power, speed and vertexDisplacement into the material every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FallingWater : MonoBehaviour
{
    MeshRenderer meshRenderer;
    const int numPoints = 9;
    public float stepsPerMeter = 10;
    public float radius = 0.5f;
    [Range(0, 1)]
    public float power = 1f;
    public float speed = 1f;
    public float vertexDisplacement;

    void Start()
    {
        CreateWater();
        // Runs after CreateWater, so LateUpdate has no renderer until Start has finished.
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }

    void CreateWater()
    {
        Vector3 fwd = -transform.up;
        RaycastHit hit;
        if (Physics.Raycast(transform.position, fwd, out hit, 100f))
        {
            MeshFilter mesh = gameObject.GetComponent<MeshFilter>();
            if (mesh == null)
            {
                mesh = gameObject.AddComponent<MeshFilter>();
            }
            mesh.mesh = GenerateMesh(transform.position, hit.point, radius);
        }
    }

	void LateUpdate()
	{
		if (meshRenderer != null)
		{
    		// Distortion grows with the square root of power (power 0.25 gives 15, power 1 gives
    		// 30). Smoothness falls from 0.8 at power 0 to 0 at power 1.
    		meshRenderer.material.SetFloat("_Distortion", Mathf.Pow(power, 0.5f) * 30f);
    		meshRenderer.material.SetFloat("_Smoothness", Mathf.Lerp(0.8f, 0f, power));
    		meshRenderer.material.SetFloat("_Speed", speed);
            meshRenderer.material.SetFloat("_VertexDisplacement", vertexDisplacement);
        }
	}

    /// <summary>
    /// Produces stepsY rings of numPoints vertices each, spaced evenly from start to end. Each pair
    /// of neighbouring rings is joined by quads. The ring count is length times stepsPerMeter, so a
    /// 3 m fall at 10 steps per metre gives 30 rings.
    /// </summary>
    Mesh GenerateMesh(Vector3 start, Vector3 end, float radius)
    {
        var difference = end - start;
        int stepsY = Mathf.Max((int)(difference.magnitude * stepsPerMeter), 1);

        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        var indices = new List<int>();
        //generate points
        for (int y = 0; y < stepsY; y++)
        {
            float percentY = (float)y / (stepsY - 1);
            // Ring centres are world-space offsets from the object's position and are used
            // directly as mesh-local vertices.
            var center = Vector3.Lerp(start, end, percentY) - transform.position;

            for (int i = 0; i < numPoints; i++)
            {
                float percentAroundCircle = (float)i / numPoints;
                float x = Mathf.Cos(percentAroundCircle * Mathf.PI * 2);
                float z = Mathf.Sin(percentAroundCircle * Mathf.PI * 2);
                var unitCirclePoint = new Vector3(x, 0, z);
                // The ring's actual radius is half the radius field.
                var circlePoint = center + radius * 0.5f * unitCirclePoint;
                vertices.Add(circlePoint);
                // V measures metres along the stream, so the texture repeats once per metre
                // regardless of the fall length.
                uvs.Add(new Vector2(percentAroundCircle, y/stepsPerMeter));

                var pNormal = unitCirclePoint.normalized;
                normals.Add(pNormal);
            }
        }

        for (int y = 0; y < stepsY-1; y++)
        {
            for (int i = 0; i < numPoints; i++)
            {
                var index = y * numPoints + i;
                // The modulo wraps the last vertex of a ring back to the first, closing the tube.
                var index2 = y * numPoints + (i + 1) % numPoints;
                var index3 = (y + 1) * numPoints + i;
                var index4 = (y + 1) * numPoints + (i + 1) % numPoints;
                // Each quad between ring y and ring y+1 becomes two triangles: (i, i+1, next i+1)
                // and (i, next i+1, next i).
                indices.Add(index);
                indices.Add(index2);
                indices.Add(index4);

                indices.Add(index);
                indices.Add(index4);
                indices.Add(index3);
            }
        }

        var mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = indices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.normals = normals.ToArray();
        MeshUtils.CalculateMeshTangents(mesh);
        return mesh;
    }
}
