/*
 * Lights the emissive second material only while every switch sits at its original transform. With
 * no switches, it stays lit.
 */
using UnityEngine;

public class WeatherStationSlave : MonoBehaviour {

	public MeshRenderer meshRenderer;

	public GeneralInteraction[] switches;

	public Color emissionColor;

	bool isOn = true;

	// Use this for initialization
	void Start () {
		UpdateEmissive();
	}
	
	public void Switch()
	{
		isOn = true;
		for(int i = 0; i < switches.Length; i++)
		{
			if (!switches[i].IsAtOriginalTransform())
			{
				isOn = false;
				break;
			}
		}
		UpdateEmissive();
	}

	void UpdateEmissive()
	{
		// Material index 1 must exist on the renderer.
		meshRenderer.materials[1].SetColor("_EmissionColor", !isOn ? Color.black : emissionColor);
	}
}
