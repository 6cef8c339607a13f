// On the screen camera: a UI camera drawing the UI layer over its image; SetCamerasEnabled turns the world view off or on, leaving the UI.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UIBlit : MonoBehaviour {
	private Camera uiCamera;

	void Start() {
		Camera cam = GetComponent<Camera>();
		int uiMask = 1 << LayerMask.NameToLayer("UI");
		GameObject go = new GameObject("UI Camera");
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		uiCamera = go.AddComponent<Camera>();
		uiCamera.CopyFrom(cam);
		uiCamera.cullingMask = uiMask;
		uiCamera.clearFlags = CameraClearFlags.Depth;
		uiCamera.depth = cam.depth + 1f;
		cam.cullingMask &= ~uiMask;
	}

	public Camera GetUICamera() {
		return uiCamera;
	}

	public void SetCamerasEnabled(bool enabled) {
		GetComponent<Camera>().enabled = enabled;
	}
}
