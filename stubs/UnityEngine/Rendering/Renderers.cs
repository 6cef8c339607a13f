// Engine stand-in: Renderer and its kinds (mesh, skinned, line, sprite), MeshFilter and Sprite, holding what is set on them.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		Material[] shared = new Material[0];
		bool[] instanced = new bool[0];
		MaterialPropertyBlock propertyBlock;
		internal bool seen;

		/// <summary>
		/// Answers from the enabled and active state only, whereas Unity's isVisible is true only
		/// while some camera actually renders the object.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set {
				Material[] m = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone();
				m[0] = value;
				sharedMaterials = m;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = new bool[shared.Length]; }
		}

		// Like Unity, the first get gives the renderer its own copy of the material.
		public Material material {
			get {
				if (shared.Length == 0) sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
				Instance(0);
				return shared[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials {
			get { for (int i = 0; i < shared.Length; i++) Instance(i); return (Material[])shared.Clone(); }
			set { sharedMaterials = value; }
		}

		// Arrays are replaced, never written in place: a clone made by Instantiate shares them.
		void Instance(int i) {
			if (instanced[i] || shared[i] == null) return;
			Material[] m = (Material[])shared.Clone();
			bool[] done = (bool[])instanced.Clone();
			m[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
			done[i] = true;
			shared = m;
			instanced = done;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { propertyBlock = properties == null ? null : properties.Copy(); }

		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(propertyBlock); }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

		public void SetBlendShapeWeight(int index, float value) { blendShapeWeights[index] = value; }
		public float GetBlendShapeWeight(int index) { float w; return blendShapeWeights.TryGetValue(index, out w) ? w : 0f; }

		public void BakeMesh(Mesh mesh) {
			if (mesh == null) return;
			// Copies the shared mesh as stored and ignores blend shape weights and bone poses,
			// whereas Unity bakes the current skinned pose into the mesh.
			if (sharedMesh == null) mesh.Clear(); else mesh.CopyFrom(sharedMesh);
		}
	}

	public class LineRenderer : Renderer {
		public float startWidth = 1f, endWidth = 1f;
		Vector3[] positions = new Vector3[0];

		public int positionCount {
			get { return positions.Length; }
			set { System.Array.Resize(ref positions, value); }
		}

		public void SetVertexCount(int count) { positionCount = count; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) { return positions[index]; }
		public void SetPositions(Vector3[] newPositions) {
			int n = System.Math.Min(newPositions.Length, positions.Length);
			System.Array.Copy(newPositions, positions, n);
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		/// <summary>
		/// The pivot argument is dropped here, so there is no pivot to read back, whereas Unity
		/// keeps it on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class MeshFilter : Component {
		Mesh shared;
		bool instanced;

		public Mesh sharedMesh {
			get { return shared; }
			set { shared = value; instanced = false; }
		}

		// Like Unity, the first get gives the filter its own copy of the mesh.
		public Mesh mesh {
			get {
				if (shared == null) shared = new Mesh();
				else if (!instanced) {
					Mesh copy = new Mesh { name = shared.name + " Instance" };
					copy.CopyFrom(shared);
					shared = copy;
				}
				instanced = true;
				return shared;
			}
			set { sharedMesh = value; }
		}
	}
}
