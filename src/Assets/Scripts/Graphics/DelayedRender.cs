/*
 * Delays the camera's output by frameDelay frames: each frame is copied into a pooled render
 * texture and queued, and frames leaving the queue are shown and returned to the pool. Insert
 * toggles the delay and the arrow keys change frameDelay, which is clamped at zero, with feedback
 * through the ExternalCamera singleton when it exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class DelayedRender : MonoBehaviour {
  Queue<RenderTexture> frameQueue;
  Camera cam;
  Queue<RenderTexture> framePool;
  public int frameDelay = 1;
  bool isActive = true;

  void Start() {
    cam = GetComponent<Camera>();
    if (cam == null) {
      Debug.LogError("No camera assigned for delayed render!", gameObject);
      enabled = false;
    }
    frameQueue = new Queue<RenderTexture>();
    framePool = new Queue<RenderTexture>();
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Insert)) {
      isActive = !isActive;
      if (Singleton<ExternalCamera>.instance != null) {
        Singleton<ExternalCamera>.instance.SetDebugText("Delayed render: " + isActive);
      }
    }

    if (Input.GetKeyDown(KeyCode.UpArrow)) {
      frameDelay++;
      if (Singleton<ExternalCamera>.instance != null) {
        Singleton<ExternalCamera>.instance.SetDebugText("Frame delay: " + frameDelay);
      }
    } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
      frameDelay--;
      if (Singleton<ExternalCamera>.instance != null) {
        Singleton<ExternalCamera>.instance.SetDebugText("Frame delay: " + frameDelay);
      }
    }
    frameDelay = Mathf.Max(0, frameDelay);
  }

  RenderTexture GetRenderTexture(RenderTexture src) {
    if (framePool.Count > 0) {
      return framePool.Dequeue();
    }
    return new RenderTexture(src.width, src.height, src.depth, src.format);
  }

  void OnRenderImage(RenderTexture src, RenderTexture dst) {
    if (isActive) {
      var frame = GetRenderTexture(src);
      Graphics.Blit(src, frame);
      frameQueue.Enqueue(frame);

      // Example: with frameDelay 2 the queue holds three frames after enqueue, so the oldest is
      // shown. Until the queue fills, nothing is written to dst. Lowering the delay drains several
      // frames in one call, and the last one lands in dst.
      while (frameQueue.Count > frameDelay) {
        var f = frameQueue.Dequeue();
        framePool.Enqueue(f);
        Graphics.Blit(f, dst);
      }
    } else {
      Graphics.Blit(src, dst);
    }
  }
}
