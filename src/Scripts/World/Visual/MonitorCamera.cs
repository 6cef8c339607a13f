/*
 * Owns two cameras that render into square textures only on request. Awake gives each a
 * renderSize-square target with a 16-bit depth buffer and disables the camera so Unity stops
 * rendering it automatically. GetTexture then renders the requested eye and returns its target.
 */
using UnityEngine;

public class MonitorCamera : MonoBehaviour
{
    public Camera leftCamera;
    public Camera rightCamera;
    public int renderSize = 512;

	void Awake()
    {
        if (leftCamera == null || rightCamera == null)
        {
            Debug.LogError("Monitor camera cameras are not assigned!", this);
            enabled = false;
            return;
        }

        leftCamera.targetTexture = new RenderTexture(renderSize, renderSize, 16, RenderTextureFormat.ARGB32);
        leftCamera.enabled = false;
        rightCamera.targetTexture = new RenderTexture(renderSize, renderSize, 16, RenderTextureFormat.ARGB32);
        rightCamera.enabled = false;
	}

    public RenderTexture GetTexture(bool rightEye = false)
    {
        if (rightEye)
        {
            // Every call renders a new frame, so calling twice in one frame renders twice.
            rightCamera.Render();
            return rightCamera.targetTexture;
        }
        leftCamera.Render();
        return leftCamera.targetTexture;
    }
}
