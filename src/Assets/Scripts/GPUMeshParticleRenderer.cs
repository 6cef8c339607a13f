/*
 * On Start, builds particles from the mesh unless particleMesh is already set, binds their point
 * buffer to a per-instance copy of the material, then runs the base Start.
 */
using UnityEngine;

public class GPUMeshParticleRenderer : GPUParticleRenderer
{
    public Mesh mesh;

    void Start()
    {
		Debug.Log("Mesh Start");
		
		// The copy keeps SetBuffer from changing the shared material asset.
		material = Object.Instantiate(material);

		if(particleMesh == null)
		{
			particleMesh = MeshToParticles.GetParticles(
				mesh, 
				particleAmount, 1.0f*Vector3.one, 
				false, false);
			particleMesh.CreateBuffers();
			material.SetBuffer("particleBuffer", particleMesh.bufferPoints);
		}

		base.Start();
    }
}
