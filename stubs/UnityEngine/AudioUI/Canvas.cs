// Engine stand-in: Canvas, CanvasGroup and CanvasRenderer, holding their settings (nothing is drawn).
namespace UnityEngine {
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour {
		public Camera worldCamera;
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public int sortingOrder;
		public float planeDistance = 100f;
		public float scaleFactor = 1f;
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public sealed class CanvasRenderer : Component {
		Color color = new Color(1f, 1f, 1f, 1f);

		public Color GetColor() {
			return color;
		}

		public void SetColor(Color color) {
			this.color = color;
		}

		public float GetAlpha() {
			return color.a;
		}

		public void SetAlpha(float alpha) {
			color.a = alpha;
		}
	}
}
