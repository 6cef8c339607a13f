/*
 * Applies one colour and intensity to a set of lights and sets the same colour as the emission
 * colour of each renderer's material.
 */
using UnityEngine;

public class LightModel : MonoBehaviour
{
    public Light[] lights;
    public MeshRenderer[] renderers;

    public Color color = Color.white;
    public float lightIntensity = 1f;
    public float emissionIntensity = 1f;

    public void UpdateLights()
    {
        if (lights != null)
        {
            foreach (Light l in lights)
            {
                l.color = color;
                l.intensity = lightIntensity;
            }
        }
        if (renderers != null)
        {
            foreach (MeshRenderer r in renderers)
            {
                // Accessing material gives each renderer its own material instance, so shared
                // materials elsewhere are left unchanged.
                r.material.SetColor("_EmissionColor", color);
            }
        }
    }
}
