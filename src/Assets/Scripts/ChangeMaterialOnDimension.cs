/*
 * Swaps one material slot of a mesh renderer between two materials, depending on the dimension
 * reported by DimensionManager. On Awake it registers UpdateEmission for dimension changes and
 * applies the current dimension straight away, so the slot is correct from the start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeMaterialOnDimension : MonoBehaviour 
{
	public MeshRenderer meshRenderer;
    public int materialIndex = 0;
	public Material matInLight;
	public Material matInBlack;
    
    // Use this for initialization
    void Awake()
	{
		// Uses the renderer on the same GameObject when none is assigned in the inspector.
		if(meshRenderer == null)
		{
			meshRenderer = GetComponent<MeshRenderer>();
		}

        if(DimensionManager.instance != null)
        {
            DimensionManager.instance.AddDimensionChangeCallback(UpdateEmission);
            UpdateEmission(DimensionManager.instance.currentDimension);
        }
	}
    
    public void UpdateEmission(DimensionManager.Dimension newDimension)
    {
		if(meshRenderer != null)
		{
			// Any dimension other than LIGHT selects matInBlack.
			Material material = newDimension == DimensionManager.Dimension.LIGHT ? matInLight : matInBlack;

			if(material != null)
			{
                // The slot is replaced in the array and the whole array is assigned back, so the
                // renderer picks up the change.
                Material[] mats = meshRenderer.sharedMaterials;
                mats[materialIndex] = material;
				meshRenderer.sharedMaterials = mats;
			}
			else
			{
				Debug.LogWarning("ChangeMaterialOnDimension: Null material.", gameObject);
			}
		}
		else
		{
			Debug.LogWarning("ChangeMaterialOnDimension: Null renderer.", gameObject);
		}

    }
}
