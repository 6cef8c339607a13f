// Engine stand-in: Input, the keys, buttons, axes and mouse the Host sets, seen frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Input keeps the keys and buttons the Host marks as held, and BeginFrame compares them with
	/// the previous frame to derive which were pressed and released this frame.
	/// </summary>
	public static class Input {
		// Host state now, and as it stood when the current frame began.
		internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		internal static readonly HashSet<string> buttonsHeld = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();

		internal static void BeginFrame() {
			keysDown = new HashSet<KeyCode>(keysHeld);
			keysDown.ExceptWith(keys);
			keysUp = new HashSet<KeyCode>(keys);
			keysUp.ExceptWith(keysHeld);
			keys = new HashSet<KeyCode>(keysHeld);
			buttonsDown = new HashSet<string>(buttonsHeld);
			buttonsDown.ExceptWith(buttons);
			buttonsUp = new HashSet<string>(buttons);
			buttonsUp.ExceptWith(buttonsHeld);
			buttons = new HashSet<string>(buttonsHeld);
		}

		internal static void Reset() {
			keysHeld.Clear();
			buttonsHeld.Clear();
			axes.Clear();
			keys.Clear(); keysDown.Clear(); keysUp.Clear();
			buttons.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
		}

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
		public static bool GetKey(string name) => GetKey(KeyFromName(name));
		public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
		public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
		public static bool GetButtonUp(string buttonName) => buttonsUp.Contains(buttonName);

		/// <summary>
		/// An axis that was never set gives 0 here, while Unity throws for an axis not set up in
		/// the Input Manager; GetButton likewise gives false where Unity throws.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		/// <summary>
		/// GetAxisRaw gives the same value as GetAxis here, with none of Unity's split between
		/// smoothed and raw input.
		/// </summary>
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);

		public static Vector3 mousePosition => Host.mousePosition;
		public static bool anyKey => keys.Count > 0 || buttons.Count > 0;
		public static bool anyKeyDown => keysDown.Count > 0 || buttonsDown.Count > 0;
		public static string[] GetJoystickNames() => new string[0];

		// Unity's key names: "a", "1", "[1]", "up", "left shift", "mouse 0", "joystick 1 button 0", ...
		static KeyCode KeyFromName(string name) {
			string n = name.Trim().ToLowerInvariant();
			switch (n) {
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left cmd": return KeyCode.LeftCommand;
				case "right cmd": return KeyCode.RightCommand;
				case "enter": return KeyCode.KeypadEnter;
				case "[+]": return KeyCode.KeypadPlus;
				case "[-]": return KeyCode.KeypadMinus;
				case "[*]": return KeyCode.KeypadMultiply;
				case "[/]": return KeyCode.KeypadDivide;
				case "[.]": return KeyCode.KeypadPeriod;
			}
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			string[] w = n.Split(' ');
			if (w.Length == 2 && w[0] == "mouse" && int.TryParse(w[1], out int m)) return KeyCode.Mouse0 + m;
			if (w.Length == 3 && w[0] == "joystick" && int.TryParse(w[2], out int b)) return KeyCode.JoystickButton0 + b;
			if (w.Length == 4 && w[0] == "joystick" && int.TryParse(w[1], out int j) && int.TryParse(w[3], out int jb)) return KeyCode.JoystickButton0 + 20 * j + jb;
			if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode key)) return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
