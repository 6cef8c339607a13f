/*
 * For every camera about to draw this object, except its own child cameras, it keeps a disabled
 * child camera and four render targets at a downscaled size, renders the object alone through that
 * child into all four targets at once, then gives the targets to a combine material that replaces
 * the renderer's material for the camera's own draw. The per-camera state lives in the buffers
 * dictionary and is rebuilt when the downscaled size changes. Start must run before rendering,
 * because it builds the combine material and keeps the original one. OnEnable and OnDisable switch
 * an HQ2X blit on the player's camera effects and a static downsample flag. Outside screen camera
 * mode it only turns on motion vectors for the active camera.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// i forgot what the "combiner" part is, but its supposed to
/// combine the color, normal, etc buffers of a separate camera as if
/// it was rendering it
/// </summary>
public class FractalGBufferCombiner : MonoBehaviour {
    public Shader GBufferCombineShader;
    public Material material;
    public Material originalMaterial;

    public struct CamData {
        public Camera cam;
        public RenderTexture tex1;
        public RenderTexture tex2;
        public RenderTexture tex3;
        public RenderTexture tex4;
        public RenderBuffer[] buffers;
    }

    /// <summary>
    /// keyed by the scene camera being copied; entries are only replaced on resize, never removed.
    /// </summary>
    public Dictionary<Camera, CamData> buffers = new Dictionary<Camera, CamData>();
    public enum Downscale { x1_5, x2, x3, x4 };
    public Downscale downscale;
    public bool useHQ2X;
    public int numHQ2XPasses = 4;

    /// <summary>
    /// required for HQ2X post process
    /// </summary>
    public RenderingPath renderingPath = RenderingPath.Forward;

    /// <summary>
    /// disable on headsets due to performance issues
    /// </summary>
    public bool disableOnHeadsets;

    void Start() {
        // setting enabled to false here also runs OnDisable, which clears the blit and the
        // downsample flag.
        if (disableOnHeadsets && Player.instance != null && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
            enabled = false;
            return;
        }

        bool supported = SystemInfo.supportedRenderTargetCount > 0;
        // returning here skips setting up originalMaterial and the combine material.
        if (!supported) {
            Debug.LogError("Your platform doesn't support MRTs.");
            return;
        }

        if (originalMaterial == null) {
            // kept so it can be put back on the renderer before each buffer render, since
            // OnWillRenderObject leaves the combine material on it.
            originalMaterial = GetComponent<Renderer>().material;
        }

        if (GBufferCombineShader == null) { GBufferCombineShader = Shader.Find("Custom/Raymarchers/Special/G Buffer Combine"); }

        if (GBufferCombineShader != null && material == null) {
            material = new Material(GBufferCombineShader);
        }

        if (material == null || GBufferCombineShader == null) {
            Debug.LogError("Failed to create G Buffer Combine shader for slitscan");
        }
    }

    void OnEnable() {
        // the HQ2X upscale is only added in screen camera mode, using numHQ2XPasses passes.
        if (useHQ2X && Player.instance != null && Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
            Shader upscaleShader = Shader.Find("Custom/Post Process/HQ2X");
            if (upscaleShader != null) {
                Material material = new Material(upscaleShader);

                Player.instance.cameraEffects.BlitWithMaterial(true, material, numHQ2XPasses);
            }
            else {
                Debug.LogError("Failed to create upscale shader for post process");
            }
        }

        // static, so the flag is shared by every instance of this and any other code reading it.
        PlayerCamera.forceAdaptiveVRDownsample = true;
    }

    void OnDisable() {
        if (Player.instance != null) {
            Player.instance.cameraEffects.BlitWithMaterial(false, null, 1);
        }
        PlayerCamera.forceAdaptiveVRDownsample = false;
    }

    /// <summary>
    /// kill all the textures
    /// </summary>
    void OnDestroy() {
        foreach (CamData cd in buffers.Values) { ReleaseTextures(cd); }
    }

    /// <summary>
    /// integer math rounds down, e.g. 1920x1080 gives 1280x720 at x1_5 (1920/3*2), 960x540 at x2,
    /// 640x360 at x3 and 480x270 at x4; 1000 wide at x1_5 gives 333*2 = 666.
    /// </summary>
    void ApplyDownScale(int width, int height, out int w, out int h) {
        w = width;
        h = height;

        switch (downscale) {
            case Downscale.x1_5:
                w = w / 3 * 2;
                h = h / 3 * 2;
                break;
            case Downscale.x2:
                w = w >> 1;
                h = h >> 1;
                break;
            case Downscale.x3:
                w = w / 3;
                h = h / 3;
                break;
            case Downscale.x4:
                w = w >> 2;
                h = h >> 2;
                break;
        }
    }

    /// <summary>
    /// create the cam data structure 
    /// </summary>
    CamData CreateCamData(int w, int h) {
        // each target has a 24-bit depth, but only tex1's depth buffer is used when rendering.
        CamData cd = default(CamData);

        //create the 4 render textures with near-identical settings
        var rt1 = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32);
        var rt2 = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32);
        var rt3 = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB2101010);
        var rt4 = new RenderTexture(w, h, 24, RenderTextureFormat.ARGBFloat);

        rt1.Create();
        rt2.Create();
        rt3.Create();
        rt4.Create();

        //assign textures
        cd.tex1 = rt1;
        cd.tex2 = rt2;
        cd.tex3 = rt3;
        cd.tex4 = rt4;

        // the array order is the MRT slot order, so slot 0 is tex1 (_MainTex) up to slot 3, tex4
        // (_MT4).
        cd.buffers = new RenderBuffer[4];
        cd.buffers[0] = cd.tex1.colorBuffer;
        cd.buffers[1] = cd.tex2.colorBuffer;
        cd.buffers[2] = cd.tex3.colorBuffer;
        cd.buffers[3] = cd.tex4.colorBuffer;

        return cd;
    }

    /// <summary>
    /// release all textures apart of the CamData structure
    /// </summary>
    /// <param name="cd"></param>
    void ReleaseTextures(CamData cd) {
        // CamData is a struct passed by value, so the nulling below only touches this copy; the
        // dictionary entry still holds the destroyed textures until the caller replaces it.
        if (cd.tex1 != null) {
            cd.tex1.Release();
            DestroyImmediate(cd.tex1);
            cd.tex1 = null;
        }

        if (cd.tex2 != null) {
            cd.tex2.Release();
            DestroyImmediate(cd.tex2);
            cd.tex2 = null;
        }

        if (cd.tex3 != null) {
            cd.tex3.Release();
            DestroyImmediate(cd.tex3);
            cd.tex3 = null;
        }

        if (cd.tex4 != null) {
            cd.tex4.Release();
            DestroyImmediate(cd.tex4);
            cd.tex4 = null;
        }
    }

    /// <summary>
    /// renders the texture of another camera IF its NOT the
    /// child of us.. obviously
    /// </summary>
    void OnWillRenderObject() {
        // the copy cameras are parented to this transform, so this stops their Render call from
        // making yet another copy of this object.
        if (Camera.current.transform.parent == transform) { return; }

        Camera cam = Camera.current;

        int w = cam.pixelWidth;
        int h = cam.pixelHeight;

        // a zero-sized view would give zero-sized targets.
        if (w == 0 || h == 0) {
            return;
        }

        //HMDs often have lens distortion in camera settings
        //render into the standard camera instead, this isn't too bad :)
        if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
            // no copy is made here, so the renderer keeps whatever material it already has.
            Player.instance.GetActiveCamera().depthTextureMode |= DepthTextureMode.MotionVectors;
            return;
        }

        //instead of copying values i can scale and re-render
        //thats not optional
        ApplyDownScale(w, h, out w, out h);

        // first time this camera is seen: the copy is a disabled child, so it only draws when
        // Render is called below.
        if (!buffers.ContainsKey(Camera.current)) {
            GameObject camObj = new GameObject("Camera " + Camera.current + " Copy");
            Utils.SetParent(camObj.transform, this.transform, true, true, true);

            Camera renderCamera = camObj.AddComponent<Camera>();
            renderCamera.enabled = false;

            var cd = CreateCamData(w, h);
            cd.cam = renderCamera;
            buffers[Camera.current] = cd;
        }

        var camData = buffers[Camera.current];

        // compared against the downscaled size, so a window resize or a new downscale setting
        // rebuilds the targets but keeps the same copy camera.
        if (camData.tex1.width != w || camData.tex1.height != h) {
            Camera renderCamera = camData.cam;
            ReleaseTextures(camData);

            camData = CreateCamData(w, h);
            camData.cam = renderCamera;

            buffers[Camera.current] = camData;
        }

        //dont render if buffers are invalid
        if (!camData.tex1.IsCreated()
            || !camData.tex2.IsCreated()
            || !camData.tex3.IsCreated()
            || !camData.tex4.IsCreated()) {
            return;
        }

        Camera bufferCamera = camData.cam;
        bufferCamera.renderingPath = renderingPath;
        // copies pose and projection every frame so the buffers line up with what the scene camera
        // sees.
        UpdateCameraModes(Camera.current, bufferCamera);

        int layer = gameObject.layer;
        int soloLayer = LayerMask.NameToLayer("Solo Render");
        // the object sits on the "Solo Render" layer only for this render and the copy camera
        // culls all other layers; the old layer is put back at the end.
        gameObject.layer = soloLayer;
        bufferCamera.cullingMask = 1 << soloLayer;

        #region Render Buffers
        if (GetComponent<Renderer>() != null) {
            // the copy camera must draw the object with its own material into the buffers, not
            // with the combine material left from the last frame.
            GetComponent<Renderer>().material = originalMaterial;
        }

        //HACK: for some reason everything is still getting rendered
        //even if the layers have nothing in them??
        bufferCamera.SetTargetBuffers(camData.buffers, camData.tex1.depthBuffer);
        bufferCamera.Render();

        //pass in the cool info
        material.SetTexture("_MainTex", camData.tex1);
        material.SetTexture("_MT2", camData.tex2);
        material.SetTexture("_MT3", camData.tex3);
        material.SetTexture("_MT4", camData.tex4);

        // the scene camera then draws this object with the combine material, which samples the
        // four targets.
        GetComponent<Renderer>().material = material;
        #endregion

        //switch back to the original layer
        gameObject.layer = layer;
    }

    /// <summary>
    /// src must not be null; returns early only when dest is null.
    /// </summary>
    public static void UpdateCameraModes(Camera src, Camera dest) {
        if (dest == null) {
            return;
        }
        dest.transform.position = src.transform.position;
        dest.transform.rotation = src.transform.rotation;
        dest.clearFlags = src.clearFlags;
        dest.backgroundColor = src.backgroundColor;
        dest.farClipPlane = src.farClipPlane;
        dest.nearClipPlane = src.nearClipPlane;
        dest.orthographic = src.orthographic;
        dest.fieldOfView = src.fieldOfView;
        dest.aspect = src.aspect;
        dest.orthographicSize = src.orthographicSize;
        dest.hdr = src.hdr;

        //disable for performance
        dest.useOcclusionCulling = false;
        dest.rect = src.rect;

        // set last, so the source's projection matrix is used instead of one derived from the
        // field of view and aspect above.
        dest.projectionMatrix = src.projectionMatrix;
    }
}
