/*
 * Singleton that holds the mixer groups and snapshots, and applies the saved volume and mute
 * settings when it wakes. OnAwake reads the mixer's master volume once into a static cache shared
 * by later instances. It then turns stored 0–100 percentages into 0–1 factors. A debug key
 * combination flips the OSP spatializer bypass.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioConfig : Singleton<AudioConfig>
{
	public AudioMixerGroup masterGroup;

	public AudioMixerGroup defaultGroup;

	public AudioMixerGroup breathingGroup;

	public AudioMixerGroup weirdShitGroup;

	public AudioMixerGroup musicGroup;

	public AudioMixerGroup baseAmbGroup;

	public AudioMixerGroup titanAmbGroup;

	public AudioMixerSnapshot snapShotNormal;

	public AudioMixerSnapshot snapShotRiftEffect;

	public AudioMixerSnapshot snapShotRiftTransition;

	public AudioMixerSnapshot snapShotBaseExplosion;

	public AudioMixerSnapshot snapShotLanding;

	public AudioMixerSnapshot snapShotMenu;

	public float defaultMasterVolume;

	public float generalVolume;

	public float musicVolume;

	/// <summary>
	/// NaN means the value has not been read yet.
	/// </summary>
	private static float mixerDefault = float.NaN;

	protected override void OnAwake()
	{
		// The mixer's own default, read once: scene changes lower the mixer's volume afterwards
		if (float.IsNaN(mixerDefault)) masterGroup.audioMixer.GetFloat("MasterVolume", out mixerDefault);
		defaultMasterVolume = mixerDefault;
		// A stored 75 becomes a master volume of 0.75.
		Sound.SetMasterVolume(Settings.GetFloatDefault("pollen_general_volume", 100f) * 0.01f, true);
		// Music volume is only stored here, not pushed to the mixer.
		musicVolume = Settings.GetFloatDefault("pollen_music_volume", 100f) * 0.01f;
		Sound.SetMute(Settings.GetBoolDefault("pollen_mute", false));
	}

	private void Start()
	{
		DebugInputManager.RequestKeyCode(KeyCode.O, this, KeyCode.RightShift, "Toggle audio spatialization");
	}

	private void Update()
	{
		if (DebugInputManager.GetKeyDown(KeyCode.O, this, KeyCode.RightShift))
		{
			ToggleSpatializer();
		}
	}

	public bool SpatializerOn()
	{
		// The spatializer counts as on when the OSP bypass is off.
		return !OSPManager.GetBypass();
	}

	public void SetSpatializer(bool on)
	{
		OSPManager.SetBypass(!on);
		// The log reads the bypass state back after setting it.
		Debug.Log("Audio spatializer: " + (OSPManager.GetBypass() ? "OFF" : "ON"));
	}

	public void ToggleSpatializer()
	{
		OSPManager.SetBypass(!OSPManager.GetBypass());
		Debug.Log("Audio spatializer: " + (OSPManager.GetBypass() ? "OFF" : "ON"));
	}
}
