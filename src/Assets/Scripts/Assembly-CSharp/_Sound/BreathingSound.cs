/*
 * Plays the player's alternating inhale and exhale sounds, choosing slow, medium, fast or panic
 * variants from an excitement level that decays toward minExcitement. Update starts one
 * WaitAndPlaySound coroutine at a time while breathing is on, the screen camera is in use and no
 * quiet period is running. The coroutine waits out the current clip plus a pause that shrinks as
 * excitement rises, sets the "Breathing" bus volume from visor, light pressure, presence and
 * excitement, then plays the next half-breath. With entity presence above zero, the same clip is
 * also played through a second AudioSource with a short, slowly modulated delay, giving a
 * flanger-like doubling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreathingSound : MonoBehaviour
{
	public delegate void ExhaleCallback(string sound);

	private bool breathingOn = true;

	private bool inhale = true;

	public static BreathingSound instance;

	private float excitement;

	public float minExcitement;

	public const float MAX_EXCITEMENT = 8f;

	public bool enablePanicSounds;

	private bool waiting;

	private float entityPresence;

	private AudioSource flangerSource;

	private float silentTimer;

	private Sound.SoundRef currentSound;

	/// <summary>
	/// Each Min value applies at entity presence 0 and each Max at presence 1, blended by Lerp in
	/// GetFlangerDelayAtTime.
	/// </summary>
	private float flDelayMax = 0.011f;

	private float flModWidthMax = 0.005f;

	private float flModHZMax = 0.15f;

	private float flDelayMin = 0.02f;

	private float flModWidthMin = 0.001f;

	private float flModHZMin = 0.5f;

	private List<ExhaleCallback> exhaleCallback = new List<ExhaleCallback>();

	private void Awake()
	{
		instance = this;
		flangerSource = base.gameObject.AddComponent<AudioSource>();
		flangerSource.outputAudioMixerGroup = Singleton<AudioConfig>.instance.breathingGroup;
	}

	private void Start()
	{
		if (Sound.RequestBusControl("Breathing", instance, 10))
		{
			Sound.SetBusVolume("Breathing", 0f, this);
		}
	}

	public void AddExhaleCallback(ExhaleCallback cb)
	{
		if (!exhaleCallback.Contains(cb))
		{
			exhaleCallback.Add(cb);
		}
	}

	public void RemoveExhaleCallback(ExhaleCallback cb)
	{
		if (exhaleCallback.Contains(cb))
		{
			exhaleCallback.Remove(cb);
		}
	}

	public static void Enable(bool enable)
	{
		if (instance != null)
		{
			instance.breathingOn = enable;
			if (enable)
			{
				// Resuming always begins with an inhale.
				instance.inhale = true;
			}
		}
	}

	public static void SetExcitement(float amount)
	{
		instance.excitement = Mathf.Clamp(amount, instance.minExcitement, MAX_EXCITEMENT);
	}

	public static void AddExcitement(float amount)
	{
		// Only the upper bound is applied here; Update raises the value back to minExcitement on
		// its next frame.
		instance.excitement = Mathf.Min(instance.excitement + amount, MAX_EXCITEMENT);
	}

	public static void ClearExcitement()
	{
		instance.excitement = instance.minExcitement;
	}

	public static void VisorChange(bool on)
	{
		if (Sound.RequestBusControl("Breathing", instance, 10))
		{
			if (on)
			{
				Sound.FadeBusToVolume("Breathing", 0.4f, 0.5f, instance);
			}
			else
			{
				Sound.FadeBusToVolume("Breathing", 0.02f, 0.5f, instance);
			}
			Sound.ReleaseBusControl("Breathing", instance);
		}
	}

	public static void SetQuiet(float duration)
	{
		instance.silentTimer = duration;
		// Cancels any pending WaitAndPlaySound; clearing waiting lets Update schedule again once
		// silentTimer runs out.
		instance.StopAllCoroutines();
		if (instance.currentSound != null)
		{
			instance.currentSound.Fadeout(0.2f);
		}
		if (instance.flangerSource.isPlaying)
		{
			instance.flangerSource.Stop();
		}
		instance.waiting = false;
	}

	private void Update()
	{
		// Decays 0.9 per second, so going from 8 to 0 takes about 8.9 s.
		excitement = Mathf.Max(excitement - Time.deltaTime * 0.9f, minExcitement);
		if (silentTimer > 0f)
		{
			silentTimer -= Time.deltaTime;
		}
		else if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA && breathingOn && !waiting)
		{
			waiting = true;
			StartCoroutine(WaitAndPlaySound());
		}
	}

	private IEnumerator WaitAndPlaySound()
	{
		if (currentSound != null && currentSound.IsPlaying())
		{
			// Pause after the clip is clamp01(1 - excitement / 4) * 2: excitement 0 adds 2 s, 2
			// adds 1 s, 4 or more adds none.
			yield return new WaitForSeconds(currentSound.GetClipLength() - currentSound.GetPlaybackPos() + Mathf.Clamp01(1f - excitement / 4f) * 2f);
		}
		// The bus volume is changed only when control is granted, and control is released right
		// afterwards.
		if (Singleton<Helmet>.instance != null && Sound.RequestBusControl("Breathing", this, 1))
		{
			if (!Singleton<Helmet>.instance.visorOn)
			{
				if (entityPresence > 0f)
				{
					Sound.SetBusVolume("Breathing", 0.2f, this);
				}
				else if (excitement > 3f)
				{
					Sound.FadeBusToVolume("Breathing", 0.06f, 0.5f, this);
				}
				else if (excitement > 1f)
				{
					Sound.FadeBusToVolume("Breathing", 0.03f, 1f, this);
				}
				else
				{
					Sound.FadeBusToVolume("Breathing", 0f, 2.5f, this);
				}
			}
			else if (entityPresence > 0f || Singleton<Helmet>.instance.lightPressure.isOn)
			{
				Sound.SetBusVolume("Breathing", 0.3f, this);
			}
			else if (excitement > 3f)
			{
				Sound.FadeBusToVolume("Breathing", 0.1f, 0.5f, this);
			}
			else
			{
				Sound.FadeBusToVolume("Breathing", 0.09f, 0.5f, this);
			}
			Sound.ReleaseBusControl("Breathing", this);
		}
		if (inhale)
		{
			PlayInhale();
		}
		else
		{
			PlayExhale();
		}
		// Flipping after playing makes inhale and exhale alternate.
		inhale = !inhale;
		waiting = false;
	}

	private void PlayInhale()
	{
		if (excitement > 6.5f && enablePanicSounds)
		{
			PlaySound("breath_panic");
		}
		else if (excitement > 4f)
		{
			PlaySound("breath_fast_inhale");
		}
		else if (excitement > 2f)
		{
			PlaySound("breath_medium_inhale");
		}
		else
		{
			PlaySound("breath_slow_inhale");
		}
	}

	private void PlayExhale()
	{
		string sound = string.Empty;
		if (excitement > 6.5f && enablePanicSounds)
		{
			sound = "breath_panic";
		}
		else if (excitement > 4f)
		{
			sound = "breath_fast_exhale";
		}
		else if (excitement > 2f)
		{
			sound = "breath_medium_exhale";
		}
		else
		{
			sound = "breath_slow_exhale";
		}
		if (exhaleCallback != null)
		{
			// Callbacks get the base name, before the gender suffix and suit prefix are added.
			foreach (ExhaleCallback item in exhaleCallback)
			{
				item(sound);
			}
		}
		PlaySound(sound);
	}

	private void PlaySound(string sound)
	{
		// Pitch drops with presence: presence 1 gives 0.5.
		float pitch = 1f - entityPresence * 0.5f;
		sound += ((!Global.isFemale) ? "_m" : "_f");
		if (Singleton<Helmet>.instance != null && Singleton<Helmet>.instance.visorOn)
		{
			// With the visor on, "breath_slow_exhale_m" becomes "breath_suit_slow_exhale_m".
			sound = sound.Replace("breath_", "breath_suit_");
		}
		currentSound = Sound.PlaySound(sound, 1f, pitch);
		if (entityPresence > 0f)
		{
			AudioClip audioClip = currentSound.GetAudioClip();
			flangerSource.clip = audioClip;
			flangerSource.volume = entityPresence * 0.5f * currentSound.GetVolume();
			float flangerDelayAtTime = GetFlangerDelayAtTime(Time.time);
			// Length the doubled copy must span so that its delay at the end matches the modulated
			// delay then; pitch is clip length over that span, e.g. a 2 s clip whose delay grows
			// by 0.002 s gives a span of 2.002 s and a pitch of about 0.999.
			float num = currentSound.GetClipLength() + (GetFlangerDelayAtTime(Time.time + flangerDelayAtTime + currentSound.GetClipLength()) - flangerDelayAtTime);
			flangerSource.pitch = currentSound.GetClipLength() / num;
			flangerSource.PlayDelayed(flangerDelayAtTime);
		}
	}

	public float GetEntityPresence()
	{
		return entityPresence;
	}

	public void SetEntityPresence(float amount)
	{
		entityPresence = amount;
	}

	private float GetFlangerDelayAtTime(float time)
	{
		float delay = Mathf.Lerp(flDelayMin, flDelayMax, entityPresence);
		float modHz = Mathf.Lerp(flModHZMin, flModHZMax, entityPresence);
		float modWidth = Mathf.Lerp(flModWidthMin, flModWidthMax, entityPresence);
		// At presence 0 this is 0.02 ± 0.001 s swinging at 0.5 Hz; at presence 1, 0.011 ± 0.005 s
		// at 0.15 Hz.
		return delay + Mathf.Sin(time * Mathf.PI * 2f * modHz) * modWidth;
	}
}
