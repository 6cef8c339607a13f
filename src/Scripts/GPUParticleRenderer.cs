/*
 * Draws a GPU particle cloud for every camera that can see its layer, in edit mode and in play
 * mode. Enabling the component hooks Render into Camera.onPreRender. Each call binds the particle
 * buffers and matrices to the material. A single command buffer, built on the first call, draws
 * the particles procedurally as quads after the G-buffer pass, and it is attached once to each
 * camera that renders the object. Disabling detaches it from every recorded camera, and destroying
 * releases the particle buffers.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GPUParticleRenderer : MonoBehaviour
{
	public Material material;
	public float particleSize = 0.1f;
	public int particleAmount;

	public ParticleMesh particleMesh;

	int pass = 0;

	public void Start()
	{
		if (particleMesh == null && !Application.isPlaying)
		{
			// In edit mode, an empty particle set is created at the object's position so there is
			// something to render.
			particleMesh = ParticleMesh.CreateEmptyParticles(particleAmount, transform.position);
		}
	}
	
	void OnDestroy()
	{
		if (particleMesh != null)
		{
			particleMesh.ReleaseBuffers();
		}
	}

	public bool doRender;

	protected void SetMaterialBuffers()
	{
		if (particleMesh == null)
		{
			return;
		}
		if (particleMesh.bufferPoints != null)
		{
			material.SetBuffer("particleBuffer", particleMesh.bufferPoints);
		}
		if (particleMesh.bufferNormals != null)
		{
			material.SetBuffer("particleNormals", particleMesh.bufferNormals);
		}
		if (particleMesh.bufferRotation != null)
		{
			material.SetBuffer("particleRotation", particleMesh.bufferRotation);
		}
		if (particleMesh.bufferColors != null)
		{
			material.SetBuffer("particleColor", particleMesh.bufferColors);
		}
	}



	public void OnEnable()
	{
		Camera.onPreRender += Render;
	}

	public void OnDisable()
	{
		RemoveCommandBuffer();
		Camera.onPreRender -= Render;
	}

	/// <summary>
	/// Cameras that already have the command buffer attached, so it is added only once per camera
	/// and can be removed on disable.
	/// </summary>
	System.Collections.Generic.List<Camera> cmdBufferCameras = new System.Collections.Generic.List<Camera>();

	void RemoveCommandBuffer()
	{
		if (cmdBuffer != null)
		{
			foreach (var cam in cmdBufferCameras)
			{
				if (cam != null)
				{
					cam.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterGBuffer, cmdBuffer);
				}
			}
			cmdBufferCameras.Clear();
		}
		cmdBuffer = null;
	}

	public void Render(Camera cam)
	{
		// If the camera doesn't render the layer the particle cloud is on, stop early.
		if ((cam.cullingMask & (1 << gameObject.layer)) == 0)
		{
			return;
		}

		if (this.particleMesh == null)
		{
			RemoveCommandBuffer();
			return;
		}
		// Subclasses that are tree renderers can delay drawing until their particles are ready.
		var treeParticleRenderer = this as GPUTreeParticleRenderer;
		if (treeParticleRenderer != null)
		{
			// bail out early, tree not ready to render.
			if (!treeParticleRenderer.ParticlesReady())
			{
				return;
			}
		}

		SetMaterialBuffers();
		SetMVPMatrix(cam);

		if (material != null && this.particleMesh != null)
		{
			material.SetPass(pass);
			material.SetFloat("_Size", particleSize);
			material.SetMatrix("_W2L", transform.worldToLocalMatrix);
			material.SetMatrix("_L2W", transform.localToWorldMatrix);
		}

		// Built only once, so the transform matrix and particle count recorded in it are the
		// values from the first call. Material properties set above still apply each frame through
		// the material reference.
		if (cmdBuffer == null)
		{
			cmdBuffer = new UnityEngine.Rendering.CommandBuffer();
			cmdBuffer.name = "GPUParticleRenderer";
			// Shader pass 3 draws one quad per particle with particleCount vertices.
			cmdBuffer.DrawProcedural(transform.localToWorldMatrix, material, 3, MeshTopology.Quads, particleMesh.particleCount);
		}
		if (!cmdBufferCameras.Contains(cam))
		{
			cam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterGBuffer, cmdBuffer);
			cmdBufferCameras.Add(cam);
		}
	}

    bool CulledByCamera(Camera cam)
    {
        return (cam.cullingMask & (1 << gameObject.layer)) == 0;
    }

    void SetMVPMatrix(Camera cam)
	{
		// Any device whose version string contains "Direct3D" takes the adjustment below.
		bool d3d9 = (SystemInfo.graphicsDeviceVersion.IndexOf("Direct3D") > -1);

		Matrix4x4 transMatrix = transform.localToWorldMatrix;
		Matrix4x4 viewMatrix = cam.worldToCameraMatrix;
		Matrix4x4 projectionMatrix = cam.projectionMatrix;
		
		if (d3d9)
		{
			for (int i = 0; i < 4; ++i)
			{
				// Negates the projection's second row to flip Y.
				projectionMatrix[1, i] = -projectionMatrix[1, i];
			}
			for (int i = 0; i < 4; ++i)
			{
				// Replaces the third row with the average of rows three and four, so clip depth
				// becomes (z + w) / 2. A z/w of -1 maps to 0 and 1 maps to 1.
				projectionMatrix[2, i] = projectionMatrix[2, i] * 0.5f + projectionMatrix[3, i] * 0.5f;
			}
		}
		
		Matrix4x4 MVP = projectionMatrix * viewMatrix * transMatrix;
		material.SetMatrix("_MVP", MVP);
	}

	UnityEngine.Rendering.CommandBuffer cmdBuffer;
}
