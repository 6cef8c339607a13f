// Help in the VR menu: shows the hand control option and the rotation option only when they apply.
using UnityEngine;

public class VRMenuHelp : Singleton<VRMenuHelp> {
	public GameObject handOption;
	public GameObject rotOption;

	public void ShowHandOption(bool show) {
		if (handOption != null)
			handOption.SetActive(show);
	}

	public void ShowRotOption(bool show) {
		if (rotOption != null)
			rotOption.SetActive(show);
	}
}
