/*
 * Camera post-effect that carries a history texture across frames, with depth and motion vectors
 * requested from the camera in Start. Shader pass 0 reads the current image and the history and
 * writes two targets at once: the output and a new history, which replaces the old one each frame.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class MotionDetail : MonoBehaviour {
  RenderTexture historyTexture;
  Material material;

  readonly RenderBuffer[] MRT = new RenderBuffer[2];

  void Start() {
    if (material == null) {
      var shader = Shader.Find("Custom/Special/Motion Detail");
      if (shader != null) {
        material = new Material(shader);
      }
    }

    var cam = GetComponent<Camera>();
    cam.depthTextureMode |= DepthTextureMode.Depth | DepthTextureMode.MotionVectors;
  }

  void OnRenderImage(RenderTexture source, RenderTexture destination) {
    // A missing or resized history is recreated and seeded from the current frame with pass 1, so
    // blending always has a valid history.
    if (historyTexture == null || historyTexture.width != source.width || historyTexture.height != source.height) {
      if (historyTexture != null) {
        RenderTexture.ReleaseTemporary(historyTexture);
      }
      historyTexture = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
      historyTexture.name = "History Texture";
      Graphics.Blit(source, historyTexture, material, 1);
    }

    var resultTexture = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
    resultTexture.name = "TAA History";

    material.SetTexture("_MainTex", source);
    material.SetTexture("_HistoryTex", historyTexture);

    var target = destination != null ? destination : RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
    MRT[0] = target.colorBuffer;
    MRT[1] = resultTexture.colorBuffer;

    // Blit without a destination draws into the targets set here, so pass 0 fills both colour
    // buffers, using the source's depth buffer.
    Graphics.SetRenderTarget(MRT, source.depthBuffer);

    Graphics.Blit(source, material, 0);

    if (destination == null) {
      Graphics.Blit(target, destination);
      RenderTexture.ReleaseTemporary(target);
    }

    RenderTexture.ReleaseTemporary(historyTexture);
    // The texture just written becomes next frame's history and is released at the next swap or in
    // OnDisable.
    historyTexture = resultTexture;
  }

  void OnDisable() {
    if (historyTexture != null) {
      RenderTexture.ReleaseTemporary(historyTexture);
      historyTexture = null;
    }
  }
}
