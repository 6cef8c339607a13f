// The crosshair: shows, for the frame, the plain crosshair or the hand icon that the interactions ask for.
using UnityEngine;

[DefaultExecutionOrder(100)] // after the player and the interactions, which ask for the icon in their LateUpdate
public class Crosshair : MonoBehaviour {

	// none, undefined, defaultCrosshair and normal are the one "no icon override" value the interactions test for.
	public enum HandIconType { none, dot, handOpen, handClosed, handOpenQuest, fingerOpen, fingerClosed, dragOpen, dragClosed, inventoryYes, inventoryNo, place, stick, punch, kick, empty, undefined = none, defaultCrosshair = none, normal = none }

	public static bool aimAssist = true;
	public static Texture lastUsedIcon;

	static Crosshair current;
	static HandIconType iconType = HandIconType.none;
	static int showLevel = -1;
	static bool hideThisFrame;

	public Texture[] icons; // indexed by HandIconType; icons[0] is the plain crosshair
	public Renderer iconRenderer;
	public float fadeSpeed = 8f;
	float alpha;

	// level 0 shows the plain crosshair, 1 the icon set by SetHandIconType; the highest asked this frame wins.
	public static void ShouldShowThisFrame(int level = 1) {
		showLevel = Mathf.Max(showLevel, level);
	}

	public static void HideCrosshairThisFrame() {
		hideThisFrame = true;
	}

	public static void SetHandIconType(HandIconType type) {
		iconType = type;
	}

	public static Texture GetTextureFromIconType(HandIconType type) {
		if (current == null || current.icons == null || (int)type >= current.icons.Length) return null;
		return current.icons[(int)type];
	}

	void Awake() {
		current = this;
	}

	void LateUpdate() {
		HandIconType shown = showLevel >= 1 ? iconType : HandIconType.none;
		bool show = showLevel >= 0 && !hideThisFrame && shown != HandIconType.empty;
		Texture tex = GetTextureFromIconType(shown);
		if (show && shown != HandIconType.none && tex != null) lastUsedIcon = tex;
		alpha = Mathf.MoveTowards(alpha, show ? 1f : 0f, fadeSpeed * Time.deltaTime);
		if (iconRenderer != null) {
			iconRenderer.enabled = alpha > 0;
			if (show && tex != null) iconRenderer.material.mainTexture = tex;
			Color c = iconRenderer.material.color;
			c.a = alpha;
			iconRenderer.material.color = c;
		}
		showLevel = -1;
		hideThisFrame = false;
	}
}
