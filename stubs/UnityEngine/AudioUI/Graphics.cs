// Engine stand-in: UI graphics (Graphic, Image, RawImage, Text) and effects (Shadow, Outline), holding what is set on them.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour {
		Color m_Color = new Color(1f, 1f, 1f, 1f);

		public virtual Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;

		public CanvasRenderer canvasRenderer {
			get {
				CanvasRenderer r = GetComponent<CanvasRenderer>();
				return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}

		/// <summary>
		/// Empty here, so nothing is rebuilt; Unity marks the graphic for layout, vertex and
		/// material rebuilding.
		/// </summary>
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }

		/// <summary>
		/// Sets the alpha at once, ignoring duration and ignoreTimeScale; Unity fades it over the
		/// duration.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
			canvasRenderer.SetAlpha(alpha);
		}

		/// <summary>
		/// Applied at once here, with no fade over the duration as in Unity.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
			if (!useAlpha) targetColor.a = canvasRenderer.GetAlpha();
			canvasRenderer.SetColor(targetColor);
		}
	}

	public abstract class MaskableGraphic : Graphic {
		public bool maskable { get; set; } = true;
	}

	public class Image : MaskableGraphic {
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		float m_FillAmount = 1f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public bool preserveAspect { get; set; }

		public Sprite overrideSprite {
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = Math.Clamp(value, 0f, 1f); }
		}
	}

	public class RawImage : MaskableGraphic {
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class Text : MaskableGraphic {
		string m_Text = "";

		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

		// Estimates: a character is half the font size wide, a line is the font size high.
		public virtual float preferredWidth {
			get {
				int longest = 0;
				foreach (string line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * fontSize * 0.5f;
			}
		}

		public virtual float preferredHeight {
			get {
				if (m_Text.Length == 0) return 0f;
				RectTransform rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0f;
				int lines = 0;
				foreach (string line in m_Text.Split('\n')) {
					float w = line.Length * fontSize * 0.5f;
					lines += horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1;
				}
				return lines * fontSize;
			}
		}
	}

	public class Shadow : UIBehaviour {
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow { }
}
