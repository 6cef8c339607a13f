/*
 * Renders this object through a per-camera helper camera into two render targets and then shows
 * the result with a combining material. OnWillRenderObject runs for each camera about to draw the
 * object. It filters out helper and irrelevant cameras, and creates or looks up cached
 * helper-camera data in a static dictionary keyed by camera. It then copies the camera's settings
 * to the helper and renders only the "Solo Render" layer into both textures at once, with
 * activationComponent switched on for the duration. Finally it binds the textures and inverse
 * view-projection matrices to the combining material, which becomes this renderer's material.
 */
using System.Collections.Generic;
using UnityEngine;

public class GBufferRenderer : MonoBehaviour
{
    public Material bufferCombineMaterial;

    public MonoBehaviour activationComponent;

    public ReflectionProbe reflectionProbe;

    /// <summary>
    /// Shared across all instances and keyed by the viewing camera. Entries are never removed here.
    /// </summary>
    public static Dictionary<Camera, CamData> buffers = new Dictionary<Camera, CamData>();

    public struct CamData
    {
        public Camera cam;
        public RenderTexture tex1;
        public RenderTexture tex2;
        public RenderBuffer[] buffers;
    }

    void Start()
    {
        // The activation component starts disabled and is only enabled around each helper render.
        SetActivationComponent(false, -1);
        if (bufferCombineMaterial == null)
        {
            var shader = Shader.Find("Custom/Post Process/G Buffer Blend");
            if (shader != null)
            {
                bufferCombineMaterial = new Material(shader);
            }
        }

        // Instantiated so that per-object texture bindings do not change a shared material asset.
        bufferCombineMaterial = Object.Instantiate(bufferCombineMaterial);
    }

    void OnWillRenderObject()
    {
        // Cameras parented to this object are skipped.
        if (Camera.current.transform.parent == transform)
        {
            return;
        }

        // Helper cameras are named "GBuffer Camera: ...", so this keeps them from recursively
        // triggering another buffer render.
        if (Camera.current.name.StartsWith("GBuffer"))
        {
            return;
        }

        // In play mode, rendering waits until the player has at least one live camera.
        if (Application.isPlaying && Player.instance != null)
        {
            bool foundACamera = false;
            var cams = Player.instance.GetAllCameras();
            foreach (Camera playerCam in cams)
            {
                if (playerCam)
                {
                    foundACamera = true;
                    break;
                }
            }
            if (!foundACamera)
            {
                return;
            }
        }


        Camera renderCam = Camera.current;
        int width = renderCam.pixelWidth;
        int height = renderCam.pixelHeight;
        // A camera that renders into a texture uses the texture's size instead of its pixel rect.
        // The buffers are sized once, when the camera is first seen.
        if (renderCam.targetTexture != null)
        {
            width = renderCam.targetTexture.width;
            height = renderCam.targetTexture.height;
        }

        // If the current camera does not have a buffer yet, make one.
        if (!buffers.ContainsKey(renderCam))
        {
            bool generateBufferCamera = true;
            // If the current camera does not belong to the player, no buffer camera is created.
            // Prevents memory allocation of weird cameras appearing a lot with no Dispose method.
            if (Player.instance != null)
            {
                var rootObj = Utils.GetRootObject(renderCam.gameObject);
                if (rootObj.GetComponent<Player>() == null)
                {
                    // For non-player cameras, an empty CamData with a null camera is cached. Later
                    // frames then find the entry and stop at the null check below, without
                    // allocating anything.
                    generateBufferCamera = false;
                }
            }

            if (generateBufferCamera)
            {
                GameObject go = new GameObject("GBuffer Camera: " + Camera.current);
                // Kept out of the hierarchy and out of saves. It stays disabled and only draws
                // through the explicit Render call.
                go.hideFlags = HideFlags.HideAndDontSave;
                Camera camera = go.AddComponent<Camera>();
                camera.enabled = false;

                // The first target is floating-point and the second is 8-bit. Both are bound
                // together as multiple render targets, using the first texture's depth buffer.
                var tex1 = CreateRenderTexture(width, height, 24, RenderTextureFormat.ARGBFloat);
                var tex2 = CreateRenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

                tex1.Create();
                tex2.Create();

                var data = new CamData();
                data.cam = camera;
                data.tex1 = tex1;
                data.tex2 = tex2;
                data.buffers = new RenderBuffer[2];
                data.buffers[0] = data.tex1.colorBuffer;
                data.buffers[1] = data.tex2.colorBuffer;
                buffers[Camera.current] = data;
            }
            else
            {
                buffers[renderCam] = new CamData();
            }
        }

        var camData = buffers[Camera.current];
        Camera cam = camData.cam;

        if (cam == null)
        {
            return;
        }

        UpdateCameraModes(Camera.current, cam);

        int oldLayer = gameObject.layer;
        int Solo_Render = LayerMask.NameToLayer("Solo Render");
        cam.cullingMask = 1 << Solo_Render;

        // Pass 2 is announced to the activation component just before the helper render and pass 0
        // right after it.
        SetActivationComponent(true, 2);

        cam.SetTargetBuffers(camData.buffers, camData.tex1.depthBuffer);

        cam.Render();
        SetActivationComponent(false, 0);
        bufferCombineMaterial.SetTexture("_MainTex", camData.tex1);
        bufferCombineMaterial.SetTexture("_SubTex", camData.tex2);

        // Inverse view-projection matrices let the combining shader reconstruct positions. The
        // left eye uses the current projection, and the right eye uses the stereo right
        // projection.
        var vpi = (Camera.current.projectionMatrix * Camera.current.worldToCameraMatrix).inverse;
        Shader.SetGlobalMatrix("_VP_INV", vpi);

        var vpiRight = (Camera.current.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right) * Camera.current.worldToCameraMatrix).inverse;
        Shader.SetGlobalMatrix("_VP_INV_R", vpiRight);

