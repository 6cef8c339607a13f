/*
 * Before each camera renders, moves this object to the viewport point in alignment (0–1 per axis)
 * at its own z. If VR alignment is disabled and either rig is active, it returns the object to
 * where it was at first render instead, and it can shrink its scale to fit the camera's aspect.
 */
using UnityEngine;

public class AlignToFrustum : MonoBehaviour {
  public Vector2 alignment;
  public bool disableAlign;
  public bool disableAlignForVr;
  public bool scaleHorizontally;

  Vector3? originalPosition;
  Vector3 originalScale;
  public GameObject ovrRig;
  public GameObject steamVRRig;

  void Awake() {
    originalScale = transform.localScale;
  }

  void OnEnable() {
    Camera.onPreRender += PositionObject;
  }

  void OnDisable() {
    Camera.onPreRender -= PositionObject;
  }

  void PositionObject(Camera cam) {
    if (cam == null) return;
    if (!originalPosition.HasValue) originalPosition = transform.position;
    if (!disableAlign && disableAlignForVr && (steamVRRig.activeSelf || ovrRig.activeSelf)) {
      Debug.Log("!");
      transform.position = originalPosition.Value;
    } else if (!disableAlign) {
      Debug.Log("!!");
      Vector3 v = cam.ViewportToWorldPoint(new Vector3(alignment.x, alignment.y, transform.position.z));
      v.z = transform.position.z;
      transform.position = v;
    }

    if (scaleHorizontally) {
      var ratioObjectHW = originalScale.x / originalScale.y;
      var ratioCameraHW = (float)cam.pixelWidth / cam.pixelHeight;

      // Example: a 2×1 scale gives ratio 2 and a 1920×1080 camera gives 1.78, so the scale becomes
      // 0.89 of the original; wider cameras clamp to 1 and never enlarge it.
      transform.localScale = Mathf.Clamp01(ratioCameraHW / ratioObjectHW) * originalScale;
    }
  }
}
