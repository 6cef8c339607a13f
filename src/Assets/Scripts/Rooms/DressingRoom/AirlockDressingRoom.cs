/*
 * Keeps the airlock room's active state matching the airlock dressing room, checked every frame
 * while in the DARK dimension. On a dimension change that leaves it in LIGHT, it deactivates the
 * airlock room. A missing room reference logs an error and removes the component.
 */
using UnityEngine;

public class AirlockDressingRoom : MonoBehaviour
{
	public Room airlockDressingRoom;
	public Room airlockRoom;

	private void Start ()
	{
		if (airlockDressingRoom == null || airlockRoom == null)
		{
			Debug.LogError ("AirlockDressingRoom: rooms not set!");
			Destroy (this);
		}

		DimensionManager.instance.AddDimensionChangeCallback (DimensionChanged);
	}

	private void Update ()
	{
		if (DimensionManager.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			if (airlockDressingRoom.IsActive () != airlockRoom.IsActive ())
			{
				airlockRoom.Activate (airlockDressingRoom.IsActive ());
			}
		}
	}

	public void DimensionChanged (DimensionManager.Dimension newDimension)
	{
		if (DimensionManager.instance.currentDimension == DimensionManager.Dimension.LIGHT)
		{
			airlockRoom.Activate (false);
		}
	}
}