        if (reflectionProbe != null)
        {
            bufferCombineMaterial.SetTexture("_Cubemap", reflectionProbe.texture);
        }

        GetComponent<Renderer>().material = bufferCombineMaterial;
        gameObject.layer = oldLayer;
    }

    RenderTexture CreateRenderTexture(int w, int h, int depth, RenderTextureFormat rtf)
    {
        var rt = new RenderTexture(w, h, depth, rtf);
        rt.useMipMap = false;
        return rt;
    }

    /// <summary>
    /// Mirrors the viewing camera's pose and lens onto the helper but forces the VertexLit path and
    /// an opaque background. The projection matrix is copied last, so it overrides any matrix
    /// derived from the field of view and aspect.
    /// </summary>
    void UpdateCameraModes(Camera src, Camera dest)
    {
        if (dest == null)
        {
            return;
        }
        dest.transform.position = src.transform.position;
        dest.transform.rotation = src.transform.rotation;
        dest.clearFlags = src.clearFlags;
        dest.farClipPlane = src.farClipPlane;
        dest.nearClipPlane = src.nearClipPlane;
        dest.orthographic = src.orthographic;
        dest.fieldOfView = src.fieldOfView;
        dest.aspect = src.aspect;
        dest.orthographicSize = src.orthographicSize;
        dest.renderingPath = RenderingPath.VertexLit;
        dest.hdr = src.hdr;
        dest.useOcclusionCulling = src.useOcclusionCulling;
        var newbkg = src.backgroundColor;
        newbkg.a = 1f;
        dest.backgroundColor = newbkg;
        dest.projectionMatrix = src.projectionMatrix;
    }

    /// <summary>
    /// The pass number is sent by SendMessage, so a receiver without SetPass is ignored.
    /// </summary>
    void SetActivationComponent(bool enabled, int pass = 0)
    {
        if (activationComponent != null)
        {
            activationComponent.enabled = enabled;
            activationComponent.SendMessage("SetPass", pass, SendMessageOptions.DontRequireReceiver);
        }
    }
}
