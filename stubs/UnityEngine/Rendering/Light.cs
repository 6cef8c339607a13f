// Engine stand-in: Light, ReflectionProbe, TextMesh and Font, holding what is set on them.
namespace UnityEngine {
	public class Light : Behaviour {
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
	}

	public class ReflectionProbe : Behaviour {
		public Texture texture { get; private set; }
		int renders;

		// Nothing is drawn, so a render is finished as soon as it starts.
		public int RenderProbe() { return ++renders; }
		public bool IsFinishedRendering(int renderId) { return true; }
	}

	public class Font : Object { }

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component {
		public string text = "";
		public Font font;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public float characterSize = 1f;
	}
}
