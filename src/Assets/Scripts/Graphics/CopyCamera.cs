using UnityEngine;

[RequireComponent (typeof(Camera))]
public class CopyCamera : MonoBehaviour {
  public Camera sourceCamera;
  Camera currentCamera;

  void Start() {
    // The source camera must be assigned, otherwise destroy
    // this component and return.
    currentCamera = GetComponent<Camera>();
    if (sourceCamera == null || currentCamera == null) {
      Destroy(this);
      return;
    }
  }

  // Make sure camera parameters are set correctly
  void LateUpdate() {
    currentCamera.fieldOfView = sourceCamera.fieldOfView;
  }
}
