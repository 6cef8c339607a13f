/*
 * Each use flips isOn, rotating forward to switch on and back to switch off.
 */
using UnityEngine;

public class ToggleUse : SecondaryUse {
	
	public AnimateLocalRotation animateLocalRot;
	private bool isOn;

	public override void Awake()
	{
		isDefault = false;
	}

	public bool GetIsOn()
	{
		return isOn;
	}

	public override void Use()
	{
		PlayUseSounds();
		// Presses mid-rotation only play sounds; the state stays.
		if (animateLocalRot != null && !animateLocalRot.IsAnimating ()) {
			if (!isOn) {
				animateLocalRot.StartAnimating ();
				isOn = true;
			} else {
				animateLocalRot.StartAnimatingReverse ();
				isOn = false;
			}
		}
	}
}
