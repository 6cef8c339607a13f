/*
 * Runs a one-off power-up scene for a station interior and keeps its doors, lights, sound and
 * screen in step with where the player stands. Pulling the power lever fully calls SetPowerOn,
 * which starts PowerOnSequence; that lights lamps and LEDs outward from the lever, then starts
 * CommStationEvents, which types two localized messages, plays a voice-over, re-enables the inner
 * door and starts TruthMode. A private State value moves through START, POWER_ON, VO_PLAYING and
 * VO_PLAYED along this path and is saved with the power flag through IPersistent. Door moves
 * toggle interior renderers and ambience, and DoorAnimationDone settles visibility once door1
 * stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CommStation : Singleton<CommStation>, IPersistent
{
	public void InitPersistent()
	{
		this.ledLights = Utils.GetAllComponentsFromHierarchy<LedLight>(base.transform).ToArray();
		if (this.ledLights.Length > 0)
		{
			List<LedLight> list = new List<LedLight>();
			list.Add(this.ledLights[0]);
			for (int i = 1; i < this.ledLights.Length; i++)
			{
				// Random.Range with ints excludes its upper bound, so each LED is inserted before
				// at least one existing entry and the first LED found always stays last; this
				// order decides which LEDs stay lit when power is off.
				list.Insert(UnityEngine.Random.Range(0, list.Count), this.ledLights[i]);
			}
			this.ledLights = list.ToArray();
		}
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	private void Start()
	{
		base.StartCoroutine("TutorialFlow");
		// Applies the inspector or loaded powerOn value at once, without the animated sequence.
		this.SetPowerOn(this.powerOn, false);
		this.state = CommStation.State.START;
		// Only door1 reports completion, so DoorAnimationDone runs once per door movement even
		// though both doors animate.
		this.door1.SetAnimationDoneDelegate(new SimpleAnimator.AnimationDone(this.DoorAnimationDone));
		DebugInputManager.RequestKeyCode(KeyCode.L, this, new KeyCode?(KeyCode.LeftShift), "Enable outdoor lift");
		for (int i = 0; i < this.interiorContainers.Length; i++)
		{
			Renderer[] componentsInChildren = this.interiorContainers[i].GetComponentsInChildren<Renderer>();
			for (int j = 0; j < componentsInChildren.Length; j++)
			{
				this.interiorContainerRenderers.Add(componentsInChildren[j]);
			}
		}
		// Interior renderers start visible only if the player starts inside the dampener zone.
		this.SetInterior(this.IsPlayerInside());
	}

	private void Update()
	{
		if (DebugInputManager.GetKeyDown(KeyCode.L, this, new KeyCode?(KeyCode.LeftShift)) && this.liftButton != null)
		{
			this.liftButton.disabled = false;
		}
		if (this.ambientLight != null)
		{
			// Ambient light follows the mean intensity of the non-null room lights, counting
			// disabled ones as zero, scaled by 0.8; e.g. four lights of intensity 1 with two
			// enabled give 2 / 4 * 0.8 = 0.4, and the light is switched off when the result is 0.
			float totalIntensity = 0f;
			int lightCount = 0;
			for (int i = 0; i < this.roomLights.Length; i++)
			{
				if (this.roomLights[i] != null)
				{
					totalIntensity += ((!this.roomLights[i].enabled) ? 0f : 1f) * this.roomLights[i].intensity;
					lightCount++;
				}
			}
			this.ambientLight.intensity = totalIntensity / lightCount * 0.8f;
			this.ambientLight.enabled = (this.ambientLight.intensity > 0f);
		}
	}

	private void OnDisable()
	{
		// Cancels any power-on, typing or TruthMode sequence in progress and silences the wob
		// loop.
		base.StopAllCoroutines();
		if (this.wobSound != null)
		{
			this.wobSound.Stop();
		}
	}

	private void SetInterior(bool enabled)
	{
		if (this.interiorContainerRenderers != null)
		{
			for (int i = 0; i < this.interiorContainerRenderers.Count; i++)
			{
				Renderer renderer = this.interiorContainerRenderers[i];
				if (renderer != null)
				{
					renderer.enabled = enabled;
				}
			}
		}
	}

	public void PowerLever(float completionPercentage)
	{
		// Only a lever at exactly full completion counts as on; SetPowerOn runs only when that
		// differs from the current power, so repeated calls at the same position do nothing.
		bool leverOn = completionPercentage == 1f;
		if (leverOn != this.powerOn)
		{
			this.SetPowerOn(leverOn, true);
			// Only the first power-on from START hides the lever tutorial and advances the state;
			// later toggles leave the state alone.
			if (leverOn && this.state == CommStation.State.START)
			{
				this.leverPopup.HidePermanently();
				this.state = CommStation.State.POWER_ON;
			}
		}
	}

	public void OpenDoors()
	{
		this.SetDoors(true);
	}

	public void CloseDoors()
	{
		this.SetDoors(false);
	}

	private void SetDoors(bool open)
	{
		// Opening shows the interior before the doors move; closing leaves it as it is until
		// DoorAnimationDone decides from the player's position.
		if (open)
		{
			this.SetInterior(true);
		}
		// A call with the current value skips animation, sounds and dampening.
		if (this.doorsOpen != open)
		{
			this.door1.StartAnimating(!open);
			this.door2.StartAnimating(!open);
			this.doorsOpen = open;
			Sound.PlaySound((!this.doorsOpen) ? "door_pressure_close" : "door_pressure_open", (this.door1.transform.position + this.door2.transform.position) * 0.5f, 1f, null, null);
			if (open)
			{
				// Dampening eases to 0.9 over door1's animation time, and back to its original
				// value on close.
				this.titanAmbDampener.SetDampeningTo(0.9f, this.door1.duration);
			}
			else
			{
				this.titanAmbDampener.SetDampeningToOriginal(this.door1.duration);
			}
			// Inside, opening fades out the muffled ambience and closing restarts it with a
			// fade-in; outside, the wob loop from TruthMode drops to volume 0 on close and returns
			// to its starting 0.4 on open.
			if (this.IsPlayerInside())
			{
				if (open)
				{
					if (this.muffledTitanAmbience.IsPlaying())
					{
						this.muffledTitanAmbience.GetSoundRef().Fadeout(this.door1.duration);
					}
				}
				else
				{
					if (this.muffledTitanAmbience.IsPlaying())
					{
						this.muffledTitanAmbience.Stop();
					}
					this.muffledTitanAmbience.Play();
					this.muffledTitanAmbience.GetSoundRef().FadeIn(this.door1.duration);
				}
			}
			else if (this.wobSound != null && !open)
			{
				this.wobSound.SetVolume(0f);
			}
			else if (this.wobSound != null && open)
			{
				this.wobSound.SetVolume(0.4f);
			}
		}
	}

	public void DoorAnimationDone(SimpleAnimator animator)
	{
		// Screen text stays visible while the doors are open, and when closed only if the player
		// is inside; closed doors also hide the interior for a player outside.
		bool flag = this.IsPlayerInside();
		this.screenText.gameObject.SetActive((!this.doorsOpen) ? flag : true);
		if (!this.doorsOpen)
		{
			this.SetInterior(flag);
		}
	}

	private bool IsPlayerInside()
	{
		// A missing dampener or player counts as outside.
		return this.titanAmbDampener != null && Player.instance != null && this.titanAmbDampener.IsInside(Player.instance.transform.position);
	}

	private void SetPowerOn(bool on, bool animate = true)
	{
		this.powerOn = on;
		if (this.liftButton != null)
		{
			this.liftButton.disabled = !on;
		}
		if (this.powerOn)
		{
			// Powering on also locks the lever, so it can't be pulled back off.
			this.handleTutorialTrigger.GetComponent<TutorialPopUp>().HidePermanently();
			this.powerLever.selectable = false;
			if (animate)
			{
				// The inner door stays unusable with panel state 2 until CommStationEvents
				// restores it; room lights are left to PowerOnSequence.
				this.innerDoorInteraction.disabled = true;
				this.SetDoorPanelLight(this.innerDoorPanel.material, 2);
				base.StartCoroutine(this.PowerOnSequence());
				Singleton<OutdoorRadioTalk>.instance.SetActive(true);
			}
			else
			{
				// The non-animated path, used by Start and Load, sets the final look at once,
				// without sounds or the screen sequence.
				foreach (Light light in this.roomLights)
				{
					light.enabled = true;
				}
				if (this.leverLight != null)
				{
					this.leverLight.color = new Color(0.5f, 1f, 0.6f);
				}
				for (int j = 0; j < this.ledLights.Length; j++)
				{
					this.ledLights[j].SetPower(true);
				}
			}
		}
		else
		{
			foreach (Light light2 in this.roomLights)
			{
				light2.enabled = false;
			}
			if (this.leverLight != null)
			{
				this.leverLight.color = new Color(1f, 0.5f, 0.6f);
			}
			for (int k = 0; k < this.ledLights.Length; k++)
			{
				// Powered off, the first six entries of the shuffled array stay lit, so which six
				// depends on the order chosen in InitPersistent.
				this.ledLights[k].SetPower(k < 6);
			}
		}
	}

	/// <summary>
	/// Grows a radius d from the lever by 0.05 per step, each step about 0.02 to 0.024 s apart,
	/// until it reaches the lever-to-screen distance; e.g. a distance of 2 takes 40 steps, just
	/// under a second.
	/// </summary>
	private IEnumerator PowerOnSequence()
	{
		if (this.leverLight != null)
		{
			this.leverLight.color = new Color(0.5f, 1f, 0.6f);
		}
		foreach (Sound sound in this.powerOnSounds)
		{
			sound.Play();
		}
		float distance = Vector3.Distance(this.powerLever.transform.position, this.screenText.transform.position);
		float prevd = 0f;
		float d = 0f;
		while (d < distance)
		{
			yield return new WaitForSeconds(0.02f + UnityEngine.Random.value * 0.004f);
			Light[] array = this.roomLights;
			for (int i = 0; i < array.Length; i++)
			{
				Light l = array[i];
				float lightDist = Vector3.Distance(l.transform.position, this.powerLever.transform.position);
				// The window from prevd to d catches each light in exactly one step, so each is
				// enabled and starts flickering once.
				if (d > lightDist && lightDist >= prevd)
				{
					l.enabled = true;
					base.StartCoroutine(this.FlickerLight(l));
				}
			}
			for (int j = 0; j < this.ledLights.Length; j++)
			{
				LedLight ledLight = this.ledLights[j];
				// The isPowered check keeps each LED from beeping more than once.
				if (!ledLight.isPowered && Vector3.Distance(ledLight.transform.position, this.powerLever.transform.position) < d)
				{
					ledLight.SetPower(true);
					Sound.PlaySound("comm_station_beep", ledLight.transform.position, 0.5f + UnityEngine.Random.value * 0.2f, null, null);
				}
			}
			prevd = d;
			d += 0.05f;
		}
		// Lights farther from the lever than the screen never fall inside the radius, so they come
		// on here without flicker.
		foreach (Light light in this.roomLights)
		{
			light.enabled = true;
		}
		base.StartCoroutine(this.CommStationEvents());
		this.state = CommStation.State.VO_PLAYING;
		yield break;
	}

	/// <summary>
	/// After 0.2 to 0.3 s, flickers 2 to 4 times (the int Range excludes 5), each blackout lasting
	/// 0.03 to 0.09 s and ending with a spark sound.
	/// </summary>
	private IEnumerator FlickerLight(Light l)
	{
		yield return new WaitForSeconds(0.2f + UnityEngine.Random.value * 0.1f);
		int num = UnityEngine.Random.Range(2, 5);
		for (int i = 0; i < num; i++)
		{
			yield return new WaitForSeconds(0.08f + UnityEngine.Random.value * 0.11f);
			l.enabled = false;
			yield return new WaitForSeconds(0.03f + UnityEngine.Random.value * 0.06f);
			Sound.PlaySound("comm_station_light_spark", l.transform.position, 0.5f, null, null);
			l.enabled = true;
		}
		yield break;
	}

	/// <summary>
	/// Types each character after CHAR_WRITE_INTERVAL seconds and pauses 0.5 s after each line;
	/// every wait yields a frame and counts Time.deltaTime only while MainMenu is not paused, so
	/// pausing freezes typing and delays.
	/// </summary>
	private IEnumerator CommStationEvents()
	{
		float waitTimer = 0f;
		this.screenText1 = LocalizationManager.GetTermTranslation("comm_station_door_start") + "\n" + LocalizationManager.GetTermTranslation("comm_station_relaying") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_establish") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_connected") + "\n" + LocalizationManager.GetTermTranslation("Communications link re-established") + "\n\n";
		// Empty entries are kept, so blank lines still cost a newline and a pause; the first text
		// splits into nine entries (two lines, blank, line, blank, connected line, link line, two
		// blanks), so entry 5 is the connected line and the voice-over starts there.
		string[] lines = this.screenText1.Split(new char[]
		{
			'\n'
		});
		Sound.SoundRef vo1 = null;
		for (int i = 0; i < lines.Length; i++)
		{
			if (i == 5)
			{
				vo1 = Singleton<VoiceOverManager>.instance.PlayVoiceOver("vo_comm_station_1", Player.instance.radioAudioPos, 1f, false, true, true);
			}
			string text = lines[i];
			for (int j = 0; j < text.Length; j++)
			{
				char c = text[j];
				waitTimer = CommStation.CHAR_WRITE_INTERVAL;
				while (waitTimer > 0f)
				{
					yield return null;
					if (!Singleton<MainMenu>.instance.isPaused)
					{
						waitTimer -= Time.deltaTime;
					}
				}
				this.screenText.text += c;
				Sound.PlaySound("computer_screen_text", base.transform.position, 0.1f, null, null);
				Sound.PlaySound("arcade_score", base.transform.position, 0.6f, new float?(10f), null);
			}
			this.screenText.text += '\n';
			waitTimer = 0.5f;
			while (waitTimer > 0f)
			{
				yield return null;
				if (!Singleton<MainMenu>.instance.isPaused)
				{
					waitTimer -= Time.deltaTime;
				}
			}
		}
		// Holds the first message for 26 s of unpaused time before clearing it.
		waitTimer = 26f;
		while (waitTimer > 0f)
		{
			yield return null;
			if (!Singleton<MainMenu>.instance.isPaused)
			{
				waitTimer -= Time.deltaTime;
			}
		}
		this.screenText.text = string.Empty;
		this.screenText2 = LocalizationManager.GetTermTranslation("comm_station_incoming_rama") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_incoming_header") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_sender") + "\n" + LocalizationManager.GetTermTranslation("comm_station_task_weather") + "\n" + LocalizationManager.GetTermTranslation("comm_station_task_report") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_footer") + "\n\n" + LocalizationManager.GetTermTranslation("comm_station_door_operational");
		lines = this.screenText2.Split(new char[]
		{
			'\n'
		});
		for (int k = 0; k < lines.Length; k++)
		{
			string text4 = lines[k];
			for (int l = 0; l < text4.Length; l++)
			{
				char c = text4[l];
				waitTimer = CommStation.CHAR_WRITE_INTERVAL;
				while (waitTimer > 0f)
				{
					yield return null;
					if (!Singleton<MainMenu>.instance.isPaused)
					{
						waitTimer -= Time.deltaTime;
					}
				}
				this.screenText.text += c;
				Sound.PlaySound("computer_screen_text", base.transform.position, 0.1f, null, null);
				Sound.PlaySound("arcade_score", base.transform.position, 0.6f, new float?(10f), null);
			}
			this.screenText.text += '\n';
			waitTimer = 0.5f;
			while (waitTimer > 0f)
			{
				yield return null;
				if (!Singleton<MainMenu>.instance.isPaused)
				{
					waitTimer -= Time.deltaTime;
				}
			}
		}
		waitTimer = 2f;
		while (waitTimer > 0f)
		{
			yield return null;
			if (!Singleton<MainMenu>.instance.isPaused)
			{
				waitTimer -= Time.deltaTime;
			}
		}
		// Two seconds after the second message, enables the autosave trigger and makes the inner
		// door usable again with panel state 0.
		this.autosaveTrigger.SetActive(true);
		Sound.PlaySound("console_access_granted", this.innerDoorInteraction.gameObject, 1f, new float?(1f), null);
		this.innerDoorInteraction.disabled = false;
		this.SetDoorPanelLight(this.innerDoorPanel.material, 0);
		// Waits out the rest of the voice-over, clip length minus playback position, before
		// marking VO_PLAYED.
		if (vo1.IsPlaying())
		{
			waitTimer = vo1.GetClipLength() - vo1.GetPlaybackPos();
			while (waitTimer > 0f)
			{
				yield return null;
				if (!Singleton<MainMenu>.instance.isPaused)
				{
					waitTimer -= Time.deltaTime;
				}
			}
		}
		Sound.PlaySound("light_spark", this.radioSoundPos.position, 1f, null, null);
		this.state = CommStation.State.VO_PLAYED;
		base.StartCoroutine(this.TruthMode());
		yield break;
	}

	/// <summary>
	/// Keeps the current text; 181 s later plays wob at the radio if the player is inside and swaps
	/// the text; 301 s after that reveals another string over 30 steps 0.1 s apart, shows it for 1
	/// s, then restores the kept text.
	/// </summary>
	private IEnumerator TruthMode()
	{
		string orig = this.screenText.text;
		yield return new WaitForSeconds(181f);
		if (this.IsPlayerInside())
		{
			this.wobSound = Sound.PlaySound("wob", this.radioSoundPos.position, 0.4f, null, null);
		}
		this.screenText.text = "Waves of Baikal was here";
		yield return new WaitForSeconds(301f);
		if (this.screenText != null)
		{
			string truth = "The universe is a simulation";
			this.screenText.text = string.Empty;
			for (int i = 0; i < 30; i++)
			{
				string text = string.Empty;
				for (int j = 0; j < truth.Length; j++)
				{
					// Each character shows with probability i / 30 * 0.9, from 0 at step 0 to 0.87
					// at step 29, otherwise a space.
					text += ((UnityEngine.Random.value > 1f - (float)i / 30f * 0.9f) ? truth[j].ToString() : " ");
				}
				if (this.screenText != null)
				{
					this.screenText.text = text;
				}
				yield return new WaitForSeconds(0.1f);
			}
			if (this.screenText != null)
			{
				this.screenText.text = truth;
				yield return new WaitForSeconds(1f);
				this.screenText.text = orig;
			}
		}
		yield break;
	}

	public bool VoiceOverPlaying()
	{
		return this.state == CommStation.State.VO_PLAYING;
	}

	public bool VoiceOverPlayed()
	{
		return this.state == CommStation.State.VO_PLAYED;
	}

	private IEnumerator TutorialFlow()
	{
		yield return new WaitForSeconds(1f);
		this.leverPopup.Show();
		yield return null;
		yield break;
	}

	/// <summary>
	/// States 0 to 2 set emission colour and map from the inspector fields; 3 only blacks out the
	/// colour and keeps the map; other values change nothing.
	/// </summary>
	private void SetDoorPanelLight(Material m, int state)
	{
		switch (state)
		{
		case 0:
			m.SetColor("_EmissionColor", this.doorPanelTopEmissionColor);
			m.SetTexture("_EmissionMap", this.doorPanelTopEmissionMap);
			break;
		case 1:
			m.SetColor("_EmissionColor", this.doorPanelMiddleEmissionColor);
			m.SetTexture("_EmissionMap", this.doorPanelMiddleEmissionMap);
			break;
		case 2:
			m.SetColor("_EmissionColor", this.doorPanelBottomEmissionColor);
			m.SetTexture("_EmissionMap", this.doorPanelBottomEmissionMap);
			break;
		case 3:
			m.SetColor("_EmissionColor", Color.black);
			break;
		}
	}

	public string GetUniqueID()
	{
		return "commstation";
	}

	public Dictionary<string, string> GetSaveData()
	{
		// State is stored as its enum number, so State members must keep their order for saves to
		// load.
		return new Dictionary<string, string>
		{
			{
				"powered",
				(!this.powerOn) ? "0" : "1"
			},
			{
				"state",
				((int)this.state).ToString()
			}
		};
	}

	public void Load(Dictionary<string, string> data)
	{
		// A load during a sequence drops it rather than resuming it.
		base.StopAllCoroutines();
		this.SetInterior(true);
		if (data.ContainsKey("powered"))
		{
			this.SetPowerOn(data["powered"].Equals("1"), false);
		}
		if (data.ContainsKey("state"))
		{
			int num = 0;
			// An unparsable value leaves num at 0, which is START.
			int.TryParse(data["state"], out num);
			this.state = (CommStation.State)num;
			if (this.state == CommStation.State.VO_PLAYED)
			{
				this.screenText.text = this.screenText2;
			}
		}
		this.SetInterior(this.IsPlayerInside());
		// The inner door and panel are reset to usable whatever state was loaded.
		this.innerDoorInteraction.disabled = false;
		this.SetDoorPanelLight(this.innerDoorPanel.material, 0);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	/// <summary>
	/// Renderers under interiorContainers, gathered in Start and toggled by SetInterior.
	/// </summary>
	private List<Renderer> interiorContainerRenderers = new List<Renderer>();

	public bool powerOn = false;

	public Light[] roomLights;

	public Light leverLight;

	public Light ambientLight;

	public GeneralInteraction powerLever;

	public TutorialPopUp leverPopup;

	public AnimateLocalPositionMultiStep door1;

	public AnimateLocalPositionMultiStep door2;

	public SoundBusDampener titanAmbDampener;

	public Transform radioSoundPos;

	/// <summary>
	/// Last requested door state, read by SetDoors and DoorAnimationDone while the doors are still
	/// moving.
	/// </summary>
	private bool doorsOpen = false;

	private string screenText1;

	/// <summary>
	/// Built by CommStationEvents; Load shows it again for VO_PLAYED.
	/// </summary>
	private string screenText2;

	public Text screenText;

	public GeneralInteraction liftButton;

	private LedLight[] ledLights;

	public Renderer innerDoorPanel;

	public PlayerInteraction innerDoorInteraction;

	public Texture doorPanelTopEmissionMap;

	public Texture doorPanelMiddleEmissionMap;

	public Texture doorPanelBottomEmissionMap;

	public Color doorPanelTopEmissionColor;

	public Color doorPanelMiddleEmissionColor;

	public Color doorPanelBottomEmissionColor;

	public GameObject[] interiorContainers;

	public Sound muffledTitanAmbience;

	public Sound[] powerOnSounds;

	public GameObject autosaveTrigger;

	public GameObject handleTutorialTrigger;

	private CommStation.State state = CommStation.State.START;

	private const float CHAR_WRITE_INTERVAL = 0.04f;

	/// <summary>
	/// Started by TruthMode; SetDoors changes its volume and OnDisable stops it.
	/// </summary>
	private Sound.SoundRef wobSound = null;

	private enum State
	{
		START,
		POWER_ON,
		VO_PLAYING,
		VO_PLAYED
	}
}
