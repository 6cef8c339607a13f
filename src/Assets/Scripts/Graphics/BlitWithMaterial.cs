/*
 * Camera post-effect, also run in the editor, that publishes the inverse view-projection matrix
 * and its right-eye version as global shader values, then applies blitMaterial numPasses times.
 * Multiple passes ping-pong between the source and a single temporary texture.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
[ExecuteInEditMode]
public class BlitWithMaterial : MonoBehaviour {
  public Material blitMaterial;
  [Range (0, 64)]
  public int numPasses = 1;
  Camera cam;

  void OnRenderImage(RenderTexture src, RenderTexture dest) {
    if (blitMaterial == null) {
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
      var VP = (cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right) * cam.worldToCameraMatrix);
      var VP_INV = VP.inverse;
      Shader.SetGlobalMatrix("_VP_INV_R", VP_INV);
    }

    if (numPasses == 0) {
      Graphics.Blit(src, dest);
    } else if (numPasses == 1) {
      Graphics.Blit(src, dest, blitMaterial);
    } else {
      var src2 = src;
      var tempTexture = RenderTexture.GetTemporary(src.width, src.height, src.depth, src.format);
      var dest2 = tempTexture;

      // Example: three passes run src→temp, then temp→src, then the final src→dest, so the source
      // texture is overwritten by an intermediate pass.
      for (int i = 0; i < numPasses - 1; i++) {
        Graphics.Blit(src2, dest2, blitMaterial);
        var temp = src2;
        src2 = dest2;
        dest2 = temp;
      }
      Graphics.Blit(src2, dest, blitMaterial);
      RenderTexture.ReleaseTemporary(tempTexture);
    }
  }
}
