using System;
using UnityEngine;

/// <summary>
///  Implements simple screen space reflections. This component must be attached to a camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SSRR : MonoBehaviour
{
    /// <summary>
    ///   The resolution at which screenspace reflections are computed.
    /// </summary>
    public enum Resolution
    {
        Full,
        Half,
        Quarter,
    }

    /// <summary>
    ///   The material used to render reflection rays.
    /// </summary>
    public Material material;
    /// <summary>
    ///   The material used to blur the reflection raytrace result.
    /// </summary>
    public Material blurMaterial;
    /// <summary>
    ///   The material used to blend the presented image with the final output color.
    /// </summary>
    public Material blendMaterial;

    /// <summary>
    ///   The resolution at which to render reflection rays.
    /// </summary>
    public Resolution resolution;
    /// <summary>
    ///   The length of each reflection ray stepping iteration.
    /// </summary>
    public float stepLength = 1.0f;
    /// <summary>
    ///   The intensity of final blend between image and ssrr outputs.
    /// </summary>
    public float intensity = 1.0f;
    /// <summary>
    ///   The spread of the reflections.
    /// </summary>
    public float blurSpread = 0.1f;

    // Postprocessing method.
    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Validate assets.
        if (material == null || blurMaterial == null || blendMaterial == null)
        {
            Graphics.Blit(src, dest);
            return;
        }


        // Prepare matrices.
        var projection = GetComponent<Camera>().projectionMatrix;
        if (SystemInfo.graphicsDeviceVersion.IndexOf("Direct3D") > -1)
        {
            for (int i = 0; i < 4; ++i)
            {
                projection[2, i] = projection[2, i] * 0.5f + projection[3, i] * 0.5f;
            }
        }
        material.SetMatrix("_P", projection);
        material.SetMatrix("_P_INV", projection.inverse);
        material.SetMatrix("_W2C", GetComponent<Camera>().worldToCameraMatrix.inverse.transpose);

        // Parameterize.
        material.SetFloat("_StepLength", stepLength);

        // Setup dimensions.
        int width = src.width;
        int height = src.height;
        if (resolution == Resolution.Half) { width >>= 1; height >>= 1; }
        if (resolution == Resolution.Quarter) { width >>= 2; height >>= 2; }

        // Perform ssrr.
        var temp = RenderTexture.GetTemporary(width, height);
        Graphics.Blit(src, temp, material);

        if (blurSpread > 0.0f)
        {
            // Blur vertically, then horizontally.
            var vBlur = RenderTexture.GetTemporary(width, height);
            var hBlur = RenderTexture.GetTemporary(width, height);
            blurMaterial.SetVector("_Offsets", new Vector4(0.0f, blurSpread / 512.0f, 0.0f, 0.0f));
            Graphics.Blit(temp, vBlur, blurMaterial, 4);
            blurMaterial.SetVector("_Offsets", new Vector4(blurSpread / 512.0f, 0.0f, 0.0f, 0.0f));
            Graphics.Blit(vBlur, hBlur, blurMaterial, 4);
            // Blend with the source frame.
            blendMaterial.SetFloat("_Intensity", intensity);
            blendMaterial.SetTexture("_ColorBuffer", src);
            Graphics.Blit(hBlur, dest, blendMaterial, 4);
            // Release.
            RenderTexture.ReleaseTemporary(vBlur);
            RenderTexture.ReleaseTemporary(hBlur);
        }
        else
        {
            blendMaterial.SetFloat("_Intensity", intensity);
            blendMaterial.SetTexture("_ColorBuffer", src);
            Graphics.Blit(temp, dest, blendMaterial, 4);

        }

        // Release
        RenderTexture.ReleaseTemporary(temp);
    }
}
