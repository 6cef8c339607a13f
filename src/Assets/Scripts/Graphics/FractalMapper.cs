/*
 * Camera post-effect that renders through a per-instance copy of the assigned material, or through
 * a new material built from the given shader or one found by name. Before blitting, it publishes
 * inverse view-projection matrices for the camera and its right eye as global shader values.
 */
using UnityEngine;

public class FractalMapper : MonoBehaviour {
  public Shader fmShader;
  public Material material;
  Camera cam;

  void Awake() {
    if (material != null) {
      material = MaterialManager.instance.GetMaterialInstance(material);
    }
    if (material == null) {
      if (fmShader == null) {
        fmShader = Shader.Find("Custom/Post Process/Fractal Mapper");
      }
      Debug.Log("fmShader = " + fmShader);
      if (fmShader != null) {
        material = new Material(fmShader);
      }
    }
  }

  void OnRenderImage(RenderTexture src, RenderTexture dest) {
    if (material == null) {
      Graphics.Blit(src, dest);
      return;
    }

    if (cam == null) {
      cam = GetComponent<Camera>();
    }

    {
      var VP = (cam.projectionMatrix * cam.worldToCameraMatrix);
      var VP_INV = VP.inverse;
      Shader.SetGlobalMatrix("_VP_INV", VP_INV);
    }
    {
      // The right-eye matrix pairs that eye's projection with the camera's single world-to-camera
      // matrix.
      var VP = (cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right) * cam.worldToCameraMatrix);
      var VP_INV = VP.inverse;
      Shader.SetGlobalMatrix("_VP_INV_R", VP_INV);
    }

    Graphics.Blit(src, dest, material);
  }
}
