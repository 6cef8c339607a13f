/*
 * Drives a two-panel projection screen. The selected ScreenSetting's texture is put on both panel
 * materials as emission, split into halves when it is stereo, and is also used as the light-shaft
 * cookie. Its colours tint every Light under the floor and roof roots, and then the reflection
 * probe is re-rendered. Selecting, unlocking, power and ambient toggles all pass through
 * SetScreen, ApplySettings, UpdateAmbient and UpdateEnabledLeds, which share the screenIndex,
 * hasPower and hasAmbient fields and each screen's isEnabled flag. The save system stores and
 * restores those same fields under the id built in InitPersistent, and Load reapplies them to the
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WallProjector : MonoBehaviour, IPersistent {

	[System.Serializable]
	public class ScreenSetting
	{
		public string name;
		public Texture2D mono;
		public Texture2D stereo;
		public string audio;
        public Color roofLightColor;
        public Color floorLightColor;
		public bool isEnabled;
		public LedLight enabledLed;
		public SyncedAudioGroup audioTrack;
	}

	public ScreenSetting[] screens;

	/// <summary>
	/// Index into screens of the current setting; ApplySettings callers, Load and ToggleAmbient
	/// index screens with it directly.
	/// </summary>
	int screenIndex = 0;

	public ReflectionProbe roomProbe;

	public MeshRenderer screenLeft;

	public MeshRenderer screenRight;

	public Transform floorLightRoot;

	public Transform roofLightRoot;

	public LightShafts spotLightShafts;

	/// <summary>
	/// Set once Start has applied the first setting, so OnEnable, which Unity also calls before the
	/// first Start, reapplies only on later enables.
	/// </summary>
	bool started;

	public WallProjectorBay bay;

	string saveId;

	bool hasPower = true;

	bool hasAmbient = true;

	public string GetUniqueID()
	{
		return saveId;
	}
	
	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentBool(hasPower, "hasPower", ref data);
		SaveManager.SavePersistentBool(hasAmbient, "hasAmbient", ref data);
		SaveManager.SavePersistentInt(screenIndex, "screenIndex", ref data);
		for (int i = 0; i < screens.Length; i++)
		{
			// One key per array entry, such as "screen0Enabled" or "screen1Enabled"; Load reads
			// the same keys by position, so reordering screens changes which unlock each saved
			// flag restores.
			SaveManager.SavePersistentBool(screens[i].isEnabled, ("screen" + i + "Enabled"), ref data);
		}
		return data;
	}
	
	public void Load(Dictionary<string, string> data)
	{
		hasPower = SaveManager.LoadPersistentBool("hasPower", ref data);
		hasAmbient = SaveManager.LoadPersistentBool("hasAmbient", ref data);
		screenIndex = SaveManager.LoadPersistentInt("screenIndex", ref data);
		for (int i = 0; i < screens.Length; i++)
		{
			if (SaveManager.LoadPersistentBool(("screen" + i + "Enabled"), ref data))
			{
				screens[i].isEnabled = true;
			}
			else screens[i].isEnabled = false;
		}

		// Forced, so the saved screen's texture shows even if that screen is locked, the bay is
		// open or power is off.
		ApplySettings(screens[screenIndex], true);

		if (!hasPower)
		{
			// UpdatePower(true) with power off forces screen 0, turns every LED off and blacks out
			// the lights.
			UpdatePower(true);
			powerButton.SetValue(1.0f);
		}
		else
		{
			UpdateEnabledLeds();
		}

		bay.LoadDias();
	}
	
	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		// GetUniqueID returns this value, so InitPersistent must run before the save system asks
		// for the id.
		saveId = "wallprojector_" + SaveManager.CreateIDForStaticGameObject(gameObject);
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	// Use this for initialization
	void Start ()
	{
		ApplySettings(screens[screenIndex]);
		started = true;
	}

	// Settings are applied in OnEnable if the script object has already been enabled once.
	void OnEnable()
	{
		if (started)
		{
			ApplySettings(screens[screenIndex], true);
		}
		// Runs on every enable, including the first; it does nothing while power is off.
		UpdateEnabledLeds();
	}

	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	// Apply the interface settings and material textures.
	bool ApplySettings(ScreenSetting screen, bool force = false)
	{
		// Without force, a locked screen, an open bay or no power only disables the light shafts
		// and returns false; the panel textures keep their previous content and SetScreen then
		// skips audio.
		if ((!screen.isEnabled || bay.isOpen || !hasPower) && !force)
		{
			if (spotLightShafts != null)
				spotLightShafts.enabled = false;
			return false;
		}

		// For stereo, both panels get the same texture: the left one samples u 0 to 0.5 (offset 0,
		// scale 0.5) and the right one samples u 0.5 to 1 (offset 0.5, scale 0.5). Mono shows the
		// whole texture on both.
		if (screen.stereo != null)
		{
			screenLeft.material.SetTexture("_EmissionMap", screen.stereo);
			screenRight.material.SetTexture("_EmissionMap", screen.stereo);

			screenLeft.material.mainTextureOffset = new Vector2(0, 0);
			screenLeft.material.mainTextureScale = new Vector2(0.5f, 1);
			screenRight.material.mainTextureOffset = new Vector2(0.5f, 0);
			screenRight.material.mainTextureScale = new Vector2(0.5f, 1);
			
			if (spotLightShafts != null)
			{
				spotLightShafts.m_ColorCookie = screen.stereo;
			}
		}
		else
		{
			screenLeft.material.SetTexture("_EmissionMap", screen.mono);
			screenRight.material.SetTexture("_EmissionMap", screen.mono);

			screenLeft.material.mainTextureOffset = new Vector2(0, 0);
			screenLeft.material.mainTextureScale = new Vector2(1, 1);
			screenRight.material.mainTextureOffset = new Vector2(0, 0);
			screenRight.material.mainTextureScale = new Vector2(1, 1);

			if (spotLightShafts != null)
			{
				spotLightShafts.m_ColorCookie = screen.mono;
			}
		}
		UpdateAmbient(screen);
		return true;
	}
	

	void UpdateAmbient(ScreenSetting screen)
	{
		// Lights need both ambient and power; when off they are recoloured black rather than
		// disabled.
		bool lightsOn = hasAmbient && hasPower;
		if (spotLightShafts != null)
			spotLightShafts.enabled = lightsOn;
		Utils.TraverseHierarchy(floorLightRoot, delegate(Transform v) {
			Light l = v.GetComponent<Light>();
			if (l != null)
			{
				l.color = !lightsOn ? Color.black : screen.floorLightColor;
			}
		});
		Utils.TraverseHierarchy(roofLightRoot, delegate(Transform v) {
			Light l = v.GetComponent<Light>();
			if (l != null)
			{
				l.color = !lightsOn ? Color.black : screen.roofLightColor;
			}
		});
		// The probe is re-rendered because the light colours feeding the room reflections may have
		// changed.
		UpdateRoomProbe();
	}

	void UpdateEnabledLeds()
	{
		if (!hasPower)
		{
			return;
		}
		for (int i = 0; i < screens.Length; i++)
		{
			if (screens[i].enabledLed != null)
			{
				if (screens[i].isEnabled)
				{
					screens[i].enabledLed.SetOn();
				}
				else
				{
					screens[i].enabledLed.SetOff();
				}
			}
		}
	}

	void UpdateRoomProbe()
	{
		// Skipped when the GameObject is inactive, since Unity cannot start a coroutine on an
		// inactive object.
		if (roomProbe != null && gameObject.activeSelf)
		{
			// Restarting by name stops a refresh that is still running, so a new change starts a
			// fresh pair of renders.
			StopCoroutine("RoomProbeUpdate");
			StartCoroutine("RoomProbeUpdate");
		}
		else return;
	}

	IEnumerator RoomProbeUpdate()
	{
		// Renders the probe twice in sequence. Each pass waits until IsFinishedRendering reports
		// done and then one more frame.
		for (int i = 0; i < 2; i++)
		{
			int id = roomProbe.RenderProbe();
			while (!roomProbe.IsFinishedRendering(id))
			{
				yield return null;
			}

			yield return null;
		}
	}

	// Settings unlocking
	public void EnableScreenOne()
	{
		// Unlocks screens 1 to 5 only; this only relights the LEDs and does not switch to the
		// unlocked screen.
		screens[1].isEnabled = true;
		UpdateEnabledLeds();
	}

	public void EnableScreenTwo()
	{
		screens[2].isEnabled = true;
		UpdateEnabledLeds();
	}

	public void EnableScreenThree()
	{
		screens[3].isEnabled = true;
		UpdateEnabledLeds();
	}

	public void EnableScreenFour()
	{
		screens[4].isEnabled = true;
		UpdateEnabledLeds();
	}

	public void EnableScreenFive()
	{
		screens[5].isEnabled = true;
		UpdateEnabledLeds();
	}

	// Setting changing
	public void SetScreenZero()
	{
		SetScreen(0);
	}

	public void SetScreenOne()
	{
		SetScreen(1);
	}

	public void SetScreenTwo()
	{
		SetScreen(2);
	}

	public void SetScreenThree()
	{
		SetScreen(3);
	}

	public void SetScreenFour()
	{
		SetScreen(4);
	}

	public void SetScreenFive()
	{
		SetScreen(5);
	}

	void SetScreen(int i, bool force = false)
	{
		// The old audio is stopped before screenIndex changes, because StopAudio reads
		// screenIndex. Force bypasses the power, bay and unlock checks.
		if ((hasPower && !bay.isOpen && screens[i].isEnabled) || force)
		{
			StopAudio();
			screenIndex = i;
			if (ApplySettings(screens[screenIndex], force))
				PlayAudio();
		}
	}

	void PlayAudio()
	{
		if (screenIndex >= 0 && screenIndex < screens.Length)
		if (screens[screenIndex].audioTrack != null)
		{
			screens[screenIndex].audioTrack.Play();
		}
	}

	void StopAudio()
	{
		if (screenIndex >= 0 && screenIndex < screens.Length)
		if (screens[screenIndex].audioTrack != null && screens[screenIndex].audioTrack.IsPlaying())
		{
			screens[screenIndex].audioTrack.Stop();
		}
	}

	/// <summary>
	/// Power is not checked here; UpdateAmbient still keeps the lights black while power is off.
	/// </summary>
	public void ToggleAmbient()
	{
		hasAmbient = !hasAmbient;
		UpdateAmbient(screens[screenIndex]);
	}

	public GeneralInteraction powerButton;

	public void TogglePower()
	{
		hasPower = !hasPower;
		UpdatePower(true);
	}

	/// <summary>
	/// With power off, screen 0 is applied with force, so its texture always shows, and
	/// UpdateAmbient is called again to black out the lights. With power on, the LEDs are refreshed
	/// and screen 0 is selected without force, so it applies only if it is unlocked and the bay is
	/// closed.
	/// </summary>
	void UpdatePower(bool force = false)
	{
		if (!hasPower)
		{
			SetScreen(0, force);
			for (int i = 0; i < screens.Length; i++)
			{
				if (screens[i].enabledLed != null)
				{
					screens[i].enabledLed.SetOff();
				}
			}
			// Turns the lights black even when SetScreen was called without force and
			// ApplySettings returned early.
			UpdateAmbient(screens[screenIndex]);
		}
		else
		{
			UpdateEnabledLeds();
			SetScreenZero();
		}
	}
}
