/*
 * Runs the hydroponics ambience: a background bed, intermittent machinery bursts, a humidifier
 * switching between high and low loops, and child RandomSounds components. The ambience starts and
 * stops when the room's active state changes, and Update skips everything while the "Base_amb" or
 * "Environment" bus is controlled. An intensity in [0, 1] rises slowly while the player is within
 * intensityIncreaseDistance and falls otherwise; it lengthens machinery bursts and shifts
 * humidifier timing and volume. At the end of each Update the volumes of the running sounds are
 * set from soundArea's current volume.
 */
using UnityEngine;

public class HydroponicsAmbientSounds : MonoBehaviour
{
	public Room hydroponics;

	public RandomSounds[] randomSounds;

	public SoundArea soundArea;

	public float intensity;

	public bool intensityEnabled = true;

	public float intensityIncreaseDistance = 11f;

	public float intensityIncreaseSpeed = 0.005f;

	public float intensityDecreaseSpeed = 0.02f;

	private bool hydroponicsActive;

	private Sound.SoundRef basicBg;

	private Sound.SoundRef machinerySound;

	private float machineryWaitTimer;

	private float machineryPlayTimer;

	private Sound.SoundRef humidifierLow;

	private Sound.SoundRef humidifierHigh;

	private bool humidifierOnHigh;

	private float humidifierTimer;

	private GameObject humidifierSoundSource;

