/*
 * Drives a wheel-operated machine from the wheel's completion value p (0 to 1). The gauges follow
 * p, and the four masts rise one after another, each over its own quarter of p. Near full
 * completion the running machinery, warning light, tutorial and loop sound shut down, and they
 * start again if p falls back.
 */
using UnityEngine;

public class AtmosPuzzle : MonoBehaviour 
{
	public WheelInteraction wheelInteraction;
	public AnimateLocalPosition mastA;
	public AnimateLocalPosition mastB;
	public AnimateLocalPosition mastC;
	public AnimateLocalPosition mastD;
	public AnimateLocalRotation heightMeter;
	public AnimateLocalRotation speedMeter;
	public AnimateLocalRotation speedMeterChild;
	public AnimateLocalRotation aparatus1;
	public RotateGameObject aparatus2;
	public RotateGameObject aparatus3;
	public LedLight warningLed;
	public TutorialPopUp tutorial;
	public Sound machinerySound;

	private void Start()
	{
		// Matches the duration 0.5 + p that UpdateMast sets at p = 1.
		speedMeterChild.duration = 1.5f;
	}

	private void UpdateMast()
	{
		float p = wheelInteraction.GetCompletionPercentage();
		heightMeter.SetPhase(p);
		speedMeter.SetPhase(p);
		speedMeterChild.duration = 0.5f + p;
		// Each mast covers a quarter of the range: at p = 0.6, A and B are at 1, C is at 0.4 and D
		// is at 0.
		mastA.SetPhase(Mathf.Clamp01(p/0.25f));
		mastB.SetPhase(Mathf.Clamp01((p-0.25f)/0.25f));
		mastC.SetPhase(Mathf.Clamp01((p-0.5f)/0.25f));
		mastD.SetPhase(Mathf.Clamp01((p-0.75f)/0.25f));

		// The gap between 0.95 and 0.96 stops the two branches from flipping back and forth on
		// every call near the top.
		if(p > 0.96f && aparatus1.IsAnimating())
		{
			aparatus1.StopAnimating();
			aparatus2.enabled = false;
			aparatus3.enabled = false;
			warningLed.SetOff();
			tutorial.HidePermanently();
			speedMeterChild.StopAnimating();
			Sound.PlaySound("weather_station_power_down", wheelInteraction.transform.position);
			machinerySound.playBasedOnAudioListenerDistance = false;
			machinerySound.Stop();
		}else if(p < 0.95f && !aparatus1.IsAnimating())
		{
			aparatus1.ContinueAnimating(false);
			aparatus2.enabled = true;
			aparatus3.enabled = true;
			warningLed.SetOn();
			speedMeterChild.ContinueAnimating(false);
		}
	}
}
