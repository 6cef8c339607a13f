/*
 * Lights the X-ray's emissive material only while the machine is switched on and its room
 * behaviour is enabled. It updates the emission keyword and global illumination to match.
 */
using UnityEngine;

public class XRay : RoomBehaviour {

	public MeshRenderer emissiveSurface;

	public int materialID = 1;

	public bool isOn = true;

	public override void RoomActivation(bool enabled)
	{
		// Room activation drives enabled, so leaving the room darkens the surface without changing
		// isOn.
		base.enabled = enabled;
		UpdateSurface();
	}

	public void Toggle()
	{
		isOn = !isOn;
		if (isOn)
		{
			Sound.PlaySound("xray_machine_start", gameObject);
		}
		else
		{
			Sound.PlaySound("xray_machine_stop", gameObject);
		}
		UpdateSurface();
	}

	void UpdateSurface()
	{
		bool visible = isOn && enabled;
		Color c = !visible ? Color.black : Color.white;
		emissiveSurface.materials[materialID].SetColor("_EmissionColor", c);
		if (visible)
		{
			emissiveSurface.materials[materialID].EnableKeyword("_EMISSION");
		}
		else {
			emissiveSurface.materials[materialID].DisableKeyword("_EMISSION");
		}
		DynamicGI.SetEmissive(emissiveSurface, c);
	}
}
