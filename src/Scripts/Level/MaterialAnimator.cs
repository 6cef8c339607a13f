/*
 * Writes a float into a named shader property every frame. In play mode the renderer gets a
 * material instance from MaterialManager. In edit mode the shared material is edited directly, and
 * only when executeInEditMode is set, so every object using that material shows the change.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class MaterialAnimator : MonoBehaviour
{
	public enum PropertyType
	{
		Float
	}

	public PropertyType propertyType;
	public string propertyName;

	public float propertyFloatValue;

	Material material;

	public bool executeInEditMode = false;

	void Awake()
	{
		MeshRenderer renderer = GetComponent<MeshRenderer>();
		if (!renderer)
		{
			Destroy(this);
			return;
		}

		if (Application.isPlaying)
		{
			renderer.material = MaterialManager.instance.GetMaterialInstance(renderer.sharedMaterial);

			material = renderer.material;
		}
		else
		{
			material = renderer.sharedMaterial;
		}
	}

	void Update()
	{
		if (!Application.isPlaying && !executeInEditMode)
			return;

		UpdateProperty();
	}

	public void UpdateProperty()
	{
		if (material == null)
			return;

		switch (propertyType)
		{
			case PropertyType.Float:
				material.SetFloat(propertyName, propertyFloatValue);
				break;
		}
	}
}
