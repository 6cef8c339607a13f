/*
 * Dims a light as a target, the player by default, moves away, scaling intensity from full at
 * startFadeDistance to zero at endFadeDistance and switching the light off at zero. The base
 * intensity is put back after rendering.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightDistanceFade : MonoBehaviour
{
    public Transform targetTransform;
    public Light targetLight;

    public float startFadeDistance = 5.0f;
    public float endFadeDistance = 6.0f;

    float originalIntensity;
    /// <summary>
    /// -1 makes the first frame take the light's current intensity as the base.
    /// </summary>
    float appliedIntensity = -1f;

    bool ValidateTargetTransform()
    {
        if (targetTransform == null && Player.instance != null)
            targetTransform = Player.instance.transform;
        return targetTransform != null;
    }

    bool ValidateLight()
    {
        if (targetLight == null)
        {
            targetLight = GetComponent<Light>();
            if (targetLight == null)
            {
                enabled = false;
            }
        }
        return targetLight != null;
    }

    void LateUpdate()
    {
        if (!ValidateTargetTransform())
            return;
        if (!ValidateLight())
            return;

        Vector3 diff = targetTransform.position - transform.position;
        float dist = diff.magnitude;
        // A mismatch means something else set the intensity, so that value becomes the new base.
        if (targetLight.intensity != appliedIntensity)
            originalIntensity = targetLight.intensity;

        // With start 5 and end 6, a distance of 5.5 gives fade 0.5; distances under 5 clamp to 1,
        // and over 6 clamp to 0.
        float fade = 1.0f - (dist - startFadeDistance) / (endFadeDistance - startFadeDistance);
        fade = Mathf.Clamp01(fade);

        targetLight.intensity = originalIntensity * fade;
        appliedIntensity = targetLight.intensity;
        targetLight.enabled = fade > 0.0f;
    }

    void OnPostRender()
    {
        targetLight.intensity = originalIntensity;
    }
}
