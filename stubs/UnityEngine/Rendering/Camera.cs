// Engine stand-in: Camera, holding its settings, with Unity's projection and screen/viewport/world math.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Camera : Behaviour {
		public delegate void CameraCallback(Camera cam);
		public enum StereoscopicEye { Left, Right }

		public static CameraCallback onPreCull;
		public static CameraCallback onPreRender;
		public static CameraCallback onPostRender;
		public static Camera current { get; private set; }

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public bool orthographic;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		/// <summary>
		/// Only stored: nothing in this stub's rendering reads hdr, the rendering path, the depth
		/// texture mode or occlusion culling.
		/// </summary>
		public bool hdr;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public DepthTextureMode depthTextureMode;
		public bool useOcclusionCulling = true;

		internal RenderBuffer[] targetColorBuffers;
		internal RenderBuffer targetDepthBuffer;
		float? customAspect;
		Matrix4x4? customProjection, customWorldToCamera;
		readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		static Camera() { Host.Resetting += () => { onPreCull = null; onPreRender = null; onPostRender = null; current = null; }; }

		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.tag == "MainCamera") return c;
				return null;
			}
		}

		public int pixelWidth { get { return (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width)); } }
		public int pixelHeight { get { return (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height)); } }
		float pixelX { get { return rect.x * (targetTexture != null ? targetTexture.width : Screen.width); } }
		float pixelY { get { return rect.y * (targetTexture != null ? targetTexture.height : Screen.height); } }

		public float aspect {
			get { return customAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { customAspect = value; }
		}

		public Matrix4x4 projectionMatrix {
			get { return customProjection ?? (orthographic
				? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
				: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane)); }
			set { customProjection = value; }
		}

		public void ResetProjectionMatrix() { customProjection = null; }

		/// <summary>
		/// Both eyes get the mono projection here, whereas Unity returns a separate projection per
		/// eye.
		/// </summary>
		public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) { return projectionMatrix; }

		// View space looks down -Z: the camera's rigid world-to-local matrix with its third row negated.
		public Matrix4x4 worldToCameraMatrix {
			get {
				if (customWorldToCamera.HasValue) return customWorldToCamera.Value;
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
			set { customWorldToCamera = value; }
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 v = worldToCameraMatrix.MultiplyPoint(position);
			Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
			float w = clip.w == 0f ? 1e-6f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 p = WorldToViewportPoint(position);
			return new Vector3(pixelX + p.x * pixelWidth, pixelY + p.y * pixelHeight, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Matrix4x4 inv = projectionMatrix.inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 near = Unproject(inv, x, y, -1f), far = Unproject(inv, x, y, 1f);
			float t = (far.z == near.z) ? 0f : (position.z + near.z) / (near.z - far.z);
			return cameraToWorldMatrix.MultiplyPoint(near + (far - near) * t);
		}

		static Vector3 Unproject(Matrix4x4 inv, float x, float y, float z) {
			Vector4 p = inv * new Vector4(x, y, z, 1f);
			return new Vector3(p.x / p.w, p.y / p.w, p.z / p.w);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(new Vector3((position.x - pixelX) / pixelWidth, (position.y - pixelY) / pixelHeight, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 end = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(origin, (end - origin).normalized);
		}

		public void CopyFrom(Camera other) {
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			rect = other.rect; depth = other.depth; cullingMask = other.cullingMask; clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
			targetTexture = other.targetTexture; hdr = other.hdr; renderingPath = other.renderingPath;
			depthTextureMode = other.depthTextureMode; useOcclusionCulling = other.useOcclusionCulling;
			customAspect = other.customAspect; customProjection = other.customProjection; customWorldToCamera = other.customWorldToCamera;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		static readonly HashSet<Renderer> rendered = new HashSet<Renderer>();

		// The player's rendering of a frame: every enabled camera by depth, then OnBecameVisible/OnBecameInvisible
		// to the renderers that came into or went out of every camera's culling mask.
		internal static void RenderAll() {
			List<Camera> cameras = new List<Camera>();
			foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) cameras.Add(c);
			cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
			rendered.Clear();
			foreach (Camera c in cameras) c.Render();
			foreach (Renderer r in FindObjectsOfType<Renderer>()) {
				bool now = rendered.Contains(r);
				if (now == r.seen) continue;
				r.seen = now;
				r.gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
			}
		}

		// Nothing is drawn: a camera rendering into a texture with a solid clear leaves its background color there.
		// The callbacks, OnPreCull, OnWillRenderObject to the renderers in the culling mask, OnPreRender, OnPostRender,
		// then the camera's OnRenderImage effects in order, each one's destination the next one's source, the last
		// one's the target texture (null: the screen).
		public void Render() {
			Camera previous = current;
			current = this;
			List<(MonoBehaviour, System.Reflection.MethodInfo)> effects = new List<(MonoBehaviour, System.Reflection.MethodInfo)>();
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
				System.Reflection.MethodInfo m = mb.isActiveAndEnabled ? mb.GetType().GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null) : null;
				if (m != null) effects.Add((mb, m));
			}
			RenderTexture image = effects.Count > 0 ? RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24) : targetTexture;
			if (image != null && clearFlags == CameraClearFlags.SolidColor && targetTexture != null) {
				Color[] clear = new Color[image.width * image.height];
				System.Array.Fill(clear, backgroundColor);
				image.WritePixels(clear, image.width, image.height);
			}
			if (onPreCull != null) onPreCull(this);
			gameObject.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
			// Any enabled renderer in the culling mask counts as rendered, with no frustum or
			// occlusion test, so it gets OnWillRenderObject and later OnBecameVisible even when
			// Unity would cull it.
			foreach (Renderer r in FindObjectsOfType<Renderer>()) {
				if (!r.enabled || (cullingMask & (1 << r.gameObject.layer)) == 0) continue;
				rendered.Add(r);
				r.gameObject.SendMessage("OnWillRenderObject", SendMessageOptions.DontRequireReceiver);
			}
			if (onPreRender != null) onPreRender(this);
			gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
			gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
			if (onPostRender != null) onPostRender(this);
			for (int i = 0; i < effects.Count; i++) {
				RenderTexture dest = i == effects.Count - 1 ? targetTexture : RenderTexture.GetTemporary(image.width, image.height, 24);
				Messages.Invoke(effects[i].Item1, effects[i].Item2, new object[] { image, dest });
				RenderTexture.ReleaseTemporary(image);
				image = dest;
			}
			current = previous;
		}

		/// <summary>
		/// The replacement shader and tag are ignored; the call renders exactly as Render does
		/// here.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag) { Render(); }

		// Nothing is drawn, so the cubemap keeps its pixels; the capture succeeds.
		public bool RenderToCubemap(Cubemap cubemap) { return cubemap != null; }

		/// <summary>
		/// The buffers are only stored: Render still draws into targetTexture or the screen, not
		/// into these buffers as Unity would.
		/// </summary>
		public void SetTargetBuffers(RenderBuffer[] colorBuffer, RenderBuffer depthBuffer) {
			targetColorBuffers = colorBuffer;
			targetDepthBuffer = depthBuffer;
		}

		/// <summary>
		/// Command buffers are kept per event and can be listed or removed, but Render never
		/// executes them, unlike Unity, which runs them at their event.
		/// </summary>
		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) {
			List<CommandBuffer> list;
			if (!commandBuffers.TryGetValue(evt, out list)) commandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) {
			List<CommandBuffer> list;
			if (commandBuffers.TryGetValue(evt, out list)) list.Remove(buffer);
		}

		public CommandBuffer[] GetCommandBuffers(CameraEvent evt) {
			List<CommandBuffer> list;
			return commandBuffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
		}
	}
}
