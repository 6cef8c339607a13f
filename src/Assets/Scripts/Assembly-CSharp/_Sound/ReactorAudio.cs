/*
 * Matches reactor sounds to the rod and hatch animations. Awake stores the first rod animator's
 * sound and duration, silences every rod's own sound and registers ReactorRodAtMax, which chooses
 * a close, midway or far rod sound from the player's horizontal distance to center and the hatch
 * and door state. Only the close case gives the rods back their own sound. PlayPowerOnSounds stops
 * the rods, eases them to phase zero under a hiss, waits 4 s and restarts them with the full-power
 * duration.
 */
using System.Collections;
using UnityEngine;

public class ReactorAudio : Singleton<ReactorAudio>
{
	private const float FULL_POWER_ROD_ANIM_DURATION = 2.5f;

	public AnimateLocalPosition[] rodAnimators;

	public AnimateLocalRotation reactorHatch;

	public Transform center;

	public ReactorDoor corridorDoor;

	public Sound darkAircon;

	public Sound[] powerOnSounds;

	private string rodStartSound;

	private float rodPowerOffDuration;

	private void Awake()
	{
		// Indices 0 to 2 of powerOnSounds and index 0 of rodAnimators are used later, hence the
		// minimum of three.
		if (rodAnimators == null || reactorHatch == null || corridorDoor == null || center == null || rodAnimators.Length < 3 || powerOnSounds.Length < 3)
		{
			Debug.LogError("ReactorAudio: references missing!");
			Object.Destroy(this);
			return;
		}
		rodStartSound = rodAnimators[0].sound;
		rodPowerOffDuration = rodAnimators[0].duration;
		foreach (AnimateLocalPosition animateLocalPosition in rodAnimators)
		{
			animateLocalPosition.SetAnimationLoopAtMaxDelegate(ReactorRodAtMax);
			animateLocalPosition.sound = string.Empty;
			animateLocalPosition.duration = rodPowerOffDuration;
		}
	}

	private void Update()
	{
		// Hatch at phase zero gives darkAircon a 10 trigger distance, otherwise 20.
		if (reactorHatch.GetAnimationPhase() == 0f)
		{
			darkAircon.audioListenerTriggerDistance = 10f;
		}
		else
		{
			darkAircon.audioListenerTriggerDistance = 20f;
		}
	}

	public void ReactorRodAtMax(SimpleAnimator animator)
	{
		Vector3 flatOffset = Player.instance.transform.position - center.position;
		// Height is ignored so only horizontal distance counts.
		flatOffset.y = 0f;
		float magnitude = flatOffset.magnitude;
		// Close case: within 10 m with the hatch at least partly open, or the corridor door open
		// at any distance; 12 m with the door closed gives midway, 16 m gives far.
		if ((magnitude < 10f && reactorHatch.GetAnimationPhase() > 0f) || corridorDoor.IsOpen())
		{
			Sound.PlaySound("reactor_rod_close", animator.transform.position);
			foreach (AnimateLocalPosition animateLocalPosition in rodAnimators)
			{
				animateLocalPosition.sound = rodStartSound;
			}
		}
		else if (magnitude < 15f)
		{
			Sound.PlaySound("reactor_rod_midway", animator.transform.position);
			foreach (AnimateLocalPosition animateLocalPosition2 in rodAnimators)
			{
				animateLocalPosition2.sound = string.Empty;
			}
		}
		else
		{
			Sound.PlaySound("reactor_rod_far", animator.transform.position);
			foreach (AnimateLocalPosition animateLocalPosition3 in rodAnimators)
			{
				animateLocalPosition3.sound = string.Empty;
			}
		}
	}

	public void PlayPowerOnSounds()
	{
		powerOnSounds[0].Play();
		powerOnSounds[2].Play();
		foreach (AnimateLocalPosition animateLocalPosition in rodAnimators)
		{
			animateLocalPosition.StopAnimating();
		}
		StartCoroutine(SetRodsToFullPowerMode());
	}

	public void CalibrationPhase(int calibrated)
	{
		// Only the value 2 plays the middle power-on sound.
		if (calibrated == 2)
		{
			powerOnSounds[1].Play();
		}
	}

	private IEnumerator SetRodsToFullPowerMode()
	{
		bool resetting = true;
		Sound.SoundRef hiss = Sound.PlaySound("small_gas_leak", center.position);
		while (resetting)
		{
			bool allAtZero = true;
			foreach (AnimateLocalPosition animateLocalPosition in rodAnimators)
			{
				// Moves 0.3 phase per second, so a rod at phase 1 needs about 3.3 s; MoveTowards
				// lands exactly on 0, which lets the equality check end the loop.
				animateLocalPosition.SetPhase(Mathf.MoveTowards(animateLocalPosition.GetAnimationPhase(), 0f, Time.deltaTime * 0.3f));
				allAtZero = allAtZero && animateLocalPosition.GetAnimationPhase() == 0f;
			}
			yield return null;
			resetting = !allAtZero;
		}
		hiss.Stop();
		yield return new WaitForSeconds(4f);
		foreach (AnimateLocalPosition animateLocalPosition2 in rodAnimators)
		{
			animateLocalPosition2.duration = 2.5f;
			animateLocalPosition2.StartAnimatingWithDelays();
		}
	}

	public void SetRodAnimationDuration(bool fullPower)
	{
		foreach (AnimateLocalPosition animateLocalPosition in rodAnimators)
		{
			// Switches between the power-off duration stored in Awake and 2.5 s.
			animateLocalPosition.duration = ((!fullPower) ? rodPowerOffDuration : FULL_POWER_ROD_ANIM_DURATION);
		}
	}
}
