/*
 * Switches every scene material that uses one of two specular Standard shader names between its
 * recorded shader and a custom grunge shader. The dimension callback calls UpdateGrunge with 1 for
 * DARK and 0 otherwise, and a change to the public grunge field triggers the same refresh on the
 * next Update. UpdateGrunge collects renderers under every root object and records each matching
 * material together with its current shader the first time it is seen. It then swaps the shader on
 * all recorded materials, sets the grunge textures and scale, and reapplies the blend state from
 * the material's _Mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrungeManager : Singleton<GrungeManager>
{
	public enum BlendMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent
    }

    public Texture2D grungeTexture;
    public Texture2D grungeMetalTexture;
    public float grungeScale = 0.5f;
    public float grunge;
    private float prevGrunge;

    /// <summary>
    /// Maps each material ever found to the shader it had when first recorded; restoring uses that
    /// shader.
    /// </summary>
    private Dictionary<Material, Shader> materials = new Dictionary<Material, Shader>();

    void Start() 
    {
        // Requires DimensionManager.instance to exist by the time Start runs.
        DimensionManager.instance.AddDimensionChangeCallback(DimensionChangedCallback);
    }

    void DimensionChangedCallback(DimensionManager.Dimension dimension)
    {
        UpdateGrunge(dimension == DimensionManager.Dimension.DARK ? 1f : 0f);
    }

    void Update()
    {
        if(prevGrunge != grunge)
        {
            UpdateGrunge(grunge);
            prevGrunge = grunge;
        }
    }

	public void UpdateGrunge(float grunginess)
	{
        // Does nothing outside play mode.
        if(!Application.isPlaying)
        {
            return;
        }
        
        // Only the sign matters: the global _GRUNGE keyword is switched on for any positive value,
        // and the value itself is never passed on.
        if(grunginess > 0)
        {
            Shader.EnableKeyword("_GRUNGE");
        }
        else
        {
            Shader.DisableKeyword("_GRUNGE");
        }

		// Collects root objects as transforms with no parent.
		Transform[] transforms = FindObjectsOfType<Transform>();
        List<GameObject> trueRoot = new List<GameObject>();
		foreach(var t in transforms)
		{
			if(t.parent == null)
			{
				trueRoot.Add(t.gameObject);
			}
		}

        // Update materials
        {
            List<MeshRenderer> renderes = new List<MeshRenderer>();
            foreach(var root in trueRoot)
            {
                // Passing true also includes inactive children under each root.
                var rends = root.GetComponentsInChildren<MeshRenderer>(true);
                if(rends != null)
                {
                    foreach(var rend in rends)
                    {
                        renderes.Add(rend);
                    }
                }
            }
            foreach(var rend in renderes)
            {
                var mats = rend.sharedMaterials;
                foreach(var mat in mats)
                {
                    if(mat != null)
                    {
                        if(mat.shader.name == "Standard (Specular setup)" ||
                           mat.shader.name == "Custom Standard (Specular setup)")
                        {
                            // Keeps the first-seen shader, so later passes never overwrite the
                            // restore target.
                            if(materials.ContainsKey(mat) == false)
                            {
                                materials.Add(mat, mat.shader);
                            }
                        }
                    }
                }
            }
            var grungeShader = Shader.Find("Custom Standard (Specular setup)");
            foreach(var mat in materials.Keys)
            {
                // The blend mode is read before the shader swap and applied again afterwards
                // through SetupMaterialWithBlendMode.
                var bm = (BlendMode)mat.GetFloat("_Mode");
                mat.shader = grunginess > 0 ? grungeShader : materials[mat];
                mat.SetTexture("_GrungeTexture", grungeTexture);
                mat.SetTexture("_GrungeMetalTexture", grungeMetalTexture);
                mat.SetFloat("_GrungeScale", grungeScale);
                SetupMaterialWithBlendMode(mat, bm);
            }
        }
	}

    /// <summary>
    /// Sets the render type tag, blend factors, depth writes, alpha keywords and render queue for
    /// one blend mode. Opaque uses queue -1, which means the shader's own queue; Cutout uses 2450;
    /// Fade and Transparent both use 3000. Fade blends with SrcAlpha, while Transparent uses One
    /// with premultiplied alpha.
    /// </summary>
    public static void SetupMaterialWithBlendMode(Material material, BlendMode blendMode)
    {
        switch (blendMode)
        {
            case BlendMode.Opaque:
                material.SetOverrideTag("RenderType", "");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = -1;
                break;
            case BlendMode.Cutout:
                material.SetOverrideTag("RenderType", "TransparentCutout");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 2450;
                break;
            case BlendMode.Fade:
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case BlendMode.Transparent:
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }

    }
}
