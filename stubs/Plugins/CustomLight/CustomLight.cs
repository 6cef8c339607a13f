// Stand-in of the Area Lights package: CustomLight holds its colour, intensity, range and tube length; nothing is lit.
using UnityEngine;

public class CustomLight : MonoBehaviour {
	public Color m_Color = Color.white;
	public float m_Intensity = 1f;
	public float m_Range = 10f;
	public float m_TubeLength;
}
