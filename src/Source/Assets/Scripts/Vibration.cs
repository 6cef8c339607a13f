// Rumble on the gamepad (XInput) and the VR hand controllers, for a time, a stronger priority overriding a weaker one.
using UnityEngine;
using XInputDotNetPure;

public class Vibration : Singleton<Vibration> {

	bool vibrationEnabled = true;
	float left, right, endTime;
	int currentPriority;
	bool padRumbling;

	public void SetVibration(bool on) {
		vibrationEnabled = on;
		if (!on) Stop();
	}

	public bool IsVibrating() {
		return Time.time < endTime;
	}

	public void Vibrate(float leftMotor, float rightMotor, float time = 0.1f, int priority = 0) {
		// Requests are dropped when vibration is off, or when a stronger one is still running. An
		// equal priority replaces the current one, and any priority replaces an expired one.
		if (!vibrationEnabled || (IsVibrating() && priority < currentPriority)) return;
		left = Mathf.Clamp01(leftMotor);
		right = Mathf.Clamp01(rightMotor);
		endTime = Time.time + time;
		currentPriority = priority;
		if (HandControls.instance != null && HandControls.instance.enabled) {
			// Hand 0 gets the left motor strength and hand 1 the right.
			HandControls.instance.Vibrate(0, left, time);
			HandControls.instance.Vibrate(1, right, time);
		}
	}

	void Update() {
		if (IsVibrating()) {
			// The pad is resent its strengths every frame until endTime.
			GamePad.SetVibration(PlayerIndex.One, left, right);
			padRumbling = true;
		} else if (padRumbling) {
			// padRumbling ensures the zeroing Stop runs only once after a rumble, not every idle
			// frame.
			Stop();
		}
	}

	void Stop() {
		endTime = 0;
		currentPriority = 0;
		padRumbling = false;
		GamePad.SetVibration(PlayerIndex.One, 0, 0);
	}

	void OnDisable() {
		Stop();
	}
}
