/*
 * Chooses at startup which camera object is active from the stored pollen_cameramode setting. All
 * three are deactivated first. Mode 0 forces the flat camera. Modes -1 (the default when the
 * setting is unset), 1, 2 and 3 enable VR and pick a rig by the headset model string, or fall back
 * to flat when no headset is present.
 */
using UnityEngine;
using UnityEngine.VR;

public class LoadCameraMode : MonoBehaviour 
{
    public GameObject normalCamera;
    public GameObject oculusRig;
    public GameObject steamVRRig;

	// Use this for initialization
	void Start () 
    {	
        int vrMode = Settings.GetIntDefault("pollen_cameramode", -1);
        normalCamera.SetActive(false);
        oculusRig.SetActive(false);
        steamVRRig.SetActive(false);
        Debug.Log("VR Mode: " + vrMode);
        // Values outside -1 to 3 match no case and leave all three objects inactive.
        switch (vrMode)
        {
            case -1:
            case 1:
            case 2:
            case 3:
                if (VRDevice.isPresent)
                {
                    VRSettings.enabled = true;
                    if (VRDevice.model.Contains("Oculus"))
                    {
                        oculusRig.SetActive(true);
                    }
                    else
                    {
                        steamVRRig.SetActive(true);
                    }
                }
                else
                {
                    VRSettings.enabled = false;
                    normalCamera.SetActive(true);
                }
                break;
            case 0:             // Flat Camera Mode
                VRSettings.enabled = false;
                normalCamera.SetActive(true);
                break;
        }
	}	
}
