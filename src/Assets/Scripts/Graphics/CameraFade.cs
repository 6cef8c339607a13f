/*
 * Fades the camera image from startColor to endColor with a full-screen shader pass, starting
 * after an optional delay. Start builds the material and launches the Animate coroutine, which
 * updates the shader colour every frame while OnRenderImage blits through the material. When the
 * fade ends, the material and this component or its whole GameObject may be destroyed.
 */
using UnityEngine;
using System.Collections;

public class CameraFade : MonoBehaviour {
  Material material;
  public Color startColor;
  public Color endColor;
  public float initialDelay;
  public float duration;

  public bool autoDestroy = true;
  public bool destroyCameraGoAsWell = true;

  void Start() {
    if (material == null) {
      var shader = Shader.Find("Custom/Camera/Fade");
      if (shader != null) {
        material = new Material(shader);
      }
    }
    StartCoroutine(Animate());
  }

  IEnumerator Animate() {
    // Apply the start colour before any delay so the first frames already show it.
    SetColor(startColor);
    if (initialDelay > 0) {
      yield return new WaitForSeconds(initialDelay);
    }
    // t counts elapsed seconds, so t / duration runs from 0 up to just under 1. If duration is
    // zero or less, the loop is skipped.
    for (float t = 0.0f; t < duration; t += Time.deltaTime) {
      var color = Color.Lerp(startColor, endColor, t / duration);
      SetColor(color);

      yield return null;
    }
    // Set the exact end colour, because the loop stops before t / duration reaches 1.
    SetColor(endColor);

    if (autoDestroy) {
      if (material != null) {
        Destroy(material);
      }

      if (destroyCameraGoAsWell) {
        Destroy(gameObject);
      } else {
        Destroy(this);
      }
    }
  }

  /// <summary>
  /// Every rendered frame passes through the fade material.
  /// </summary>
  void OnRenderImage(RenderTexture src, RenderTexture dest) {
    Graphics.Blit(src, dest, material);
  }

  void SetColor(Color c) {
    if (material == null) return;
    material.SetColor("_Color", c);
  }
}
