// Engine stand-in: Graphics (Blit copies pixels, drawing is a no-op), GL, Gizmos, DynamicGI and ComputeBuffer.
namespace UnityEngine {
	public static class Graphics {
		static RenderBuffer[] targets;

		// Draws into the active render target (every color buffer SetRenderTarget gave).
		public static void Blit(Texture source, Material mat, int pass) {
			RenderTexture active = RenderTexture.active;
			if (targets == null || targets.Length == 0 || targets[0].texture != active) targets = new[] { new RenderBuffer { texture = active } };
			foreach (RenderBuffer b in targets) Blit(source, b.texture, mat, pass);
			RenderTexture.active = active;
		}
		public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null, -1); }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }

		// Copies the source's pixels into the destination (scaled to its size) when the source has any.
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {
			RenderTexture.active = dest;
			Color[] pixels = source != null ? source.Pixels : null;
			if (dest != null && pixels != null && source.width > 0 && source.height > 0) dest.WritePixels(pixels, source.width, source.height);
		}

		/// <summary>
		/// Every DrawMesh and DrawProcedural overload has an empty body in this stub, so nothing
		/// reaches any target, unlike Unity, which renders the mesh.
		/// </summary>
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
		public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount) { }

		public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer) {
			RenderTexture.active = colorBuffers != null && colorBuffers.Length > 0 ? colorBuffers[0].texture : null;
			targets = colorBuffers == null ? null : (RenderBuffer[])colorBuffers.Clone();
		}
	}

	public static class GL {
		// Clears the active RenderTexture's pixels to the color.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
			if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
		}
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}

	public static class DynamicGI {
		public static void SetEmissive(Renderer renderer, Color color) { }
	}

	public class ComputeBuffer : System.IDisposable {
		public int count { get; private set; }
		public int stride { get; private set; }
		System.Array data;

		public ComputeBuffer(int count, int stride) {
			this.count = count;
			this.stride = stride;
		}

		public void SetData(System.Array data) { this.data = (System.Array)data.Clone(); }

		public void GetData(System.Array data) {
			if (this.data != null) System.Array.Copy(this.data, data, System.Math.Min(data.Length, this.data.Length));
		}

		public void Release() { data = null; }
		public void Dispose() { Release(); }
	}
}
