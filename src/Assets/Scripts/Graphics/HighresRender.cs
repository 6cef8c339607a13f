/*
 * Renders the camera into an off-screen texture scaled up from the screen size. A child "Blit
 * Camera" then shows that texture. Start creates the child camera, its SimpleBlit and
 * anti-aliasing. Update picks the scale, rebuilds the texture when the scale changes, and points
 * both cameras at it each frame. Enabling and disabling attach or detach the texture and the child
 * camera.
 */
using UnityEngine;
using System.Linq;




  

    [RequireComponent(typeof(Camera))]
    public class HighresRender : MonoBehaviour
    {
        public enum ResolutionDefinition
        {
            x1_0, x1_5, x2_0, x3_0, x4_0,
            x2_horiz, x2_vert,
        };

        public ResolutionDefinition res;
        ResolutionDefinition prevRes;

        RenderTexture rt;
        Camera highres;
        SimpleBlit simpleBlit;
        bool started;

        void Start()
        {
            var highresCameraGO = new GameObject("Blit Camera");
            highresCameraGO.transform.parent = transform;
            highres = highresCameraGO.AddComponent<Camera>();
            highres.CopyFrom(GetComponent<Camera>());
            // The small depth increase makes the child camera render after the main one. A culling
            // mask of 0 means it draws no scene objects, only the blitted texture.
            highres.depth = highres.depth + 0.1f;
            highres.hdr = GetComponent<Camera>().hdr;
            highres.cullingMask = 0;
            highres.clearFlags = CameraClearFlags.SolidColor;

            simpleBlit = highresCameraGO.gameObject.AddComponent<SimpleBlit>();

            {
              // Anti-aliasing moves from the main camera to the child camera.
              var aa = gameObject.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();
              if (aa != null) Destroy(aa);
            }
            var aa2 = highresCameraGO.AddComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();
            aa2.enabled = true;

            started = true;
            DebugInputManager.RequestKeyCode(KeyCode.R, this, KeyCode.RightShift, "N/A");
        }

        void OnEnable()
        {
            // Before Start runs, highres does not exist yet, so nothing is done.
            if (!started) return;
            highres.gameObject.SetActive(true);
            GetComponent<Camera>().targetTexture = rt;
        }

        void OnDisable()
        {
            highres.gameObject.SetActive(false);
            GetComponent<Camera>().targetTexture = null;
        }

        // Update is called once per frame
        void Update()
        {
            if (DebugInputManager.GetKey(KeyCode.R, this, KeyCode.RightShift)) {
              var resValues = System.Enum.GetValues(typeof(ResolutionDefinition)).Cast<ResolutionDefinition>();
              // The debug key cycles through the scales, wrapping from x2_vert back to x1_0.
              if (res == resValues.Last())
                res = resValues.First();
              else
                res = resValues
                      .SkipWhile(e => e != res) // skip value
                      .Skip(1) // skip value
                      .First();
            }

            // prevRes starts at x1_0, so rt == null forces the first build.
            if (rt == null || res != prevRes)
            {
                if (rt != null) rt.Release();
                int width = Screen.width;
                int height = Screen.height;

                if (res == ResolutionDefinition.x1_5)
                {
                    // Integer halving: on a 1920x1081 screen, x1_5 gives 2880x1621 (1081/2 = 540).
                    width = width + width / 2;
                    height = height + height / 2;
                }
                if (res == ResolutionDefinition.x2_0)
                {
                    width *= 2;
                    height *= 2;
                }
                if (res == ResolutionDefinition.x3_0)
                {
                    width *= 3;
                    height *= 3;
                }
                if (res == ResolutionDefinition.x4_0)
                {
                    width *= 4;
                    height *= 4;
                }
                if (res == ResolutionDefinition.x2_horiz) {
                    width *= 2;
                }
                if (res == ResolutionDefinition.x2_vert) {
                    height *= 2;
                }


                // A 24-bit depth buffer is used, with a half-float format when the camera uses
                // HDR.
                rt = new RenderTexture(width, height, 24, GetComponent<Camera>().hdr ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32);
                prevRes = res;
            }

            GetComponent<Camera>().targetTexture = rt;
            simpleBlit.blitTexture = rt;
        }
    }
