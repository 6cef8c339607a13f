// Subtitles: shows a term's translated text for the length of its voice-over, while the player is near its source.
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class Subtitles : MonoBehaviour {

	public static bool displaySubtitles = true;
	public bool hideTemporarily;

	Text text;
	float startTime, length;
	bool showing;
	Vector3 source;
	float visibilityDistance = float.PositiveInfinity;

	void Awake() {
		text = GetComponentInChildren<Text>();
		Clear();
	}

	public void DisplaySubtitle(string term, float time) {
		string line = LocalizationManager.GetTermTranslation(term);
		if (string.IsNullOrEmpty(line)) {
			Clear();
			return;
		}
		if (text != null) text.text = line;
		startTime = Time.time;
		length = time;
		showing = true;
		visibilityDistance = float.PositiveInfinity;
		Update();
	}

	// Moves to a playback position of the current voice-over, in seconds.
	public void SetPos(float t) {
		startTime = Time.time - t;
	}

	public void SetVisibilityDistance(Vector3 sourcePos, float distance) {
		source = sourcePos;
		visibilityDistance = distance;
	}

	public void Clear() {
		showing = false;
		visibilityDistance = float.PositiveInfinity;
		if (text != null) {
			text.text = string.Empty;
			text.enabled = false;
		}
	}

	void Update() {
		if (!showing) return;
		if (Time.time - startTime > length) {
			Clear();
			return;
		}
		bool near = Player.instance == null || Vector3.Distance(Player.instance.transform.position, source) <= visibilityDistance;
		if (text != null) text.enabled = displaySubtitles && !hideTemporarily && near;
	}
}
