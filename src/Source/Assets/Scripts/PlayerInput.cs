// The player's actions read from cInput's named inputs (see cInputInitializer); a hand (0 left, 1 right) reads its VR controller.
using UnityEngine;

public class PlayerInput : Singleton<PlayerInput> {

	/// <summary>
	/// A negative hand, including the default of -1, reads cInput. A hand of 0 or more uses the VR
	/// controller only while a HandControls instance exists; otherwise it also falls back to
	/// cInput.
	/// </summary>
	static bool UseHand(int hand) {
		return hand >= 0 && HandControls.instance != null;
	}

	public float GetHorizontal() { return cInput.GetAxis("Horizontal"); }
	public float GetVertical() { return cInput.GetAxis("Vertical"); }
	public float GetLeftStickX() { return cInput.GetAxis("Left Stick X"); }
	public float GetLeftStickY() { return cInput.GetAxis("Left Stick Y"); }
	public float GetRightStickX() { return cInput.GetAxis("Right Stick X"); }

	public bool GetInteract(int hand = -1) {
		// For a hand, Interact maps to the controller's grab (held, down and up), and Use maps to
		// its action button.
		return UseHand(hand) ? HandControls.instance.GetGrab(hand) : cInput.GetButton("Interact");
	}

	public bool GetInteractDown(int hand = -1) {
		return UseHand(hand) ? HandControls.instance.GetGrabDown(hand) : cInput.GetButtonDown("Interact");
	}

	public bool GetInteractUp(int hand = -1) {
		return UseHand(hand) ? HandControls.instance.GetGrabUp(hand) : cInput.GetButtonUp("Interact");
	}

	public bool GetUseDown(int hand = -1) {
		return UseHand(hand) ? HandControls.instance.GetActionDown(hand) : cInput.GetButtonDown("Use");
	}

	/// <summary>
	/// These actions take no hand and always read cInput's named buttons, whether or not VR
	/// controllers exist.
	/// </summary>
	public bool GetRotate() { return cInput.GetButton("Rotate"); }
	public bool GetFlashlightDown() { return cInput.GetButtonDown("Flashlight"); }
	public bool GetCrouch() { return cInput.GetButton("Crouch"); }
	public bool GetCrouchDown() { return cInput.GetButtonDown("Crouch"); }
	public bool GetRun() { return cInput.GetButton("Run"); }
	public bool GetJumpDown() { return cInput.GetButtonDown("Jump"); }
	public bool GetZoom() { return cInput.GetButton("Zoom"); }
	public bool GetZoomDown() { return cInput.GetButtonDown("Zoom"); }
	public bool GetInventoryDown() { return cInput.GetButtonDown("Inventory"); }
	public bool GetLocalizeDown() { return cInput.GetButtonDown("Localize"); }
	/// <summary>
	/// "Reset Tracking" is read the same way as the other buttons, so it needs a binding of that
	/// name in cInput.
	/// </summary>
	public bool GetResetTrackingDown() { return cInput.GetButtonDown("Reset Tracking"); }

	// How far the teleport input is held, 0..1.
	public float GetTeleport() {
		// Although the result is described as 0..1, only the two ends ever come back: 1 while
		// Teleport is held, 0 otherwise.
		return cInput.GetButton("Teleport") ? 1f : 0f;
	}
}
