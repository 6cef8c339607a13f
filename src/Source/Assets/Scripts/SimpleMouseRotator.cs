// Turns its transform from the mouse and the right stick (pitch on x, yaw on y, within rotationRange), smoothed or direct.
using UnityEngine;

public class SimpleMouseRotator : MonoBehaviour {

	public Vector2 rotationRange = new Vector2(170f, 999f); // degrees; 360 or more turns freely
	public float rotationSpeed = 2f;   // degrees per unit of mouse movement
	public float stickSpeed = 150f;    // degrees per second at full stick
	public float dampingTime = 0.05f;
	public bool smooth = true;
	public bool isStickAcceleration;
	public bool dontSmoothInVR = true;
	public bool ignoreInput;
	public bool ignoreX;

	Quaternion originalRotation;
	bool inited;
	Vector2 targetAngles, followAngles;
	float stickHeldTime, turnAngles;

	void Awake() {
		Init();
	}

	void Init() {
		if (inited) return;
		originalRotation = transform.localRotation;
		inited = true;
	}

	void Update() {
		Player player = Player.instance;
		if (!ignoreInput) {
			float mouseX = Input.GetAxis("Mouse X") * (player != null ? player.mouseXmultiplier : 1f);
			float mouseY = Input.GetAxis("Mouse Y") * (player != null ? player.mouseYmultiplier : 1f);
			float stickX = StickValue(cInput.GetAxis("Right Stick X")) * (player != null ? player.gamepadXmultiplier : 1f);
			float stickY = StickValue(cInput.GetAxis("Right Stick Y")) * (player != null ? player.gamepadYmultiplier : 1f);
			stickHeldTime = stickX != 0 || stickY != 0 ? stickHeldTime + Time.deltaTime : 0;
			float stickScale = stickSpeed * Time.deltaTime * (isStickAcceleration ? Mathf.Lerp(0.3f, 1.5f, Mathf.Clamp01(stickHeldTime)) : 1f);
			if (!ignoreX) targetAngles.y += mouseX * rotationSpeed + stickX * stickScale;
			targetAngles.x += mouseY * rotationSpeed + stickY * stickScale;
		}
		ClampTargets();

		float prevYaw = followAngles.y;
		bool vr = player != null && player.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA;
		if (smooth && !(vr && dontSmoothInVR)) {
			followAngles += (targetAngles - followAngles) * Mathf.Clamp01(Time.deltaTime / dampingTime);
		} else {
			followAngles = targetAngles;
		}
		turnAngles = Mathf.Abs(followAngles.y - prevYaw);
		Apply();
	}

	float StickValue(float v) {
		AnimationCurve curve = Player.instance != null ? Player.instance.gamepadStickCurve : null;
		if (curve == null || curve.keys.Length == 0) return v;
		return Mathf.Sign(v) * curve.Evaluate(Mathf.Abs(v));
	}

	void ClampTargets() {
		if (rotationRange.y >= 360f) {
			float wrap = -360f * Mathf.Floor((targetAngles.y + 180f) / 360f);
			targetAngles.y += wrap;
			followAngles.y += wrap;
		} else {
			targetAngles.y = Mathf.Clamp(targetAngles.y, -rotationRange.y * 0.5f, rotationRange.y * 0.5f);
		}
		targetAngles.x = Mathf.Clamp(targetAngles.x, -rotationRange.x * 0.5f, rotationRange.x * 0.5f);
	}

	void Apply() {
		transform.localRotation = originalRotation * Quaternion.Euler(-followAngles.x, followAngles.y, 0);
	}

	// The yaw, in degrees, turned in the last frame.
	public float GetTurnAngles() {
		return turnAngles;
	}

	// Adds pitch (x) and yaw (y) at once.
	public void AddRotation(Vector3 eulers) {
		Vector2 add = new Vector2(eulers.x, eulers.y);
		Init();
		targetAngles += add;
		ClampTargets();
		followAngles = targetAngles;
		Apply();
	}

	// Turns at once to look along a world direction, as far as rotationRange allows.
	public void SetLookDir(Vector3 dir) {
		if (dir == Vector3.zero) return;
		Init();
		Quaternion parentRotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
		Vector3 local = Quaternion.Inverse(parentRotation * originalRotation) * dir.normalized;
		targetAngles.y = Mathf.Atan2(local.x, local.z) / Mathf.Deg2Rad;
		targetAngles.x = Mathf.Atan2(local.y, Mathf.Sqrt(local.x * local.x + local.z * local.z)) / Mathf.Deg2Rad;
		ClampTargets();
		followAngles = targetAngles;
		Apply();
	}
}
