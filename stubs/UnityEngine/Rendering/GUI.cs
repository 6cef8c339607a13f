// Engine stand-in: immediate-mode GUI; nothing is drawn, the calls answer what Unity answers when nothing is clicked.
namespace UnityEngine {
	public static class GUI {
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static GUISkin skin = new GUISkin();

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DragWindow(Rect position) { }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) {
			func(id);
			return clientRect;
		}
	}

	public class GUIStyleState {
		public Color textColor = Color.black;
	}

	public class GUIStyle {
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
		/// <summary>
		/// Copies only the alignment and the normal text color, whereas Unity's copy constructor
		/// copies every setting of the style.
		/// </summary>
		public GUIStyle(GUIStyle other) {
			alignment = other.alignment;
			normal = new GUIStyleState { textColor = other.normal.textColor };
		}
	}

	public class GUISkin : Object {
		public GUIStyle label = new GUIStyle();
	}
}
