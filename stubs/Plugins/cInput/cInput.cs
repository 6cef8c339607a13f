// Replacement of cInput: named inputs bound to keys, mouse and joystick buttons and axes, read from UnityEngine.Input; bindings kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class cInput {
	class Action {
		public string[] keys = { "None", "None" };
		public string[] defaults = { "None", "None" };
		public bool held, wasHeld;
	}
	class Axis {
		public string neg, pos;
		public float sens = 1f;
		public bool inverted;
		public float smoothed;
	}

	const string prefsKey = "cInput_bindings";
	const float pressThreshold = 0.5f;
	static readonly string[] mouseAxes = { "Mouse Left", "Mouse Right", "Mouse Up", "Mouse Down", "Mouse Wheel Up", "Mouse Wheel Down" };

	public static bool allowDuplicates;
	public static float deadzone = 0.001f;
	public static float gravity = 3f;
	public static float sensitivity = 3f;
	public static bool scanning { get; private set; }

	static Dictionary<string, Action> actions = new Dictionary<string, Action>();
	static Dictionary<string, Axis> axes = new Dictionary<string, Axis>();
	static Dictionary<string, string[]> saved;
	static HashSet<string> forbidden = new HashSet<string>();
	static HashSet<string> reported = new HashSet<string>();
	static HashSet<string> heldScanAxes = new HashSet<string>();
	static string scanAction;
	static int scanInput, scanFrame;
	static bool scanMouseAx, scanMouseBut, scanJoyAx, scanJoyBut, scanKeyb;
	static int lastFrame = -1;
	static cInputUpdater updater;

	public static void ForbidKey(string key) {
		forbidden.Add(key);
	}

	public static void SetKBMandJOYKeys(string action, string kbmPrimary, string kbmSecondary, string joyPrimary, string joySecondary) {
		SetKey("KBM " + action, kbmPrimary, kbmSecondary);
		SetKey("JOY " + action, joyPrimary, joySecondary);
	}

	public static void SetAxisKBMandJOY(string axis, string negative, string positive) {
		SetAxis("KBM " + axis, "KBM " + negative, "KBM " + positive);
		SetAxis("JOY " + axis, "JOY " + negative, "JOY " + positive);
	}

	public static void SetAxisSensitivity(string axis, float sens) {
		Axis a = FindAxis(axis);
		if (a != null) a.sens = sens;
	}

	public static bool AxisInverted(string axis, bool inverted) {
		Axis a = FindAxis(axis);
		if (a == null) return false;
		a.inverted = inverted;
		return inverted;
	}

	public static bool GetButton(string action) {
		Refresh();
		Action a;
		if (actions.TryGetValue(action, out a)) return a.held;
		if (IsPair(action)) return GetButton("KBM " + action) || GetButton("JOY " + action);
		Report(action);
		return false;
	}

	public static bool GetButtonDown(string action) {
		Refresh();
		Action a;
		if (actions.TryGetValue(action, out a)) return a.held && !a.wasHeld;
		if (IsPair(action)) return GetButtonDown("KBM " + action) || GetButtonDown("JOY " + action);
		Report(action);
		return false;
	}

	public static bool GetButtonUp(string action) {
		Refresh();
		Action a;
		if (actions.TryGetValue(action, out a)) return !a.held && a.wasHeld;
		if (IsPair(action)) return GetButtonUp("KBM " + action) || GetButtonUp("JOY " + action);
		Report(action);
		return false;
	}

	public static bool GetKBMbutton(string action) {
		return GetButton("KBM " + action);
	}

	public static bool GetJOYbutton(string action) {
		return GetButton("JOY " + action);
	}

	public static float GetAxis(string axis) {
		return AxisValue(axis, false);
	}

	public static float GetAxisRaw(string axis) {
		return AxisValue(axis, true);
	}

	public static string GetText(string action, int input) {
		Action a;
		if (!actions.TryGetValue(action, out a) && !actions.TryGetValue("KBM " + action, out a)) {
			Report(action);
			return string.Empty;
		}
		if (input <= 0) return action;
		return a.keys[Mathf.Min(input, 2) - 1];
	}

	public static void ChangeKey(string action, int input = 1, bool mouseAx = false, bool mouseBut = true, bool joyAx = true, bool joyBut = true, bool keyb = true) {
		if (!actions.ContainsKey(action)) {
			Report(action);
			return;
		}
		EnsureUpdater();
		scanAction = action;
		scanInput = Mathf.Clamp(input, 1, 2);
		scanMouseAx = mouseAx;
		scanMouseBut = mouseBut;
		scanJoyAx = joyAx;
		scanJoyBut = joyBut;
		scanKeyb = keyb;
		scanFrame = Time.frameCount;
		heldScanAxes.Clear();
		foreach (string name in ScanAxisNames()) {
			if (ReadKey(name) > pressThreshold) heldScanAxes.Add(name);
		}
		scanning = true;
	}

	public static void ResetInputs() {
		foreach (Action a in actions.Values) {
			a.keys[0] = a.defaults[0];
			a.keys[1] = a.defaults[1];
		}
		scanning = false;
		saved = new Dictionary<string, string[]>();
		PlayerPrefs.DeleteKey(prefsKey);
		PlayerPrefs.Save();
	}

	// Called once a frame by the hidden updater and by every query; updates button states, axis smoothing and key scanning.
	internal static void Refresh() {
		EnsureUpdater();
		int frame = Time.frameCount;
		if (frame == lastFrame) return;
		lastFrame = frame;
		foreach (Action a in actions.Values) {
			a.wasHeld = a.held;
			a.held = Mathf.Max(ReadKey(a.keys[0]), ReadKey(a.keys[1])) > pressThreshold;
		}
		foreach (Axis x in axes.Values) {
			bool analog;
			float target = RawAxis(x, out analog);
			if (analog) x.smoothed = target;
			else x.smoothed = Mathf.MoveTowards(x.smoothed, target, (target != 0f ? sensitivity : gravity) * Time.deltaTime);
		}
		if (scanning && frame != scanFrame) Scan();
	}

	static void SetKey(string action, string primary, string secondary) {
		Load();
		Action a;
		if (!actions.TryGetValue(action, out a)) actions[action] = a = new Action();
		a.defaults[0] = primary;
		a.defaults[1] = secondary;
		string[] keys;
		if (!saved.TryGetValue(action, out keys)) keys = a.defaults;
		a.keys[0] = keys[0];
		a.keys[1] = keys[1];
	}

	static void SetAxis(string axis, string negative, string positive) {
		Axis a;
		if (!axes.TryGetValue(axis, out a)) axes[axis] = a = new Axis();
		a.neg = negative;
		a.pos = positive;
	}

	static Axis FindAxis(string axis) {
		Axis a;
		if (axes.TryGetValue(axis, out a)) return a;
		Report(axis);
		return null;
	}

	static bool IsPair(string name) {
		return actions.ContainsKey("KBM " + name) && actions.ContainsKey("JOY " + name);
	}

	static float AxisValue(string axis, bool raw) {
		Refresh();
		Axis a;
		if (!axes.TryGetValue(axis, out a)) {
			if (axes.ContainsKey("KBM " + axis) && axes.ContainsKey("JOY " + axis)) {
				float kbm = AxisValue("KBM " + axis, raw), joy = AxisValue("JOY " + axis, raw);
				return Mathf.Abs(kbm) >= Mathf.Abs(joy) ? kbm : joy;
			}
			Report(axis);
			return 0f;
		}
		bool analog;
		float v = raw ? RawAxis(a, out analog) : a.smoothed;
		return (a.inverted ? -v : v) * a.sens;
	}

	static float RawAxis(Axis x, out bool analog) {
		bool negAnalog, posAnalog;
		float neg = ActionValue(x.neg, out negAnalog), pos = ActionValue(x.pos, out posAnalog);
		analog = (pos > 0f && posAnalog) || (neg > 0f && negAnalog);
		if (!analog) {
			pos = pos > pressThreshold ? 1f : 0f;
			neg = neg > pressThreshold ? 1f : 0f;
		}
		return pos - neg;
	}

	static float ActionValue(string action, out bool analog) {
		analog = false;
		Action a;
		if (action == null || !actions.TryGetValue(action, out a)) return 0f;
		float v0 = ReadKey(a.keys[0]), v1 = ReadKey(a.keys[1]);
		string key = v0 >= v1 ? a.keys[0] : a.keys[1];
		analog = IsAnalog(key);
		return Mathf.Max(v0, v1);
	}

	static bool IsAnalog(string key) {
		return key.Contains(" Axis ") || Array.IndexOf(mouseAxes, key) >= 0;
	}

	// The value (0..1) of one input by its cInput name: a KeyCode name, "MouseN", a mouse direction or "Joy[N] Axis M+/-".
	static float ReadKey(string key) {
		if (string.IsNullOrEmpty(key) || key == "None") return 0f;
		if (key.StartsWith("Joy") && key.Contains(" Axis ")) {
			float v = Input.GetAxis(key.Substring(0, key.Length - 1));
			if (key.EndsWith("-")) v = -v;
			return v > deadzone ? v : 0f;
		}
		switch (key) {
			case "Mouse Left": return Mathf.Max(0f, -Input.GetAxis("Mouse X"));
			case "Mouse Right": return Mathf.Max(0f, Input.GetAxis("Mouse X"));
			case "Mouse Up": return Mathf.Max(0f, Input.GetAxis("Mouse Y"));
			case "Mouse Down": return Mathf.Max(0f, -Input.GetAxis("Mouse Y"));
			case "Mouse Wheel Up": return Mathf.Max(0f, Input.GetAxis("Mouse ScrollWheel"));
			case "Mouse Wheel Down": return Mathf.Max(0f, -Input.GetAxis("Mouse ScrollWheel"));
		}
		int button;
		if (key.StartsWith("Mouse") && int.TryParse(key.Substring(5), out button)) return Input.GetMouseButton(button) ? 1f : 0f;
		KeyCode code;
		if (Enum.TryParse(key, out code)) return Input.GetKey(code) ? 1f : 0f;
		return 0f;
	}

	static IEnumerable<string> ScanAxisNames() {
		if (scanJoyAx) {
			for (int i = 1; i <= 10; i++) {
				yield return "Joy Axis " + i + "+";
				yield return "Joy Axis " + i + "-";
			}
		}
		if (scanMouseAx) {
			foreach (string m in mouseAxes) yield return m;
		}
	}

	static void Scan() {
		string found = null;
		foreach (KeyCode code in Enum.GetValues(typeof(KeyCode))) {
			string name = code.ToString();
			bool mouse = name.StartsWith("Mouse"), joy = name.StartsWith("Joystick");
			if (mouse || !(joy ? scanJoyBut : scanKeyb) || forbidden.Contains(name)) continue;
			if (Input.GetKeyDown(code)) {
				found = name;
				break;
			}
		}
		if (found == null && scanMouseBut) {
			for (int i = 0; i < 7 && found == null; i++) {
				if (Input.GetMouseButtonDown(i) && !forbidden.Contains("Mouse" + i)) found = "Mouse" + i;
			}
		}
		if (found == null) {
			foreach (string name in ScanAxisNames()) {
				bool pressed = ReadKey(name) > pressThreshold;
				if (!pressed) heldScanAxes.Remove(name);
				else if (!heldScanAxes.Contains(name) && !forbidden.Contains(name)) {
					found = name;
					break;
				}
			}
		}
		if (found == null) return;
		if (!allowDuplicates) {
			foreach (Action other in actions.Values) {
				for (int i = 0; i < 2; i++) {
					if (other.keys[i] == found) other.keys[i] = "None";
				}
			}
		}
		actions[scanAction].keys[scanInput - 1] = found;
		scanning = false;
		Save();
	}

	static void Load() {
		if (saved != null) return;
		saved = new Dictionary<string, string[]>();
		foreach (string line in PlayerPrefs.GetString(prefsKey, string.Empty).Split('\n')) {
			string[] parts = line.Split('\t');
			if (parts.Length == 3) saved[parts[0]] = new[] { parts[1], parts[2] };
		}
	}

	static void Save() {
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, Action> pair in actions) {
			saved[pair.Key] = new[] { pair.Value.keys[0], pair.Value.keys[1] };
			sb.Append(pair.Key).Append('\t').Append(pair.Value.keys[0]).Append('\t').Append(pair.Value.keys[1]).Append('\n');
		}
		PlayerPrefs.SetString(prefsKey, sb.ToString());
		PlayerPrefs.Save();
	}

	static void Report(string name) {
		if (reported.Add(name)) Debug.LogError("cInput: couldn't find an input named " + name + ". Is it set up in the defaults?");
	}

	static void EnsureUpdater() {
		if (updater != null) return;
		GameObject go = new GameObject("cInput");
		go.hideFlags = HideFlags.HideAndDontSave;
		UnityEngine.Object.DontDestroyOnLoad(go);
		updater = go.AddComponent<cInputUpdater>();
	}
}

// The hidden object that runs cInput's per-frame update.
class cInputUpdater : MonoBehaviour {
	void Update() {
		cInput.Refresh();
	}
}
