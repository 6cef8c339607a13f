/*
 * While this component exists, it keeps a fluid volume's IsTranslatingFixedGrid flag on by setting
 * it every frame, and it clears the flag on destroy. The volume comes from the field, or from a
 * FluidVolume on the same object if the field is empty.
 */
using Fluidity.Volume;
using UnityEngine;

public class FluidityFixedVolume : MonoBehaviour
{
    public FluidVolume fluidVolume;

    void Start()
    {
        if (fluidVolume == null)
        {
            fluidVolume = GetComponent<FluidVolume>();
            if (fluidVolume == null)
            {
                Debug.LogError("FluidityFixedVolume failed to get volume.");
            }
        }
    }

    void OnDestroy()
    {
        if (fluidVolume != null)
        {
            fluidVolume.IsTranslatingFixedGrid = false;
        }
    }

    void Update()
    {
        if (fluidVolume == null)
        {
            // If no volume was found, each frame does nothing.
            return;
        }
        fluidVolume.IsTranslatingFixedGrid = true;
    }
}
