/*
 * Mirrors a Light onto the CustomLight on the same object every LateUpdate. The enabled state is
 * always copied, while intensity, range and color are copied only when their flags are set. Range
 * and intensity are scaled by their multipliers.
 */
using UnityEngine;

[RequireComponent (typeof (CustomLight))]
[RequireComponent (typeof (Light))]
[ExecuteInEditMode]
public class CopyLightToCustomLight : MonoBehaviour
{
    public bool copyRange = true;
    public bool copyIntensity = true;
    public bool copyColor = true;
    public float rangeMultiplier = 1;
    public float intensityMultiplier = 1;
    
    private CustomLight custom;
    private Light l;
    

    void Awake () 
    {
        custom = GetComponent<CustomLight>();
        l = GetComponent<Light>();
    }
    
    void LateUpdate () 
    {
        // Enabled is written only when it differs.
        if(custom.enabled != l.enabled)
        {
            custom.enabled = l.enabled;
        }

        if(copyIntensity)
        {
            // For example, a light intensity of 2 with a multiplier of 1.5 gives 3.
            custom.m_Intensity = l.intensity * intensityMultiplier;
        }

        if(copyRange)
        {
            custom.m_Range = l.range * rangeMultiplier;
        }

        if(copyColor)
        {
            custom.m_Color = l.color;
        }
    }
}
