/*
 * Recreates the camera's view as procedural particles. On Start, it copies this camera into a new
 * disabled camera that renders layers 0 to 27 into a screen-sized, point-filtered texture. Before
 * each frame of this camera, the copy renders into that texture. After the frame, particleCount
 * vertices are drawn procedurally with the particle material, which receives the texture and its
 * size.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenToParticles : MonoBehaviour
{
    RenderTexture rt;
    public Material particleMaterial;
    public int particleCount;

    Camera ccam;

    // Use this for initialization
    void Start()
    {
        GameObject go = new GameObject("Render Camera");
        ccam = go.AddComponent<Camera>();
        ccam.CopyFrom(GetComponent<Camera>());
        ccam.cullingMask = 0x0FFFFFFF;
        // Sized from the screen once at Start. Later resolution changes do not resize it.
        rt = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
        rt.filterMode = FilterMode.Point;
        rt.wrapMode = TextureWrapMode.Clamp;
        rt.useMipMap = false;
        rt.Create();
        ccam.targetTexture = rt;
        ccam.enabled = false;
    }

    void OnPreRender()
    {
        ccam.Render();
    }

    void OnPostRender()
    {
        // The pass is set before the draw call, so the draw below uses this material's pass 0.
        particleMaterial.SetPass(0);

        particleMaterial.SetFloat("_Count", particleCount);
        particleMaterial.SetFloat("_Width", rt.width);
        particleMaterial.SetFloat("_Height", rt.height);
        particleMaterial.SetTexture("_RenderTex", rt);

        Graphics.DrawProcedural(MeshTopology.Quads, particleCount, 1);
    }
}
