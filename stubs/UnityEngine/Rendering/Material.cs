// Engine stand-in: Material, MaterialPropertyBlock and Shader, holding the properties, keywords and globals set on them.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		public Shader shader;
		public int renderQueue = -1;
		Dictionary<string, object> props = new Dictionary<string, object>();
		Dictionary<string, string> tags = new Dictionary<string, string>();
		HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}

		internal override Object CloneObject() { return new Material(this); }

		public void CopyPropertiesFromMaterial(Material source) {
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
			tags = new Dictionary<string, string>(source.tags);
			keywords = new HashSet<string>(source.keywords);
		}

		T Get<T>(string name, T fallback) { object v; return props.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is int ? (int)v : Get(name, 0f); }
		public void SetInt(string name, int value) { props[name] = value; }
		public int GetInt(string name) { object v; return props.TryGetValue(name, out v) && v is float ? (int)(float)v : Get(name, 0); }
		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f)); }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public Vector4 GetVector(string name) { return Get(name, new Vector4(0f, 0f, 0f, 0f)); }
		public void SetMatrix(string name, Matrix4x4 value) { props[name] = value; }
		public Matrix4x4 GetMatrix(string name) { return Get(name, new Matrix4x4()); }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetBuffer(string name, ComputeBuffer value) { props[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", new Vector2(0f, 0f)); }
		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", new Vector2(1f, 1f)); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		public void SetOverrideTag(string tag, string value) { tags[tag] = value; }
		/// <summary>
		/// searchFallbacks is ignored in this stub, and only tags set with SetOverrideTag are
		/// found, while Unity also reads the shader's own tags.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks) { string v; return tags.TryGetValue(tag, out v) ? v : ""; }

		/// <summary>
		/// Any pass index is accepted here and nothing is set up for drawing, unlike Unity, which
		/// applies the pass and can report false when it should not render.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	public class MaterialPropertyBlock {
		Dictionary<string, object> props = new Dictionary<string, object>();

		public void Clear() { props.Clear(); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name) { object v; return props.TryGetValue(name, out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f); }
		public void SetMatrix(string name, Matrix4x4 value) { props[name] = value; }
		public bool isEmpty { get { return props.Count == 0; } }

		internal MaterialPropertyBlock Copy() { MaterialPropertyBlock b = new MaterialPropertyBlock(); b.CopyFrom(this); return b; }
		internal void CopyFrom(MaterialPropertyBlock source) { props = source == null ? new Dictionary<string, object>() : new Dictionary<string, object>(source.props); }
	}

	// The stand-in renders nothing, so it has every shader: Find never answers null.
	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();

		static Shader() { Host.Resetting += () => { globals.Clear(); globalKeywords.Clear(); }; }

		Shader() { }

		/// <summary>
		/// Fixed at true in this stub, unlike Unity, where support depends on the graphics
		/// hardware.
		/// </summary>
		public bool isSupported { get { return true; } }

		public static Shader Find(string name) {
			Shader s;
			if (!shaders.TryGetValue(name, out s) || s == null) shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
		public static float GetGlobalFloat(string name) { object v; return globals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[name] = value; }
		public static Matrix4x4 GetGlobalMatrix(string name) { object v; return globals.TryGetValue(name, out v) && v is Matrix4x4 ? (Matrix4x4)v : new Matrix4x4(); }
		public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
		public static Texture GetGlobalTexture(string name) { object v; return globals.TryGetValue(name, out v) ? v as Texture : null; }
		public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }
	}
}
