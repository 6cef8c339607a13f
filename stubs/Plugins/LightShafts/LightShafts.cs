// Stand-in of the Light Shafts effect: holds its colour cookie and the global quality.
using UnityEngine;

public class LightShafts : MonoBehaviour {
	public static int quality = 1;
	public Texture m_ColorCookie;
}
