/*
 * Camera post-effect that feeds blitTexture to blendMaterial as _SubTex and blits through it, or
 * copies the image unchanged when either is missing.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class BlitTexture : MonoBehaviour {
  public Material blendMaterial;
  public Material blitMaterial;
  public Texture blitTexture;

  void OnRenderImage(RenderTexture src, RenderTexture dest) {
    if (blitTexture == null || blendMaterial == null) {
      Graphics.Blit(src, dest);
      return;
    }

    blendMaterial.SetTexture("_SubTex", blitTexture);
    Graphics.Blit(src, dest, blendMaterial);
  }
}