	public static HydroponicsAmbientSounds instance;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		if (hydroponics == null)
		{
			hydroponics = RoomManager.instance.GetRoomByName("HubHydroponics");
			if (hydroponics == null)
			{
				Debug.LogError(base.name + ": Can't find hydroponics room.");
				Object.Destroy(this);
			}
		}
		randomSounds = GetComponentsInChildren<RandomSounds>();
		// First machinery burst starts after 1 s of active time.
		machineryWaitTimer = 1f;
		humidifierSoundSource = new GameObject("humidifier_sound");
		humidifierSoundSource.transform.parent = base.transform;
		humidifierSoundSource.transform.localPosition = Vector3.zero;
	}

	private void OnEnable()
	{
		// Resumes only if the room was active when last checked; OnDisable stops every loop.
		if (hydroponicsActive)
		{
			PlayAmbience();
		}
	}

	private void OnDisable()
	{
		StopAmbience();
	}

	private void Update()
	{
		if (Sound.IsBusBeingControlled("Base_amb") || Sound.IsBusBeingControlled("Environment"))
		{
			return;
		}
		// Comparing with the cached state makes PlayAmbience and StopAmbience run only on
		// transitions.
		if (hydroponics.IsActive() != hydroponicsActive)
		{
			hydroponicsActive = hydroponics.IsActive();
			if (hydroponicsActive)
			{
				PlayAmbience();
			}
			else
			{
				StopAmbience();
			}
		}
		if (hydroponicsActive)
		{
			if (intensityEnabled)
			{
				if (Vector3.Distance(base.transform.position, Player.instance.transform.position) < intensityIncreaseDistance)
				{
					// Rates are per second: with defaults, 0 to 1 takes 200 s near the player and
					// 1 to 0 takes 50 s away; with intensity disabled it falls within 2 s.
					intensity = Mathf.MoveTowards(intensity, 1f, Time.deltaTime * intensityIncreaseSpeed);
				}
				else
				{
					intensity = Mathf.MoveTowards(intensity, 0f, Time.deltaTime * intensityDecreaseSpeed);
				}
			}
			else
			{
				intensity = Mathf.MoveTowards(intensity, 0f, Time.deltaTime * 0.5f);
			}
			intensity = Mathf.Clamp01(intensity);
			if (basicBg != null && basicBg.IsPlaying())
			{
				basicBg.SetVolume(0.5f + intensity * 0.5f);
			}
			// Machinery alternates between a play countdown, which ends in a fade and a 3 to 8 s
			// wait, and a wait countdown, which starts a new burst.
			if (machineryPlayTimer > 0f)
			{
				machineryPlayTimer -= Time.deltaTime;
				if (machineryPlayTimer <= 0f)
				{
					machinerySound.Fadeout(0.5f + Random.value * 1.5f);
					machineryWaitTimer = Random.Range(3f, 8f);
				}
			}
			else if (machineryWaitTimer > 0f)
			{
				machineryWaitTimer -= Time.deltaTime;
				if (machineryWaitTimer <= 0f)
				{
					if (machinerySound != null && machinerySound.IsPlaying())
					{
						machinerySound.Stop();
					}
					// Each burst comes from a random offset of up to 1 m per axis.
					machinerySound = Sound.PlaySound("amb_hydrophonics_machinery", base.gameObject.transform.position + new Vector3(Random.value * 2f - 1f, Random.value * 2f - 1f, Random.value * 2f - 1f));
					machinerySound.FadeIn(0.5f + Random.value * 1.5f);
					// Burst length is 2 + Random.Range(1, 6) * intensity: intensity 0.5 with a
					// roll of 4 gives 4 s, and intensity 0 always gives 2 s.
					machineryPlayTimer = 2f + Random.Range(1f, 6f) * intensity;
				}
			}
			// humidifierTimer starts at 0 and humidifierOnHigh at false, so the first active frame
			// switches to the high loop.
			humidifierTimer -= Time.deltaTime;
			if (humidifierTimer <= 0f)
			{
				humidifierOnHigh = !humidifierOnHigh;
				humidifierSoundSource.transform.localPosition = new Vector3(Random.value * 2f - 1f, Random.value * 2f - 1f, Random.value * 2f - 1f);
				Sound.PlaySound("hydrophonics_humidifier_on-off", humidifierSoundSource, (0.7f + intensity * 0.7f) * soundArea.GetCurrentVolume());
				if (humidifierOnHigh)
				{
					if (humidifierLow != null && humidifierLow.IsPlaying())
					{
						humidifierLow.Stop();
					}
					humidifierHigh = Sound.PlaySound("hydrophonics_humidifier_high", humidifierSoundSource, 0.4f + intensity * 0.6f);
					// High phase is 2 + Random.Range(2, 4) * 1.5 * intensity²: intensity 1 with a
					// roll of 3 gives 6.5 s, and intensity 0 gives 2 s.
					humidifierTimer = 2f + Random.Range(2f, 4f) * (intensity * intensity * 1.5f);
				}
				else
				{
					if (humidifierHigh != null && humidifierHigh.IsPlaying())
					{
						humidifierHigh.Stop();
					}
					humidifierLow = Sound.PlaySound("hydrophonics_humidifier_low", humidifierSoundSource, 0.7f + intensity * 0.3f);
					// Low phase is 4 + Random.Range(2, 6) * (1 - intensity): intensity 0 with a
					// roll of 4 gives 8 s, and intensity 1 gives 4 s.
					humidifierTimer = 4f + Random.Range(2f, 6f) * (1f - intensity);
				}
			}
		}
		// Runs whether or not the room is active.
		foreach (RandomSounds sound in randomSounds)
		{
			sound.SetVolume(soundArea.GetCurrentVolume());
		}
		if (basicBg != null && basicBg.IsPlaying())
		{
			basicBg.SetVolume(soundArea.GetCurrentVolume());
		}
		if (machinerySound != null && machinerySound.IsPlaying())
		{
			machinerySound.SetVolume(soundArea.GetCurrentVolume());
		}
		if (humidifierLow != null && humidifierLow.IsPlaying())
		{
			humidifierLow.SetVolume(soundArea.GetCurrentVolume());
		}
		if (humidifierHigh != null && humidifierHigh.IsPlaying())
		{
			humidifierHigh.SetVolume(soundArea.GetCurrentVolume());
		}
	}

	private void PlayAmbience()
	{
		if (basicBg == null)
		{
			// Created once; later activations replay the same reference.
			basicBg = Sound.PlaySound("amb_hydrophonics_bg", base.gameObject, 0.5f * soundArea.GetCurrentVolume());
		}
		else if (!basicBg.IsPlaying())
		{
			basicBg.Play();
		}
		foreach (RandomSounds obj in randomSounds)
		{
			obj.enabled = true;
		}
	}

	private void StopAmbience()
	{
		if (basicBg != null && basicBg.IsPlaying())
		{
			basicBg.Stop();
		}
		if (machinerySound != null && machinerySound.IsPlaying())
		{
			machinerySound.Stop();
		}
		if (humidifierLow != null && humidifierLow.IsPlaying())
		{
			humidifierLow.Stop();
		}
		if (humidifierHigh != null && humidifierHigh.IsPlaying())
		{
			humidifierHigh.Stop();
		}
		foreach (RandomSounds obj in randomSounds)
		{
			obj.enabled = false;
		}
	}
}
