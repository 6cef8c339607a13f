/*
 * Turns the meter to match the interaction's completion percentage, at start and on each
 * UpdateMeter call.
 */
using UnityEngine;

public class WallPipe : MonoBehaviour {

	public AnimateLocalRotation meterRotation;

	public GeneralInteraction meterInteraction;

	// Use this for initialization
	void Start ()
	{
		UpdateMeter();
	}

	public void UpdateMeter()
	{
		meterRotation.SetPhase(meterInteraction.GetCompletionPercentage());
	}
}
