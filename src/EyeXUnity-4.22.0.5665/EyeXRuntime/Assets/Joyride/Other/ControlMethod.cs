// Which controller the player used last, keyboard and mouse or a gamepad, read from cInput's named inputs.
using UnityEngine;

/// <summary>
/// A single shared instance tracks the input device, and its Update refreshes the value every
/// frame.
/// </summary>
public class ControlMethod : Singleton<ControlMethod> {

	public enum Controller { KEYBOARD_MOUSE, JOYPAD }

	static readonly string[] inputs = { "Forwards", "Backwards", "Left", "Right", "LookUp", "LookDown", "TurnLeft", "TurnRight", "Interact", "Use", "Rotate", "Flashlight", "Crouch", "Run", "Jump", "Zoom", "Inventory", "Localize", "Teleport" };

	public Controller lastControllerUsed = Controller.KEYBOARD_MOUSE;

	void Update() {
		UpdateLastInput();
	}

	public void UpdateLastInput() {
		// Any mouse movement decides the result before any button is checked, so moving the mouse
		// while holding a pad button counts as keyboard and mouse.
		if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0) {
			lastControllerUsed = Controller.KEYBOARD_MOUSE;
			return;
		}
		// Inputs are checked in array order, and the first one pressed decides. For each name the
		// pad is checked before the keyboard, so holding Jump on both counts as JOYPAD. If nothing
		// is pressed, the last value is kept.
		foreach (string name in inputs) {
			if (cInput.GetJOYbutton(name)) {
				lastControllerUsed = Controller.JOYPAD;
				return;
			}
			if (cInput.GetKBMbutton(name)) {
				lastControllerUsed = Controller.KEYBOARD_MOUSE;
				return;
			}
		}
	}
}
