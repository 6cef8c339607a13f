/*
 * Renders fog at a reduced resolution and composites it onto the camera image. Start prepares the
 * fog, edge-detection and max-downscale materials. OnRenderImage then runs fog pass 0 into a small
 * temporary texture. Below full quality, an edge map of the full-size source is halved repeatedly
 * down to the fog's resolution and passed, along with the low-res fog, to pass 1, which builds a
 * full-size result that blendMaterial mixes over the source. At full quality the fog texture is
 * blended directly onto the source. The tmprts list persists between frames and holds the
 * downscale textures until they are released at the end of each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class VolumeFog : MonoBehaviour
{
    /// <summary>
    /// Values are ordered so that each step past Full adds one halving of the fog texture, and the
    /// numeric value minus one is the number of edge-map downscale passes.
    /// </summary>
    public enum Resolution {
        Full = 1,
        Half = 2,
        Quarter = 3,
        Eighth = 4,
        Sixteenth = 5
    }

    //input parameters
    public Resolution quality;
    public Camera cam;                              //camera to use
    public Material mat;                            //fog shader material
    public Material blendMaterial;                  //material to blend effects
    public Color color;                             //fog color
    public Color darkColor;                         //dark color
    public Color finalColor;                        //color to blend fog with
    public float density = 1.0f;                    //fog density
    public float power = 0.1f;                      //how quickly fog thins with distance
    public float thickness = 1.0f;                  //how thick the fog is
    public float center = 0.25f;                    //fog center height
    public float noiseMultiplier = 2.0f;            //noise multiplier
    public int debugPass = 0;                       //for debugging

    //for edge detection
    public Shader edgeDetectShader = null;          //edge detection shader
    public enum EdgeDetectMode {                    //edge detection algorithm to use
        TriangleDepthNormals = 0,
        RobertsCrossDepthNormals = 1,
        SobelDepth = 2,
        SobelDepthThin = 3,
        TriangleLuminance = 4,
    }
    public EdgeDetectMode edgeDetectMode; 
    private Material edgeDetectMaterial = null;
    public RenderTexture edgeDetectTex;             //temp texture for edge detect

    public Shader downscaleBlurShader;              //max downscale blur
    private Material downscaleBlurMaterial;
    /// <summary>
    /// Cleared and refilled in each OnRenderImage call, and every entry is released once the fog
    /// has been composited.
    /// </summary>
    private List<RenderTexture> tmprts = new List<RenderTexture>();          //keeps list of textures to release at the end of the frame

    void Start () {
        if (Application.isPlaying)
        {
            if (mat != null)
            {
                // In play mode the assigned material is replaced by a copy, so the per-frame
                // SetColor and SetFloat calls below write to this instance's material rather than
                // to the assigned asset.
                mat = Instantiate(mat) as Material;
            }
        }

        if(edgeDetectShader == null)
        {
            edgeDetectShader = Shader.Find("Hidden/EdgeDetect"); 
        }

        edgeDetectMaterial = new Material(edgeDetectShader);

        if (downscaleBlurShader == null)
        {
            downscaleBlurShader = Shader.Find("Custom/Hidden/Max Downscale"); 
        }

        downscaleBlurMaterial = new Material(downscaleBlurShader);

        // If either material is missing, the component disables itself, so OnRenderImage is no
        // longer called.
        if (edgeDetectMaterial == null || downscaleBlurMaterial == null)
        {
            Debug.LogError("Volume Fog failed to initialize materials - disabling effect.");
            enabled = false;
        }
    }

    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (blendMaterial == null)
        {
            blendMaterial = new Material(Shader.Find("Custom/Hidden/Fog Blend"));	
        }

        //calculate texel sizes and texture sizes

        int width = source.width;
        int height = source.height;
        // These checks are cumulative because the enum is ordered. For example, Quarter passes the
        // first two checks, so 1920x1080 becomes 480x270.
        if (quality >= Resolution.Half) { width >>= 1; height >>= 1; }
        if (quality >= Resolution.Quarter) { width >>= 1; height >>= 1; }
        if (quality >= Resolution.Eighth) { width >>= 1; height >>= 1; }
        if (quality >= Resolution.Sixteenth) { width >>= 1; height >>= 1; }
        // The screen camera mode halves the size once more, on top of the quality setting.
        if (Player.instance != null && Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA)
        {
            width >>= 1; height >>= 1;
        }

		RenderTexture tmpfog = RenderTexture.GetTemporary(width,height);

        bool fullSize = (quality == Resolution.Full) ? true : false;

        // Without the fog material the frame is passed through unchanged, and the temporary
        // texture just taken is handed back first.
        if (mat == null)
        {
            RenderTexture.ReleaseTemporary(tmpfog);
            Graphics.Blit(source, destination);
            return;
        }

        //world space camera position
        if (cam == null)
        {
            cam = gameObject.GetComponent<Camera>();
        }
        mat.SetVector("_CameraWS", cam.transform.position);

        //set shader parameters
        mat.SetColor("_Color", color);
        mat.SetColor("_DarkColor", darkColor);
        mat.SetColor("_FinalColor", finalColor);
        mat.SetFloat("_Density", density);
        mat.SetFloat("_Power", power);
        mat.SetFloat("_Thickness", thickness);
        mat.SetFloat("_Center", center);
        mat.SetFloat("_NoiseMultiplier", noiseMultiplier);

        // Pass 0 renders the fog into the reduced-size texture.
        Graphics.Blit(source, tmpfog, mat, 0);

		if(!fullSize)
		{
			// Edges are detected at full source resolution and reduced afterwards.
			edgeDetectTex = RenderTexture.GetTemporary(source.width, source.height);

            EdgeDetect(source, edgeDetectTex);

            RenderTexture tmpEdge = edgeDetectTex;

			tmprts.Clear();

            RenderTexture fullEffect = RenderTexture.GetTemporary(source.width, source.height);

            int w2 = source.width;
            int h2 = source.height;

            // Runs quality minus one times, halving the size at each step. At Quarter, two passes
            // take the edge map to half and then quarter size, which matches the fog texture
            // unless the screen camera halving applied. Texel sizes are taken from the previous,
            // larger texture in the chain.
            for (int i = 1; i < (int)quality; i++)
            {
                w2 >>= 1;
                h2 >>= 1;
                tmprts.Add(RenderTexture.GetTemporary(w2, h2));
                downscaleBlurMaterial.SetFloat("texelX", 1.0f / tmpEdge.width);
                downscaleBlurMaterial.SetFloat("texelY", 1.0f / tmpEdge.height);
                Graphics.Blit(tmpEdge, tmprts[tmprts.Count-1], downscaleBlurMaterial);
                tmpEdge = tmprts[tmprts.Count-1];
            }

			mat.SetTexture("_EdgeTex", tmpEdge);
			mat.SetTexture("_LowresFog", tmpfog);

            // Pass 1 reads the source together with the reduced edge map and the low-res fog to
            // produce a full-size fog image.
            Graphics.Blit(source, fullEffect, mat, 1);

            //blend the full size fog with the image effect
            blendMaterial.SetFloat("texelX", 1.0f / Screen.width);
            blendMaterial.SetFloat("texelY", 1.0f / Screen.height);
            blendMaterial.SetTexture("_SubTex", source);
            Graphics.Blit(fullEffect, destination, blendMaterial);
            
            RenderTexture.ReleaseTemporary(edgeDetectTex);
            RenderTexture.ReleaseTemporary(fullEffect);
            for (int i = 0; i < tmprts.Count; i++)
            {
                RenderTexture.ReleaseTemporary(tmprts[i]);
            }   

            if(debugPass == 2)
            {
                Graphics.Blit(tmpEdge, destination);
            }
        }
        else
        {
            // Texel size here comes from the reduced width and height, which equal the source size
            // at Full unless the screen camera halving applied.
            blendMaterial.SetFloat("texelX", 1.0f / width);
            blendMaterial.SetFloat("texelY", 1.0f / height);
            blendMaterial.SetTexture("_SubTex", source);
            Graphics.Blit(tmpfog, destination, blendMaterial);
        }

        // Debug view 1 overwrites the composited result with the raw fog texture.
        if (debugPass == 1)
        {
            Graphics.Blit(tmpfog, destination);
        }

        RenderTexture.ReleaseTemporary(tmpfog);
	}
	
	/// <summary>
	/// Runs the edge shader pass whose index is the selected EdgeDetectMode value, using fixed
	/// sensitivity, threshold and background settings. It does nothing if the material was never
	/// created.
	/// </summary>
	void EdgeDetect (RenderTexture src, RenderTexture dst) 
	{
		if (edgeDetectMaterial == null) 
			return;

        var bgColor = Color.white;
        var sensitivity = new Vector2(1, 1);

        edgeDetectMaterial.SetVector("_Sensitivity", new Vector4(sensitivity.x, sensitivity.y, 1.0f, sensitivity.y));
        edgeDetectMaterial.SetFloat("_BgFade", 1.0f);
        edgeDetectMaterial.SetFloat("_SampleDistance", 1.0f);
        edgeDetectMaterial.SetVector("_BgColor", bgColor);
        edgeDetectMaterial.SetFloat("_Exponent", 1.0f);
        edgeDetectMaterial.SetFloat("_Threshold", 0.2f);

		Graphics.Blit (src, dst, edgeDetectMaterial, (int) edgeDetectMode);
	}
}
