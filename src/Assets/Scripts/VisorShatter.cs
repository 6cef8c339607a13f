using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
public class VisorShatter : Singleton<VisorShatter>
{
    public Texture2D[] shatterNormalTextures;
    public Shader blit;

    public RenderTexture shatterTexture1;

    Material blitMaterial;
    MeshRenderer mr;

	void Start ()
    {
        mr = GetComponent<MeshRenderer>();
    }

    public void AddShatter(float intensity = 1, bool firstHit = false)
    {
        // AddShatter can be called before Start has run, so the renderer is fetched here if
        // needed.
        if (mr == null) mr = GetComponent<MeshRenderer>();
        if (mr == null)
        {
            return;
        }

        // Setting the alpha explicitly fixes a rendering issue with the Visor material. Without it, it gets the alpha from the backing material, so - broken visor not visible.
        mr.material.SetColor("_Color", new Color(1, 1, 1, 0.75f));
        // Reading mr.material gives this renderer its own material instance, so other users of the
        // shared material are unaffected.
        mr.material.SetFloat("_BumpScale", 5);

        if (firstHit)
        {
            // Plays 0.2 units in front of the helmet; the first hit needs Helmet.instance to
            // exist.
            Vector3 soundPos = Helmet.instance.transform.position + Helmet.instance.transform.forward * 0.2f;

            Sound.PlaySound("rock_storm_visor_impact", soundPos, 0.8f, null);
            Sound.PlaySoundDelayed("helmet_visor_crack", 0.4f, soundPos, 0.3f, null);
        }
    }
}
