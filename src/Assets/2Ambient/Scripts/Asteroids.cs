/*
 * Hides its game object at start when the player camera mode is Oculus Rift or SteamVR.
 */
using UnityEngine;

public class Asteroids : MonoBehaviour 
{
	void Start () 
	{
		if(Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT || Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR)
		{
			this.gameObject.SetActive(false);
		}
	}
		
}
