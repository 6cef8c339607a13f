/*
 * Each frame, before the attached camera culls, renders a normals pass into an offscreen buffer,
 * blurs it and publishes it as the global _BlurredNormals texture. Start creates the buffer and an
 * inactive child camera, and OnPreCull drives that helper camera with a replacement shader.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class NormalParticles : MonoBehaviour {
    public Shader normalShader;
    public RenderTexture normalBuffer;

    public float blurAmount = 1f;
    public int numBlurPasses = 1;

    Camera renderCamera;

    void Start() {
        int width = GetComponent<Camera>().pixelWidth;
        int height = GetComponent<Camera>().pixelHeight;

        // The buffer takes the camera's pixel size at Start, with a 24-bit depth buffer, and
        // nothing here resizes it later.
        normalBuffer = new RenderTexture(width, height, 24);

        GameObject renderObj = new GameObject("_NormalParticles Camera");
        renderObj.transform.parent = transform;
        // The helper's object is inactive, so it renders only through the explicit
        // RenderWithShader call.
        renderObj.SetActive(false);
        renderCamera = renderObj.AddComponent<Camera>();
        renderCamera.CopyFrom(GetComponent<Camera>());
        renderCamera.targetTexture = normalBuffer;
    }

    void RenderParticles() {
        if (normalBuffer == null) { return; }

        if (normalShader == null) {
            Debug.LogError("Shader is null.");
            return;
        }

        // The copy keeps the helper matched to the main camera every frame, and the target is set
        // again afterwards so the output lands in normalBuffer.
        renderCamera.CopyFrom(GetComponent<Camera>());
        renderCamera.targetTexture = normalBuffer;
        renderCamera.RenderWithShader(normalShader, "RenderEffect");

        // Allows up to 10 passes, each blurring the buffer in place.
        numBlurPasses = Mathf.Clamp(numBlurPasses, 0, 10);
        for (int i = 0; i < numBlurPasses; i++) {
            RenderFX.instance.Blur(renderCamera.targetTexture, renderCamera.targetTexture, blurAmount);
        }
        Shader.SetGlobalTexture("_BlurredNormals", normalBuffer);
    }

    void OnPreCull() {
        RenderParticles();
    }
}
