// Tests of sound: playback over MasterAudio, ambient sound and music, object sounds, voice-overs and subtitles, tapes, comm station and intercom.
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The sound parts of a scene, built as the scene and the MasterAudio prefab hold them.
static class SoundScene {
	// The MasterAudio prefab, registered where MasterAudioInitializer loads it: a group (a child named as the sound)
	// per "name" or "name@bus", each with two variations playing a blank clip of `length` seconds.
	public static GameObject RegisterMasterAudio(float length, params string[] groups) {
		// The prefab stays inactive while its groups and variations are added, so the MasterAudio
		// component's Awake does not run on a half-built hierarchy. It is switched on only after
		// it has been registered as the resource.
		GameObject ma = new GameObject("MasterAudio");
		ma.SetActive(false);
		MasterAudio master = ma.AddComponent<MasterAudio>();
		foreach (string spec in groups) {
			// A spec is split at '@'. "hum@Ambience" gives a group named "hum" on the bus
			// "Ambience", while "door_open" gives a single part and leaves its group without a
			// bus.
			string[] parts = spec.Split('@');
			GameObject g = new GameObject(parts[0]);
			g.transform.parent = ma.transform;
			MasterAudioGroup group = g.AddComponent<MasterAudioGroup>();
			if (parts.Length > 1) {
				group.busName = parts[1];
				// The bus list is searched by name first, so several groups naming the same bus
				// share one GroupBus entry instead of adding it again.
				if (master.groupBuses.Find(b => b.busName == parts[1]) == null) master.groupBuses.Add(new GroupBus { busName = parts[1] });
			}
			// Each group gets two variations, named after the group with 1 and 2 appended.
			// SoundScene.Playing looks through both, and the tests count their sources (two groups
			// make four).
			for (int i = 1; i <= 2; i++) {
				GameObject v = new GameObject(parts[0] + i);
				v.transform.parent = g.transform;
				v.AddComponent<SoundGroupVariation>();
				AudioSource source = v.AddComponent<AudioSource>();
				source.playOnAwake = false;
				// AudioClip.Create takes samples, channels and frequency. At 1000 samples per
				// second, length × 1000 samples last `length` seconds, so 10f gives a
				// 10000-sample, ten-second clip. No data is written into it, so the length only
				// decides when a playing variation ends.
				source.clip = AudioClip.Create(parts[0], (int)(length * 1000), 1, 1000, false);
			}
		}
		// Registration comes before any scene loads, because the scene's initializer makes
		// MasterAudio from this path.
		Host.RegisterResource("Prefabs/Audio/MasterAudio", ma);
		ma.SetActive(true);
		return ma;
	}

	// A scene's SceneInitializer (it makes MasterAudio from the prefab; SoundBuses beside it) and AudioConfig with the mixer's groups and snapshots.
	public static AudioConfig BuildAudioSetup() {
		Scenes.BuildSceneInitializer();
		// The MasterVolume parameter starts at 0. The first test reads that value back before it
		// changes the master volume or mute.
		AudioMixer mixer = new AudioMixer();
		mixer.SetFloat("MasterVolume", 0f);
		GameObject go = new GameObject("AudioConfig");
		// As with the prefab, the component is filled in while its object is inactive and switched
		// on afterwards, so its groups and snapshots are already set when it wakes.
		go.SetActive(false);
		AudioConfig config = go.AddComponent<AudioConfig>();
		// FindMatchingGroups returns an array and the first match is taken, so the "Master" and
		// "Music" groups must exist or the index throws.
		config.masterGroup = mixer.FindMatchingGroups("Master")[0];
		config.musicGroup = mixer.FindMatchingGroups("Music")[0];
		config.snapShotNormal = mixer.FindSnapshot("Normal");
		config.snapShotRiftTransition = mixer.FindSnapshot("RiftTransition");
		go.SetActive(true);
		return config;
	}

	// A scene with the audio setup, a player (Start's builder), the menu and VoiceOverManager, then `build`; two frames run.
	public static Player Load(Action build, float length, params string[] groups) {
		// MasterAudio is registered before the scene, so the scene's initializer finds the prefab
		// while "Sound" builds.
		RegisterMasterAudio(length, groups);
		Player player = null;
		// The callback runs only when the scene loads, so `player` is assigned inside it and is
		// read only after the frames have run.
		Host.RegisterScene("Sound", () => {
			BuildAudioSetup();
			player = Scenes.BuildPlayer();
			Scenes.BuildMenus(player.gameObject);
			new GameObject("VoiceOverManager").AddComponent<VoiceOverManager>();
			// `build` runs last, so it can use the player, menus and voice-over manager already
			// made. It may be null.
			build?.Invoke();
		});
		SceneManager.LoadScene("Sound");
		Host.RunFrames(2);
		return player;
	}

	// The terms file with the voice-overs' subtitles (English only).
	public static void RegisterTerms(params string[] termAndText) {
		// Arguments come as term and text pairs, and an odd count makes termAndText[i + 1] throw.
		// For ("vo_a", "Hello", "vo_b", "Bye") the terms part is "vo_a":["Hello"],"vo_b":["Bye"],
		// with a comma before every pair after the first.
		string terms = "";
		for (int i = 0; i < termAndText.Length; i += 2) terms += (i > 0 ? "," : "") + "\"" + termAndText[i] + "\":[\"" + termAndText[i + 1] + "\"]";
		// The terms are wrapped in one object whose languages list holds English alone.
		Host.RegisterResource("I2Languages", new TextAsset("{\"languages\":[\"English\"],\"terms\":{" + terms + "}}"));
	}

	// A button (GeneralInteraction on a cube) telling `target` by `message` when pressed.
	public static GeneralInteraction Button(string name, Transform parent, GameObject target, string message) {
		// CreatePrimitive gives the cube its mesh and collider. SetParent with false keeps its
		// local transform, so the button sits at the parent's origin.
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		go.transform.SetParent(parent, false);
		GeneralInteraction gi = go.AddComponent<GeneralInteraction>();
		// The target transform uses identity rotations, and the button fires at the Maximum
		// trigger point. The tests press it with Action().
		gi.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.identity, worldRotation = Quaternion.identity };
		gi.trigger = NaturalInteraction.Trigger.Maximum;
		// There is one message only: pressing sends `message` to `target`, which for the tape
		// recorder is the recorder's own object.
		gi.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = target, message = message } };
		return gi;
	}

	// The main scene with the start's managers (Manager Loader: input, AudioConfig, SaveManager), the room and dimension
	// managers, PersistentObjects listing what `build` returns, the player, the menus and VoiceOverManager; two frames run.
	public static Player LoadMain(Func<Transform, GameObject[]> build, float length, params string[] groups) {
		// Prefabs and MasterAudio are registered before the scene, so the manager loader and scene
		// initializer can make them while "Main" builds.
		Scenes.RegisterPrefabs();
		RegisterMasterAudio(length, groups);
		Player player = null;
		Host.RegisterScene("Main", () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
			GameObject managers = new GameObject("Managers");
			managers.AddComponent<RoomManager>();
			managers.AddComponent<DimensionManager>();
			PersistentObjects persistent = managers.AddComponent<PersistentObjects>();
			// The player starts 0.1 m above the origin. The ambient test works out its distances
			// to its boxes from there.
			player = Scenes.BuildPlayer(new Vector3(0, 0.1f, 0));
			Scenes.BuildMenus(player.gameObject);
			new GameObject("VoiceOverManager").AddComponent<VoiceOverManager>();
			new GameObject("BreathingSound").AddComponent<BreathingSound>();
			Scenes.BuildHelmet();
			// `build` runs after the player, menus, voice-over manager, breathing sound and helmet
			// exist. Whatever it returns is copied into a new list on PersistentObjects.
			persistent.peristentObjects = new System.Collections.Generic.List<GameObject>(build(managers.transform));
		});
		SceneManager.LoadScene("Main");
		Host.RunFrames(2);
		return player;
	}

	// The studio: a room with its floor, a tape recorder (hatch, slot with its spline, play/stop/eject buttons, joystick,
	// counter wheels, blinking lights) and a tape lying in the room.
	public static TapeRecorder BuildTapeRecorder(Transform managers) {
		// The room gets an empty portal list. Spawn and a 20 × 0.1 × 20 floor collider sit under
		// it.
		Room room = Scenes.Add<Room>(Scenes.Go("Studio", managers), r => r.connectedPortals = new System.Collections.Generic.List<RoomPortal>());
		Scenes.Go("Spawn", room.transform);
		Scenes.Add<BoxCollider>(Scenes.Go("Floor", room.transform), b => b.size = new Vector3(20, 0.1f, 20));
		// The recorder's world position is (0, 1, 1). Under this unrotated, unscaled object the
		// eject position resolves to (0, 1.2, 1.2), which the tape test compares against.
		Transform t = Scenes.Go("TapeRecorder", room.transform).transform;
		t.position = new Vector3(0, 1, 1);
		TapeRecorder recorder = t.gameObject.AddComponent<TapeRecorder>();
		// Only the play button is stored on the recorder. Stop and Eject are found later by
		// transform.Find with these exact names, so renaming them breaks the tape test.
		recorder.playButton = Button("Play", t, t.gameObject, "StartPlayback");
		Button("Stop", t, t.gameObject, "StopPlayback");
		Button("Eject", t, t.gameObject, "Eject");
		recorder.joystick = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<JoystickInteraction>();
		recorder.joystick.transform.SetParent(t, false);
		// Both joystick ranges are 30. The tape test only pushes it up and pulls it down through
		// Mouse Y.
		recorder.joystick.xRange = recorder.joystick.zRange = 30f;
		// The hatch turns from identity to -90° about x in half a second. The tape test expects it
		// to start at `to` and to be back at `from` once the tape is in.
		recorder.hatchOpener = Scenes.Add<AnimateLocalRotation>(Scenes.Go("Hatch", t), a => { a.from = Quaternion.identity; a.to = Quaternion.Euler(-90, 0, 0); a.duration = 0.5f; });
		recorder.ejectTransform = Scenes.Go("Eject Position", t).transform;
		recorder.ejectTransform.localPosition = new Vector3(0, 0.2f, 0.2f);
		recorder.counterWheel1 = Scenes.Go("Wheel1", t).transform;
		recorder.counterWheel2 = Scenes.Go("Wheel2", t).transform;
		recorder.counterWheel3 = Scenes.Go("Wheel3", t).transform;
		// One setup, ping-pong and looping, is shared by the three blinking animators.
		Action<SimpleAnimator> blink = a => { a.type = SimpleAnimator.AnimationType.PING_PONG; a.loop = true; };
		recorder.blinkingLight = Scenes.Add<AnimateLightIntensity>(Scenes.Go("Light", t), a => { a.targetLight = a.gameObject.AddComponent<Light>(); blink(a); });
		recorder.blinkingLightAmbient = Scenes.Add<AnimateLightIntensity>(Scenes.Go("Ambient", t), a => { a.targetLight = a.gameObject.AddComponent<Light>(); blink(a); });
		GameObject led = GameObject.CreatePrimitive(PrimitiveType.Cube);
		led.transform.SetParent(t, false);
		// The LED cube gets its own Standard material, so its emission can be animated on that
		// material alone.
		led.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
		recorder.blinkingLightEmission = Scenes.Add<AnimateEmission>(led, a => { a.renderer = led.GetComponent<MeshRenderer>(); blink(a); });
		recorder.tapeSlotObjectTracker = Scenes.Add<AreaTracker>(Scenes.Go("Tracker", t));
		GameObject slot = Scenes.Go("TapeSlot", t);
		Scenes.Add<BoxCollider>(slot, b => b.size = Vector3.one * 0.1f);
		// The slot accepts only AUDIO_TAPE_1, keeps the item active once placed, and sends
		// "TapeInserted" to the recorder's object. Its spline runs from CP0, 0.1 m above the slot,
		// to CP1 at the slot, matching the entry transform's offset.
		recorder.tapeSlot = Scenes.Add<QuestItemSlot>(slot, s => {
			s.validQuestItems = new[] { QuestItem.ID.AUDIO_TAPE_1 };
			s.deactivateItemWhenDone = false;
			s.callbacks = new[] { t.gameObject };
			s.message = "TapeInserted";
			s.targetTransform = Scenes.Go("Slot Entry", slot.transform).transform;
			s.targetTransform.localPosition = new Vector3(0, 0.1f, 0);
			s.spline = Scenes.Add<CurvySpline>(Scenes.Go("Spline", slot.transform));
			Scenes.Add<CurvySplineSegment>(Scenes.Go("CP0", s.spline.transform), c => c.transform.localPosition = new Vector3(0, 0.1f, 0));
			Scenes.Add<CurvySplineSegment>(Scenes.Go("CP1", s.spline.transform), c => c.transform.localPosition = Vector3.zero);
		});
		// The tape lies 0.5 m beside the recorder at the same height. The tape test finds it
		// through the recorder's parent by the name "Tape 1".
		GameObject tapeGo = GameObject.CreatePrimitive(PrimitiveType.Cube);
		tapeGo.name = "Tape 1";
		tapeGo.transform.SetParent(room.transform, false);
		tapeGo.transform.position = new Vector3(0.5f, 1, 1);
		tapeGo.transform.localScale = new Vector3(0.1f, 0.02f, 0.06f);
		tapeGo.AddComponent<Rigidbody>();
		// The quest item's ID matches the one the slot accepts. Its collider list is empty.
		Scenes.Add<QuestItem>(tapeGo, q => { q.questItemID = QuestItem.ID.AUDIO_TAPE_1; q.questItemType = QuestItem.Type.AUDIO_TAPE; q.collectableId = "tape1"; q.colliders = new Collider[0]; });
		return recorder;
	}

	// An LED (a cube; its inspector's color pool empty).
	public static LedLight Led(string name, Transform parent) {
		// This follows the same pattern as the button: a cube set under the parent at its origin,
		// here with an empty color pool.
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		go.transform.SetParent(parent, false);
		return Scenes.Add<LedLight>(go, l => l.randomColors = new Color[0]);
	}

	// The comm station: its power lever, lights and LEDs along the wall, screen, pressure doors, inner door panel, the
	// titan ambience dampener around the room, and the outdoor radio talk it switches on; the speaker module's volume LEDs.
	public static CommStation BuildCommStation(Transform managers) {
		Room room = Scenes.Add<Room>(Scenes.Go("CommStation Room", managers), r => r.connectedPortals = new System.Collections.Generic.List<RoomPortal>());
		Scenes.Go("Spawn", room.transform);
		Scenes.Add<BoxCollider>(Scenes.Go("Floor", room.transform), b => b.size = new Vector3(20, 0.1f, 20));
		Transform t = Scenes.Go("CommStation", room.transform).transform;
		CommStation station = t.gameObject.AddComponent<CommStation>();
		GameObject lever = GameObject.CreatePrimitive(PrimitiveType.Cube);
		lever.name = "Power Lever";
		lever.transform.SetParent(t, false);
		lever.transform.localPosition = new Vector3(0, 1, 2);
		// passCompletionPercentage makes the "PowerLever" message carry the lever's completion. As
		// with the buttons, the message fires at Maximum.
		station.powerLever = Scenes.Add<GeneralInteraction>(lever, g => {
			g.actionType = GeneralInteraction.ActionType.LeverVertical;
			g.targetTransform = new GeneralInteraction.InteractionTransform { rotation = Quaternion.identity, worldRotation = Quaternion.identity };
			g.trigger = NaturalInteraction.Trigger.Maximum;
			g.triggerMessages = new[] { new NaturalInteraction.TriggerMessage { go = t.gameObject, message = "PowerLever", passCompletionPercentage = true } };
		});
		station.leverLight = Scenes.Add<Light>(Scenes.Go("Lever Light", lever.transform));
		station.roomLights = new Light[3];
		// Three room lights and three LEDs are offset by i - 1 in x, so i = 0 sits at x -1 and i =
		// 2 at x 1. Each one also steps a metre further in z.
		for (int i = 0; i < 3; i++) {
			station.roomLights[i] = Scenes.Add<Light>(Scenes.Go("Room Light " + i, t));
			station.roomLights[i].transform.localPosition = new Vector3(i - 1, 2.5f, 2 + i);
			Led("Led " + i, t).transform.localPosition = new Vector3(i - 1, 1.2f, 2.5f + i);
		}
		station.screenText = Scenes.Add<Text>(Scenes.Go("Screen", t));
		station.screenText.transform.localPosition = new Vector3(0, 1.5f, 5);
		// The radio sound plays from the screen's transform.
		station.radioSoundPos = station.screenText.transform;
		// The popup prefab is loaded from Resources. One instance serves as the lever popup
		// component, the other as the tutorial trigger object.
		TutorialPopUp popUp = Resources.Load<GameObject>("Prefabs/GUI/TutorialPopUp").GetComponent<TutorialPopUp>();
		station.leverPopup = UnityEngine.Object.Instantiate(popUp);
		station.handleTutorialTrigger = UnityEngine.Object.Instantiate(popUp.gameObject);
		station.door1 = Scenes.Add<AnimateLocalPositionMultiStep>(Scenes.Go("Door1", t));
		station.door2 = Scenes.Add<AnimateLocalPositionMultiStep>(Scenes.Go("Door2", t));
		GameObject inside = Scenes.Go("Inside", t);
		inside.transform.localPosition = new Vector3(0, 1, 2);
		// The dampener works on the "TitanAmb" bus with a 6 × 3 × 6 box centred on Inside at (0,
		// 1, 2). The comm station test puts only titan_ambience_muffled on that bus.
		station.titanAmbDampener = Scenes.Add<SoundBusDampener>(inside, d => { d.busName = "TitanAmb"; d.colliders = new[] { Scenes.Add<BoxCollider>(inside, b => b.size = new Vector3(6, 3, 6)) }; });
		station.interiorContainers = new GameObject[0];
		GameObject panel = GameObject.CreatePrimitive(PrimitiveType.Cube);
		panel.transform.SetParent(t, false);
		station.innerDoorPanel = panel.GetComponent<MeshRenderer>();
		station.innerDoorPanel.material = new Material(Shader.Find("Standard"));
		station.innerDoorInteraction = Scenes.Add<PlayerInteraction>(panel);
		station.muffledTitanAmbience = Scenes.Add<Sound>(Scenes.Go("Muffled Ambience", t), a => a.soundToPlay = "titan_ambience_muffled");
		station.powerOnSounds = new[] { Scenes.Add<Sound>(Scenes.Go("Power On", t), a => a.soundToPlay = "comm_station_power_on") };
		// The autosave trigger starts inactive. The comm station test expects it active after the
		// second screen.
		station.autosaveTrigger = Scenes.Go("Autosave", t);
		station.autosaveTrigger.SetActive(false);
		// The radio talk sits under the managers, not under the station. Its only child, "Radio
		// Triggers", is what the test reads through GetChild(0), so that child must stay first.
		GameObject radio = Scenes.Go("OutdoorRadioTalk", managers);
		radio.AddComponent<OutdoorRadioTalk>();
		Scenes.Go("Radio Triggers", radio.transform);
		// The speaker module is a child of the station, so its four LEDs are among those the test
		// expects powered. With the three along the wall that makes seven.
		ModuleSpeakerVolume speaker = Scenes.Add<ModuleSpeakerVolume>(Scenes.Go("Speaker Module", t));
		speaker.leds = new LedLight[4];
		for (int i = 0; i < 4; i++) speaker.leds[i] = Led("Volume Led " + i, speaker.transform);
		return station;
	}

	/// <summary>
	/// Returns the first playing source among the group's variations, or null when none plays. A
	/// name with no group makes Find return null, and the call throws.
	/// </summary>
	public static AudioSource Playing(string group) {
		foreach (AudioSource s in MasterAudio.Instance.transform.Find(group).GetComponentsInChildren<AudioSource>()) if (s.isPlaying) return s;
		return null;
	}
}

/// <summary>
/// Every test builds its scene and drives time through Host. Whether a source still plays depends
/// on the clip lengths each test passes to RegisterMasterAudio or the loaders.
/// </summary>
public class SoundTests : GameTest {
	[Fact]
	public void SoundPlaysGroupsThroughMasterAudioWithBusesSnapshotsAndMasterVolume() {
		// hum is on the Ambience bus and door_open on none. Ten-second clips outlast every wait in
		// this test.
		SoundScene.RegisterMasterAudio(10f, "door_open", "hum@Ambience");
		AudioConfig config = SoundScene.BuildAudioSetup();
		GameObject machine = new GameObject("Machine");
		machine.transform.position = new Vector3(3, 0, 0);
		Sound hum = machine.AddComponent<Sound>();
		hum.soundToPlay = "hum";
		hum.playOnStart = true;
		hum.volume = 0.5f;
		// Two frames let MasterAudio and the Sound start, so playOnStart has begun the hum.
		Host.RunFrames(2);

		Assert.NotNull(MasterAudio.Instance);
		Assert.True(hum.IsPlaying());
		AudioSource humSource = SoundScene.Playing("hum");
		Assert.Equal(new Vector3(3, 0, 0), humSource.transform.position);
		// With its bus at full volume, the source takes the Sound's 0.5 as it is.
		Assert.Equal(0.5f, humSource.volume, 3);
		config.masterGroup.audioMixer.GetFloat("MasterVolume", out float master);
		Assert.Equal(0f, master, 3);

		// 3D at a point, delayed, stopped by name.
		Sound.SoundRef door = Sound.PlaySound("door_open", new Vector3(0, 0, 5));
		// The returned reference gives the source it plays on, placed at the point passed in.
		Assert.True(door.IsPlaying());
		Assert.Equal(new Vector3(0, 0, 5), door.GetAudioSource().transform.position);
		Sound.StopSound("door_open");
		Assert.False(Sound.IsSoundPlaying("door_open"));
		// The delay is 1 s. Half a second in, the playback position is still 0. After 1.5 s in all
		// it has played about 0.5 s, and > 0.3 leaves room for frame steps.
		Sound.SoundRef later = Sound.PlaySoundDelayed("door_open", 1f);
		Host.RunSeconds(0.5f);
		Assert.Equal(0f, later.GetPlaybackPos());
		Host.RunSeconds(1f);
		Assert.True(later.GetPlaybackPos() > 0.3f);

		// The bus: only its last controller sets it; released, the one before takes over.
		MonoBehaviour first = new GameObject("A").AddComponent<Outdoor>(), second = new GameObject("B").AddComponent<Amy>();
		// Both requests succeed, and the later one becomes the controller. That is why the first
		// owner's set on the next line is ignored.
		Assert.True(Sound.RequestBusControl("Ambience", first));
		Assert.True(Sound.RequestBusControl("Ambience", second));
		Sound.SetBusVolume("Ambience", 0.2f, first);
		Assert.Equal(0.5f, humSource.volume, 3);
		Sound.SetBusVolume("Ambience", 0.2f, second);
		// 0.5 × 0.2 = 0.1: the bus volume scales the Sound's own 0.5.
		Assert.Equal(0.1f, humSource.volume, 3);
		Sound.ReleaseBusControl("Ambience", second);
		// After the release, control goes back to `first`. Its fade to 1 over 1 s is done after
		// 1.1 s, giving 0.5 × 1.
		Sound.FadeBusToVolume("Ambience", 1f, 1f, first);
		Host.RunSeconds(1.1f);
		Assert.Equal(0.5f, humSource.volume, 3);

		// Mixer snapshot, global low-pass on every MasterAudio source, master volume and mute into the mixer.
		Sound.ApplyMixerSnapshot(config.snapShotRiftTransition);
		// The applied snapshot is kept as Sound.currentSnapShot.
		Assert.Equal(Sound.currentSnapShot, config.snapShotRiftTransition);
		Sound.SetGlobalLowPassFilter(1400);
		Assert.Equal(1400f, humSource.GetComponent<AudioLowPassFilter>().cutoffFrequency);
		// The count is four: two variations for each of the two groups, idle ones included.
		Assert.Equal(4, MasterAudio.Instance.GetComponentsInChildren<AudioLowPassFilter>().Length);
		Sound.RemoveGlobalLowPassFilter();
		// A frame runs before the check because destroyed components are removed only at the end
		// of the frame.
		Host.RunFrames(1);
		Assert.Empty(MasterAudio.Instance.GetComponentsInChildren<AudioLowPassFilter>());
		Sound.SetMasterVolume(0.5f, true);
		config.masterGroup.audioMixer.GetFloat("MasterVolume", out master);
		// The expected value is worked out with the same ToMixerVol conversion.
		Assert.Equal(Sound.ToMixerVol(0.5f), master, 3);
		Sound.SetMute(true);
		config.masterGroup.audioMixer.GetFloat("MasterVolume", out master);
		// Mute sets the parameter to -80, whatever master volume was set before.
		Assert.Equal(-80f, master, 3);

		hum.Stop();
		// Stopping the Sound stops the source it was playing on.
		Assert.False(humSource.isPlaying);
	}

	[Fact]
	public void VoiceOversPlayOneAtATimeWithSubtitlesAndPauseWithTheMenu() {
		// Terms are registered before the scene loads so the subtitles can be looked up.
		SoundScene.RegisterTerms("vo_a", "Hello", "vo_b", "Bye");
		VoiceOverTrigger trigger = null;
		// Both voice-overs get two-second clips. The trigger is built inside the callback and
		// captured for the test.
		Player player = SoundScene.Load(() => {
			GameObject t = new GameObject("VO Trigger");
			// The collider is disabled so physics never fires the trigger; the test enters it with
			// Switch.
			Scenes.Add<BoxCollider>(t, b => { b.isTrigger = true; b.enabled = false; });
			trigger = t.AddComponent<VoiceOverTrigger>();
			trigger.vo = "vo_a";
			trigger.helmetRadio = true;
		}, 2f, "vo_a", "vo_b");
		Text subtitle = player.GetCurrentSubtitles().GetComponentInChildren<Text>();

		Switch(trigger, true);
		AudioSource a = SoundScene.Playing("vo_a");
		// helmetRadio places the voice-over at the player's radio position.
		Assert.Equal(player.radioAudioPos.transform.position, a.transform.position);
		// While vo_a plays, a second call returns null. The later checks show that vo_b was
		// queued.
		Assert.Null(VoiceOverManager.instance.PlayVoiceOver("vo_b", player.radioAudioPos));
		Host.RunFrames(1);
		// A frame runs so the subtitle picks up the term's text.
		Assert.Equal("Hello", subtitle.text);
		Assert.True(subtitle.enabled);

		MainMenu.instance.SetState(MainMenu.GameState.InGameMenu);
		Host.RunFrames(1);
		// The time is read a frame after the menu opens. A second later the source is paused and
		// its time is unchanged.
		float pos = a.time;
		Host.RunSeconds(1f);
		Assert.False(a.isPlaying);
		Assert.Equal(pos, a.time);
		MainMenu.instance.SetState(MainMenu.GameState.InGame);
		// 2.5 s after resuming covers what remains of vo_a's two seconds and leaves vo_b inside
		// its own two.
		Host.RunSeconds(2.5f);

		// vo_a ended: the queued vo_b plays with its subtitle; an interrupting one stops it.
		Assert.NotNull(SoundScene.Playing("vo_b"));
		Assert.Equal("Bye", subtitle.text);
		// allowInterrupt stops vo_b at once, with no frame between the call and the check.
		VoiceOverManager.instance.PlayVoiceOver("vo_a", allowInterrupt: true);
		Assert.Null(SoundScene.Playing("vo_b"));
		// Another 2.5 s runs past vo_a's two seconds. With nothing queued, the subtitle is hidden.
		Host.RunSeconds(2.5f);
		Assert.Null(SoundScene.Playing("vo_a"));
		Assert.False(subtitle.enabled);
	}

	[Fact]
	public void ObjectSoundsPlayOnCollisionsTurnsHingesAndMovement() {
		// One-second clips make each hit's sound end within the waits below.
		SoundScene.RegisterMasterAudio(1f, "knock", "crash", "click", "creak", "close", "roll");
		SoundScene.BuildAudioSetup();
		GameObject crate = new GameObject("Crate");
		crate.AddComponent<BoxCollider>();
		Rigidbody body = crate.AddComponent<Rigidbody>();
		// Without gravity, the crate moves only by the velocity that Drop sets.
		body.useGravity = false;
		new GameObject("Floor").AddComponent<BoxCollider>();
		CollisionSound hit = crate.AddComponent<CollisionSound>();
		hit.lightCollisionSound = "knock";
		hit.heavyCollisionSound = "crash";
		// Speeds under 1 make no sound, 1 up to 5 a knock, and 5 and over a crash. Volume is speed
		// × 0.1, so 2 gives 0.2 and 8 gives 0.8.
		hit.velocityLimit = 1f;
		hit.heavyCollisionVelocityLimit = 5f;
		hit.velocityToVolume = 0.1f;
		RotationSound dial = new GameObject("Dial").AddComponent<RotationSound>();
		dial.sound = "click";
		GameObject door = new GameObject("Door");
		door.AddComponent<Rigidbody>();
		HingeJointSound hinge = door.AddComponent<HingeJointSound>();
		hinge.joint = door.AddComponent<HingeJoint>();
		hinge.joint.axis = Vector3.up;
		hinge.fromMinSound = "creak";
		hinge.toMinSound = "close";
		MovementSound cart = new GameObject("Cart").AddComponent<MovementSound>();
		cart.soundLoop = "roll";
		cart.enableSound = true;
		cart.fullVolumeMovementSpeed = 2f;
		// A second runs so that startup is over before the first drop.
		Host.RunSeconds(1f);

		// The crate dropped on the floor (its top half a metre up) from 5 mm above it.
		void Drop(float speed) {
			// The floor's default unit box tops out at y 0.5. The crate's half-height of 0.5 puts
			// its bottom at 0.505, so it hits within the two frames.
			crate.transform.position = new Vector3(0, 1.005f, 0);
			body.velocity = Vector3.down * speed;
			Host.RunFrames(2);
		}

		// Light and heavy hits by impact speed, at most one per minTimeInterval, none below the limit.
		Drop(2f);
		Assert.Equal(0.2f, SoundScene.Playing("knock").volume, 3);
		Drop(8f);
		// This drop comes right after the first, inside the minimum interval, so no crash starts.
		Assert.Null(SoundScene.Playing("crash"));
		Host.RunSeconds(0.3f);
		Drop(8f);
		Assert.Equal(0.8f, SoundScene.Playing("crash").volume, 3);
		// 1.5 s lets the one-second crash end, so a null afterwards means the soft drop made no
		// sound of its own.
		Host.RunSeconds(1.5f);
		Drop(0.5f);
		Assert.Null(SoundScene.Playing("knock"));

		// A click each time the dial turned past angleLimit; the hinge leaving and coming back to rest.
		dial.transform.rotation *= Quaternion.Euler(0, 2, 0);
		// There are two 2° turns. The test expects no click at 2° and one at 4°, so it relies on
		// angleLimit lying between them.
		Host.RunFrames(1);
		Assert.Null(SoundScene.Playing("click"));
		dial.transform.rotation *= Quaternion.Euler(0, 2, 0);
		Host.RunFrames(1);
		Assert.NotNull(SoundScene.Playing("click"));
		// 30° about up, the hinge axis, takes the door off its rest, so creak starts but close
		// does not. Turning back plays close.
		door.transform.rotation *= Quaternion.Euler(0, 30, 0);
		Host.RunFrames(1);
		Assert.NotNull(SoundScene.Playing("creak"));
		Assert.Null(SoundScene.Playing("close"));
		door.transform.rotation *= Quaternion.Euler(0, -30, 0);
		Host.RunFrames(1);
		Assert.NotNull(SoundScene.Playing("close"));

		// The cart's loop follows its speed and stops when it stands.
		for (int i = 0; i < 10; i++) {
			// Ten steps of 0.02 m, each taking 0.02 s, move the cart at 1 m/s. That is half its
			// fullVolumeMovementSpeed of 2, so the loop plays at 0.5.
			cart.transform.position += new Vector3(0.02f, 0, 0);
			Host.Step(0.02f);
		}
		Assert.Equal(0.5f, SoundScene.Playing("roll").volume, 2);
		// Two steps with no movement bring the speed to 0, and the loop stops.
		Host.RunFrames(2, 0.02f);
		Assert.Null(SoundScene.Playing("roll"));
	}

	[Fact]
	public void MusicTriggersAndSoundAreasFollowTheListener() {
		// The music volume setting of 50 halves the source: 0.8 × 0.5 = 0.4.
		Settings.SetFloat("pollen_music_volume", 50f);
		MusicTrigger music = null;
		Sound hum = null;
		Player player = SoundScene.Load(() => {
			GameObject trigger = new GameObject("Outdoor Music");
			Scenes.Add<BoxCollider>(trigger, b => { b.isTrigger = true; b.enabled = false; });
			AudioSource source = new GameObject("Music Source").AddComponent<AudioSource>();
			source.transform.parent = trigger.transform;
			// 60000 samples at 1000 Hz make a minute of music, longer than the test.
			source.clip = AudioClip.Create("music", 60000, 1, 1000, false);
			source.playOnAwake = false;
			source.volume = 0.8f;
			music = trigger.AddComponent<MusicTrigger>();
			// Outdoor gets this trigger as its music, so PlayOutdoorMusic restarts this source.
			new GameObject("Outdoor").AddComponent<Outdoor>().outdoorMusic = music;
			GameObject area = new GameObject("Hum Area");
			// The area is a radius-2 sphere at x 10 with a 2 m fade. At x 13 the player is 3 m
			// from the centre, 1 m into the fade, so the test expects 0.5. At x 10 it is inside,
			// at 1. At x 20 it is past radius plus fade, and the sound stops.
			area.transform.position = new Vector3(10, 0.7f, 0);
			hum = area.AddComponent<Sound>();
			hum.soundToPlay = "hum";
			SoundArea soundArea = area.AddComponent<SoundArea>();
			soundArea.areaCollider = area.AddComponent<SphereCollider>();
			((SphereCollider)soundArea.areaCollider).radius = 2f;
			soundArea.fadeDistance = 2f;
			soundArea.sound = hum;
			soundArea.playAndStop = true;
			GameObject quiet = new GameObject("Quiet Room");
			quiet.transform.position = new Vector3(20, 0.7f, 0);
			// The quiet room's 4 m box at x 20 holds the player in the last step, when the
			// Ambience bus is expected at half.
			SoundBusDampener dampener = quiet.AddComponent<SoundBusDampener>();
			dampener.busName = "Ambience";
			BoxCollider box = quiet.AddComponent<BoxCollider>();
			box.size = new Vector3(4, 4, 4);
			dampener.colliders = new[] { box };
		}, 30f, "hum@Ambience");

		// Entering the trigger starts the music through the music group at the music volume; it fades out; Outdoor restarts it.
		Switch(music, true);
		Assert.True(music.musicSource.isPlaying);
		Assert.Equal(0.4f, music.musicSource.volume, 3);
		Assert.Equal(AudioConfig.instance.musicGroup, music.musicSource.outputAudioMixerGroup);
		// The fade takes a second, so after 1.1 s the source has stopped.
		music.FadeOut(1f);
		Host.RunSeconds(1.1f);
		Assert.False(music.musicSource.isPlaying);
		Outdoor.instance.PlayOutdoorMusic();
		Assert.True(music.musicSource.isPlaying);

		// The area's sound starts at the fade edge, is full inside, stops outside; the dampener halves its bus inside its box.
		Host.RunFrames(1);
		// At its start the player is farther from the area than radius plus fade, so nothing plays
		// yet.
		Assert.False(hum.IsPlaying());
		player.transform.position = new Vector3(13, 0, 0);
		Host.RunFrames(1);
		Assert.True(hum.IsPlaying());
		Assert.Equal(0.5f, hum.GetSoundRef().GetVolume(), 2);
		player.transform.position = new Vector3(10, 0, 0);
		Host.RunFrames(1);
		Assert.Equal(1f, hum.GetSoundRef().GetVolume(), 2);
		player.transform.position = new Vector3(20, 0, 0);
		Host.RunFrames(1);
		Assert.False(hum.IsPlaying());
		Assert.Equal(0.5f, MasterAudio.Instance.groupBuses.Find(b => b.busName == "Ambience").volume, 2);
	}

	[Fact]
	public void TapeRecorderPlaysRewindsAndFastForwardsTheInsertedTapeAndSavesItsPosition() {
		TapeRecorder recorder = null;
		// The recorder is captured inside the build callback and also returned, so the save
		// includes it. The 20 s clips are long enough for all the playing, fast-forwarding and
		// rewinding below.
		Player player = SoundScene.LoadMain(managers => new[] { (recorder = SoundScene.BuildTapeRecorder(managers)).gameObject }, 20f,
			"vo_cassette_1", "cassette_recorder_play", "cassette_recorder_rewind", "cassette_recorder_button", "cloth_action");
		Text subtitle = player.GetCurrentSubtitles().GetComponentInChildren<Text>();
		QuestItem tape = recorder.transform.parent.Find("Tape 1").GetComponent<QuestItem>();
		// The hatch starts open, at its `to` rotation.
		Assert.True(Quaternion.Angle(recorder.hatchOpener.to, recorder.hatchOpener.transform.localRotation) < 1f);

		// The player carries the tape to the open slot: it slides in, the hatch closes, the light blinks.
		player.Pickup(tape);
		Host.RunSeconds(0.6f);
		recorder.tapeSlot.Action();
		Host.RunSeconds(2f, 0.05f);
		Assert.Equal(tape, recorder.currentTape);
		// Once the tape is in, the hatch is back at `from`, closed.
		Assert.True(Quaternion.Angle(recorder.hatchOpener.from, recorder.hatchOpener.transform.localRotation) < 1f);
		Assert.True(recorder.blinkingLight.targetLight.enabled);

		// Play: the tape's voice-over with its subtitle, the play button held down; stop keeps the position.
		recorder.playButton.Action();
		Host.RunSeconds(2f, 0.05f);
		AudioSource voice = SoundScene.Playing("vo_cassette_1");
		Assert.Equal("Cassette 1.", subtitle.text);
		Assert.True(subtitle.enabled);
		Assert.True(StatsTracker.audio_tape_dark_1);
		// The play button stays disabled, held down, while the tape plays.
		Assert.True(recorder.playButton.disabled);
		Assert.Equal(1f, voice.pitch, 1);
		float pos = voice.time;
		// Two seconds after play is pressed, the tape is between 1.2 and 2 s in, allowing for the
		// start.
		Assert.InRange(pos, 1.2f, 2f);
		recorder.transform.Find("Stop").GetComponent<GeneralInteraction>().Action();
		Host.RunSeconds(1.5f, 0.05f);
		Assert.Null(SoundScene.Playing("vo_cassette_1"));
		Assert.False(subtitle.enabled);
		// The position stored for the tape on stop matches the time read before it, to one
		// decimal.
		Assert.Equal(pos, TapeRecorder.playbackPositions[QuestItem.ID.AUDIO_TAPE_1], 1);

		// Play on, then fast-forward with the joystick pushed up (three times the speed).
		recorder.playButton.Action();
		Host.RunSeconds(1f, 0.05f);
		voice = SoundScene.Playing("vo_cassette_1");
		// The joystick is grabbed, E is held and Mouse Y pushed for a second. Then the axis is
		// released and the speed measured over the next second.
		player.StartNaturalInteraction(recorder.joystick);
		Host.SetKey(KeyCode.E, true);
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(1f);
		Host.SetAxis("Mouse Y", 0f);
		pos = voice.time;
		Host.RunSeconds(1f);
		Assert.Equal(3f, voice.pitch, 1);
		// One second at pitch 3 moves the tape about three seconds; the range allows 0.2 s either
		// way.
		Assert.InRange(voice.time - pos, 2.8f, 3.2f);

		// Saved while playing: the tape and its position.
		string cwd = Environment.CurrentDirectory;
		// The test expects Save to write Save/Save0.json under the current directory. So the
		// directory is switched to GameFolder and restored in finally, even if Save throws.
		Environment.CurrentDirectory = GameFolder;
		try { SaveManager.instance.Save("Studio"); } finally { Environment.CurrentDirectory = cwd; }
		string save = System.IO.File.ReadAllText(System.IO.Path.Combine(GameFolder, "Save", "Save0.json"));
		// No frame runs between the save and this read, so `saved` is the time the save recorded.
		float saved = voice.time;
		Assert.Contains("\"tape\":\"AUDIO_TAPE_1\"", save);
		// Contains checks a prefix: the saved string must start with this float's text form.
		Assert.Contains("\"playback_pos\":\"" + saved, save);

		// Rewind to the start with the joystick pulled down: the tape stops there, the play button comes back up.
		Host.SetAxis("Mouse Y", -1f);
		// Pulling down for 5 s rewinds past the start. The test expects the tape to stop at 0 and
		// the button to come back up.
		Host.RunSeconds(5f, 0.05f);
		Host.SetAxis("Mouse Y", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunFrames(2);
		Assert.Null(SoundScene.Playing("vo_cassette_1"));
		Assert.False(recorder.playButton.disabled);
		Assert.Equal(0f, TapeRecorder.playbackPositions[QuestItem.ID.AUDIO_TAPE_1], 1);

		// Eject: the hatch opens and throws the tape out to be picked up again.
		recorder.transform.Find("Eject").GetComponent<GeneralInteraction>().Action();
		Host.RunSeconds(2f, 0.05f);
		Assert.Null(recorder.currentTape);
		// (0, 1, 1) plus (0, 0.2, 0.2) puts the ejected tape at (0, 1.2, 1.2).
		Assert.Equal(recorder.ejectTransform.position, tape.transform.position);
		Assert.True(tape.enabled);

		// The save loaded: the tape is back in and plays on from the saved position.
		SaveManager.isNewGame = false;
		// With isNewGame false, loading Main restores from the save. The directory stays switched
		// through the load and the first step.
		Environment.CurrentDirectory = GameFolder;
		try {
			SceneManager.LoadScene("Main");
			Host.Step(1f / 60f);
		} finally { Environment.CurrentDirectory = cwd; }
		// Reloading makes new objects, so the recorder is looked up again.
		recorder = UnityEngine.Object.FindObjectOfType<TapeRecorder>();
		Assert.Equal(QuestItem.ID.AUDIO_TAPE_1, recorder.currentTape.questItemID);
		// After one step of 1/60 s, the tape plays from the saved time, within 0.1 s.
		Assert.InRange(SoundScene.Playing("vo_cassette_1").time, saved, saved + 0.1f);
	}

	[Fact]
	public void CommStationPowersUpTypesItsScreenTextsAndPlaysItsVoiceOver() {
		// Each screen term maps to a short word, so the whole screen text can be compared exactly.
		SoundScene.RegisterTerms("comm_station_door_start", "DOOR", "comm_station_relaying", "RELAY", "comm_station_establish", "LINK",
			"comm_station_connected", "OK", "Communications link re-established", "UP", "comm_station_incoming_rama", "RAMA",
			"comm_station_incoming_header", "HEAD", "comm_station_sender", "FROM", "comm_station_task_weather", "WX",
			"comm_station_task_report", "REP", "comm_station_footer", "END", "comm_station_door_operational", "OPEN",
			"vo_comm_station_1", "Base, do you read?", "vo_tutorial1", "Head out");
		CommStation station = null;
		// The radio talk object is made inside BuildCommStation and found by name so it can be
		// returned as persistent too. Only titan_ambience_muffled has a bus, the one the dampener
		// names.
		Player player = SoundScene.LoadMain(managers => {
			station = SoundScene.BuildCommStation(managers);
			return new[] { station.gameObject, GameObject.Find("OutdoorRadioTalk") };
		}, 20f, "vo_comm_station_1", "vo_tutorial1", "comm_station_beep", "comm_station_light_spark", "comm_station_power_on",
			"computer_screen_text", "arcade_score", "console_access_granted", "light_spark", "titan_ambience_muffled@TitanAmb");
		Text subtitle = player.GetCurrentSubtitles().GetComponentInChildren<Text>();
		GameObject radioTriggers = GameObject.Find("Managers/OutdoorRadioTalk").transform.GetChild(0).gameObject;
		// Before power, the room lights are off and the radio triggers are inactive.
		Assert.All(station.roomLights, l => Assert.False(l.enabled));
		Assert.False(radioTriggers.activeSelf);
		Host.RunSeconds(1.2f, 0.05f);
		// After 1.2 s the lever popup's text is shown.
		Assert.True(station.leverPopup.GetComponentInChildren<Text>(true).gameObject.activeInHierarchy);

		// The lever pulled down: the lights and LEDs come on, the radio talk is switched on, the screen types its lines.
		player.StartNaturalInteraction(station.powerLever);
		// E is held with Mouse Y at 1 for 1.5 s to pull the lever. It is then let go, and the
		// power-up runs for 5 s.
		Host.SetKey(KeyCode.E, true);
		Host.SetAxis("Mouse Y", 1f);
		Host.RunSeconds(1.5f);
		Host.SetAxis("Mouse Y", 0f);
		Host.SetKey(KeyCode.E, false);
		Host.RunSeconds(5f, 0.05f);
		Assert.True(station.powerOn);
		Assert.False(station.powerLever.selectable);
		Assert.True(station.innerDoorInteraction.disabled);
		Assert.All(station.roomLights, l => Assert.True(l.enabled));
		Assert.All(station.GetComponentsInChildren<LedLight>(), l => Assert.True(l.isPowered));
		Assert.True(radioTriggers.activeSelf);
		Assert.True(station.VoiceOverPlaying());
		Host.RunSeconds(8f, 0.05f);
		// The first screen's lines come in order, blank lines included, using the words registered
		// above.
		Assert.Equal("DOOR\nRELAY\n\nLINK\n\nOK\nUP\n\n\n", station.screenText.text);
		Assert.NotNull(SoundScene.Playing("vo_comm_station_1"));
		Assert.Equal("Base, do you read?", subtitle.text);

		// After the message the second screen, then the inner door opens up and the voice-over ends.
		Host.RunSeconds(35f, 0.1f);
		// After 35 s more, in 0.1 s steps, the second screen is complete and the door is usable
		// again.
		Assert.Equal("RAMA\n\nHEAD\n\nFROM\nWX\nREP\n\nEND\n\nOPEN\n", station.screenText.text);
		Assert.True(station.autosaveTrigger.activeSelf);
		Assert.False(station.innerDoorInteraction.disabled);
		Assert.True(station.VoiceOverPlayed());

		// The station powered, the outdoor radio talk plays its first voice-over over the helmet radio.
		GameObject.Find("OutdoorRadioTalk").SendMessage("PlayOutdoorVO1");
		// Sent as a message, the voice-over plays at the player's radio position.
		Assert.Equal(player.radioAudioPos.transform.position, SoundScene.Playing("vo_tutorial1").transform.position);

		// The speaker module's volume LEDs go down and up, one at a time, within the bar.
		ModuleSpeakerVolume speaker = station.GetComponentInChildren<ModuleSpeakerVolume>();
		// One step down from four LEDs on turns the last one off, leaving three.
		speaker.SendMessage("VolumeDown");
		Assert.Equal(new[] { true, true, true, false }, Array.ConvertAll(speaker.leds, l => l.isOn));
		// Five steps up from three: the first fills the bar and the other four keep it at four.
		for (int i = 0; i < 5; i++) speaker.SendMessage("VolumeUp");
		Assert.Equal(new[] { true, true, true, true }, Array.ConvertAll(speaker.leds, l => l.isOn));
	}

	[Fact]
	public void IntercomTransmitsItsNoiseOnceAtATime() {
		// The noise clip is one second long.
		SoundScene.RegisterMasterAudio(1f, "intercom_noise");
		SoundScene.BuildAudioSetup();
		Intercom intercom = new GameObject("Intercom").AddComponent<Intercom>();
		// A frame runs so the intercom starts before the first transmit.
		Host.RunFrames(1);
		intercom.SendMessage("Transmit");
		AudioSource noise = SoundScene.Playing("intercom_noise");
		// The noise plays at 0.2.
		Assert.Equal(0.2f, noise.volume, 3);
		Host.RunSeconds(0.5f);
		// Half a second into the noise, a second Transmit starts nothing new, so only one
		// MasterAudio source plays.
		intercom.SendMessage("Transmit");
		Assert.Single(Array.FindAll(MasterAudio.Instance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying));
		// 0.5 + 0.6 = 1.1 s runs past the one-second clip.
		Host.RunSeconds(0.6f);
		Assert.False(noise.isPlaying);
	}

	[Fact]
	public void AmbientAreasRandomSoundsAndSoundTriggersFollowThePlayer() {
		Room hub = null;
		Sound bg = null;
		HydroponicsAmbientSounds hydro = null;
		SoundTrigger wind = null, calm = null, quiet = null;
		ReverbZoneTrigger hall = null;
		// Each trigger gets a disabled 100 m trigger box, so only Switch enters it, and its
		// component is set up with `init`.
		T Trigger<T>(string name, Transform parent, Action<T> init) where T : TriggerBase {
			GameObject go = Scenes.Go(name, parent);
			Scenes.Add<BoxCollider>(go, b => { b.isTrigger = true; b.size = Vector3.one * 100; b.enabled = false; });
			return Scenes.Add(go, init);
		}
		Player player = SoundScene.LoadMain(managers => {
			// The room gets an empty portal list; hub.Activate(false) switches it off later.
			hub = Scenes.Add<Room>(Scenes.Go("HubHydroponics", managers), r => r.connectedPortals = new System.Collections.Generic.List<RoomPortal>());
			Scenes.Add<BoxCollider>(Scenes.Go("Floor", hub.transform), b => b.size = new Vector3(40, 0.1f, 40));
			GameObject amb = Scenes.Go("Ambience", hub.transform);
			amb.transform.position = new Vector3(0, 1, 0);
			// The 6 m box centred at (0, 1, 0) spans x -3 to 3, so the player starting at (0, 0.1,
			// 0) is inside.
			amb.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
			bg = Scenes.Add<Sound>(Scenes.Go("Bg", amb.transform), s => s.soundToPlay = "amb");
			// Detail sounds come every 2 s exactly, so amb_detail plays by 2.1 s.
			Scenes.Add<AmbientSoundArea>(amb, a => { a.ambientBg = bg; a.detailSound = "amb_detail"; a.playOnStartWhenInside = true; a.detailMinInterval = a.detailMaxInterval = 2f; a.maxPanLevel = 0.8f; });
			GameObject plants = Scenes.Go("Hydroponics Sounds", hub.transform);
			plants.transform.position = new Vector3(0, 1, 6);
			hydro = plants.AddComponent<HydroponicsAmbientSounds>();
			// The 10 × 4 × 10 box at (0, 1, 6) spans z 1 to 11. The player at z 0 is 1 m into its
			// 4 m fade, so the test expects 1 - 1/4 = 0.75.
			hydro.soundArea = Scenes.Add<SoundArea>(plants, a => { a.areaCollider = Scenes.Add<BoxCollider>(plants, b => { b.size = new Vector3(10, 4, 10); b.isTrigger = true; }); a.fadeDistance = 4f; });
			// Drips come every second and last half a second: one plays at 1.2 s and is over by
			// 2.1 s.
			Scenes.Add<RandomSounds>(Scenes.Go("Drips", plants.transform), r => { r.sounds = new[] { "drip" }; r.minInterval = r.maxInterval = 1f; r.minDuration = r.maxDuration = 0.5f; });
			// The wind fades in to 0.5 over 1 s, so it is about 0.25 half a second in, within
			// 0.2–0.3.
			wind = Trigger<SoundTrigger>("Wind", managers, t => { t.soundId = "wind"; t.volume = 0.5f; t.fadeTime = 1f; });
			calm = Trigger<SoundTrigger>("Calm", managers, t => { t.soundId = "wind"; t.action = SoundTrigger.SoundAction.STOP; t.fadeTime = 1f; });
			// For FADE_BUS_VOLUME, soundId names the bus, here Ambience, faded to 0.2.
			quiet = Trigger<SoundTrigger>("Quiet", managers, t => { t.soundId = "Ambience"; t.action = SoundTrigger.SoundAction.FADE_BUS_VOLUME; t.volume = 0.2f; t.fadeTime = 1f; });
			// The reverb zone starts disabled.
			hall = Trigger<ReverbZoneTrigger>("Hall", managers, r => r.zones = new[] { Scenes.Add<AudioReverbZone>(Scenes.Go("Zone", r.transform), z => z.enabled = false) });
			return new GameObject[0];
		}, 30f, "amb", "amb_detail", "amb_hydrophonics_bg", "amb_hydrophonics_machinery", "hydrophonics_humidifier_on-off", "hydrophonics_humidifier_high",
			"hydrophonics_humidifier_low", "drip", "wind@Ambience");

		// Inside the ambient box its background plays at the listener, unpanned; its hydroponics neighbour plays at the area's volume.
		Assert.Equal(player.GetAudioListener().transform.position, SoundScene.Playing("amb").transform.position);
		Assert.Equal(0f, SoundScene.Playing("amb").spatialBlend);
		Assert.Equal(0.75f, SoundScene.Playing("amb_hydrophonics_bg").volume, 2);
		Assert.NotNull(SoundScene.Playing("hydrophonics_humidifier_high"));
		Host.RunSeconds(1.2f);
		Assert.NotNull(SoundScene.Playing("amb_hydrophonics_machinery"));
		Assert.Equal(0.75f, SoundScene.Playing("drip").volume, 2);
		Host.RunSeconds(0.9f);
		Assert.Null(SoundScene.Playing("drip"));
		Assert.NotNull(SoundScene.Playing("amb_detail"));

		// Outside it sits at the nearest point of the box, panned by the distance; the hydroponics stop with their room.
		player.transform.position = new Vector3(4, 0.1f, 0);
		// At x 4, the player is 1 m past the box's face at x 3.
		Host.RunFrames(1);
		Assert.Equal(3f, SoundScene.Playing("amb").transform.position.x, 3);
		// The test expects 0.4, half of maxPanLevel 0.8, one metre outside the box.
		Assert.Equal(0.4f, SoundScene.Playing("amb").spatialBlend, 3);
		// Switching the room off stops its hydroponics sounds within 1.5 s.
		hub.Activate(false);
		Host.RunSeconds(1.5f);
		Assert.Null(SoundScene.Playing("amb_hydrophonics_bg"));
		Assert.Null(SoundScene.Playing("drip"));

		// Sound triggers fade a sound in and out and a bus down; the reverb zone is on while the player is inside.
		Switch(wind, true);
		Host.RunSeconds(0.5f);
		// Half a second into the one-second fade to 0.5.
		Assert.InRange(SoundScene.Playing("wind").volume, 0.2f, 0.3f);
		Host.RunSeconds(0.6f);
		Switch(calm, true);
		Switch(quiet, true);
		// After 1.1 s, both the stop fade and the bus fade are done.
		Host.RunSeconds(1.1f);
		Assert.Null(SoundScene.Playing("wind"));
		Assert.Equal(0.2f, MasterAudio.Instance.groupBuses.Find(b => b.busName == "Ambience").volume, 3);
		Switch(hall, true);
		// The zone follows Switch at once, with no frame run between.
		Assert.True(hall.zones[0].enabled);
		Switch(hall, false);
		Assert.False(hall.zones[0].enabled);
	}

	[Fact]
	public void ObjectSoundsFollowPushedBodiesInteractionsAnimationsAndFootsteps() {
		Rigidbody crate = null;
		GeneralInteraction battery = null, valve = null;
		MoveSoundTrigger grass = null;
		FootStepAddOnSound puddle = null;
		DoorInteraction hatch = null;
		// The crate sits at z 0.7, in the path the test expects W to take the player.
		Player player = BaseScene.Load(new Vector3(0, 0.95f, 0), () => {
			crate = Scenes.Add<Rigidbody>(Scenes.Go("Crate"), r => r.useGravity = false);
			crate.transform.position = new Vector3(0, 0.5f, 0.7f);
			Scenes.Add<BoxCollider>(crate.gameObject, b => b.size = Vector3.one * 0.5f);
			// The push sounds above an impulse of 0.1. Rolling starts above an angular speed of 2
			// and stops below 0.5, so 3 starts the roll sound and 0.2 stops it.
			Scenes.Add<RigidbodySounds>(crate.gameObject, s => { s.impulseSound = "crate_push"; s.impulseLimit = 0.1f; s.angularVelSound = "crate_roll"; s.angularVelTriggerLimit = 2f; s.angularVelStopLimit = 0.5f; });
			Transform panel = Scenes.Go("Panel").transform;
			panel.position = new Vector3(5, 1, 0);
			battery = PropScene.Lever("Battery", panel);
			battery.gameObject.AddComponent<EmergencyBattery>();
			valve = PropScene.Lever("Valve", panel);
			Scenes.Add<NaturalInteractionMoveSound>(valve.gameObject, n => {
				n.atMaxSound = Scenes.Add<Sound>(Scenes.Go("Max", valve.transform), s => s.soundToPlay = "valve_max");
				n.atMinSound = Scenes.Add<Sound>(Scenes.Go("Min", valve.transform), s => s.soundToPlay = "valve_min");
			});
			// The zones are 40 m and are entered only by Switch.
			grass = Zone<MoveSoundTrigger>("Grass", Vector3.zero, Vector3.one * 40, false);
			grass.sound = "grass";
			puddle = Zone<FootStepAddOnSound>("Puddle", Vector3.zero, Vector3.one * 40, false);
			puddle.sound = "splash";
			// normalFootStepVolume scales the ordinary step while the player is inside.
			puddle.normalFootStepVolume = 0.5f;
			GameObject door = Scenes.Go("Hatch");
			Animation anim = door.AddComponent<Animation>();
			AnimationClip clip = new AnimationClip { name = "hatch_open" };
			clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 0, 1, 1));
			anim.AddClip(clip, "hatch_open");
			Scenes.Add<AnimationSound>(door, a => a.soundToPlay = "hatch_motor");
			hatch = Scenes.Add<DoorInteraction>(door, d => { d.actionAnimation = anim; d.animationName = "hatch_open"; d.closed = true; d.autoClose = false; d.deactivateOnOpen = new GameObject[0]; });
		}, "crate_push", "crate_roll", "metal_collision", "grass", "splash", "walk_base_comp", "cloth_move", "valve_max", "valve_min", "switch_rotary_click_01", "hatch_motor");

		// Walking into the crate pushes it with its sound; it rolls with another until it slows down.
		Host.SetKey(KeyCode.W, true);
		// Any of the 60 steps that hears the push counts, since the sound may start and end
		// between checks.
		bool pushed = false;
		for (int i = 0; i < 60; i++) {
			Host.Step(1f / 60f);
			// Playing here is the test base's boolean check, not SoundScene.Playing.
			pushed |= Playing("crate_push");
		}
		Assert.True(pushed);
		crate.angularVelocity = new Vector3(0, 3, 0);
		Host.RunFrames(2);
		Assert.True(Playing("crate_roll"));
		crate.angularVelocity = new Vector3(0, 0.2f, 0);
		Host.RunFrames(2);
		Assert.False(Playing("crate_roll"));

		// Moving through the grass rustles; in the puddle each footstep splashes and the step itself is quieter.
		Switch(grass, true);
		Host.RunFrames(2);
		Assert.True(Playing("grass"));
		Host.SetKey(KeyCode.W, false);
		Switch(puddle, true);
		player.PlayFootStepSound(true);
		Assert.True(Playing("splash"));
		// The expected value is 0.5 × 0.65, with 0.5 from the puddle's normalFootStepVolume.
		Assert.Equal(0.5f * 0.65f, MasterAudio.Instance.transform.Find("walk_base_comp").GetComponentInChildren<AudioSource>().volume, 3);
		Switch(puddle, false);
		// The wait after leaving the puddle lets the earlier splash end before the next step is
		// checked.
		Host.RunSeconds(1.1f);
		player.PlayFootStepSound(true);
		Assert.False(Playing("splash"));

		// The valve clicks as it turns and knocks at its ends; the pulled battery falls and clangs; the hatch's motor runs with its animation.
		valve.SetValue(1f);
		Host.RunFrames(1);
		// Set to 1, the valve is at its maximum, and both its max sound and the rotary click play.
		Assert.True(Playing("valve_max") && Playing("switch_rotary_click_01"));
		valve.SetValue(0f);
		Host.RunFrames(1);
		Assert.True(Playing("valve_min"));
		// Moving the battery by 0.6 lets it go. Up to 60 steps are allowed for it to fall and hit.
		battery.SendMessage("Move", 0.6f);
		for (int i = 0; i < 60 && !Playing("metal_collision"); i++) Host.Step(1f / 60f);
		Assert.True(Playing("metal_collision"));
		// Interacting opens the hatch, and its animation drives the motor sound.
		hatch.SendMessage("PlayerInteraction");
		Host.RunFrames(1);
		Assert.True(Playing("hatch_motor"));
	}

	// From the start's Main: a mug lifted 1 m off the floor and let go falls and plays its collision sound as it lands there.
	[Fact]
	public void MugDroppedOnTheFloorPlaysItsCollisionSound() {
		Collectable mug = null;
		LoadMain(() => {
			GameObject go = Scenes.Go("Mug");
			// The 0.1 m box centred at 0.05 rests on the floor. The test expects it back at that
			// height after the fall.
			go.transform.position = new Vector3(0, 0.05f, 1);
			Scenes.Add<BoxCollider>(go, b => b.size = Vector3.one * 0.1f);
			mug = Scenes.Add<Collectable>(go);
		});
		// Lifted and let go: the body wakes, and in the next fixed step its sleep helper sees it moved and stops holding it.
		mug.transform.position = new Vector3(0, 1.05f, 1);
		// Moving a transform does not wake the body, so it is woken here before stepping.
		mug.GetComponent<Rigidbody>().WakeUp();
		Host.Step(Time.fixedDeltaTime);
		// Up to a second of steps, stopping once the collision sound plays.
		for (int i = 0; i < 60 && !Playing("plastic_collision"); i++) Host.Step(1f / 60f);
		Assert.True(Playing("plastic_collision"));
		Assert.Equal(0.05f, mug.transform.position.y, 3);
	}

	[Fact]
	public void PAVoiceOversCutEachOtherTheExplosionCutsTheLastAndSyncedTracksPlayTogether() {
		OutdoorPA pa = null;
		MessageTrigger explosion = null;
		// There is one trigger object per PA speaker.
		GameObject[] paTriggers = new GameObject[3];
		Player player = SoundScene.LoadMain(managers => {
			Scenes.Add<BoxCollider>(Scenes.Go("Floor", managers), b => b.size = new Vector3(40, 0.1f, 40));
			GameObject paGo = Scenes.Go("OutdoorPA", managers);
			pa = paGo.AddComponent<OutdoorPA>();
			VoiceOver[] vo = new VoiceOver[3];
			for (int i = 0; i < 3; i++) {
				int n = i + 1;
				vo[i] = Scenes.Add<VoiceOver>(Scenes.Go("PA Speaker " + n, paGo.transform), s => s.soundToPlay = "vo_pa_" + n);
				// The speakers are 5 m up, at 10, 20 and 30 m along z.
				vo[i].transform.position = new Vector3(0, 5, 10 * n);
				paTriggers[i] = Scenes.Go("PA Trigger " + n, paGo.transform);
				Scenes.Add<BoxCollider>(paTriggers[i], b => { b.isTrigger = true; b.enabled = false; });
				// Each trigger plays its speaker's voice-over and tells the PA which one started,
				// from "VoiceOver1Started" to "VoiceOver3Started".
				Scenes.Add<SoundTrigger>(paTriggers[i], t => t.sound = vo[n - 1]);
				Scenes.Add<MessageTrigger>(paTriggers[i], m => { m.target = paGo; m.message = "VoiceOver" + n + "Started"; });
			}
			pa.voiceover1 = vo[0];
			pa.voiceover2 = vo[1];
			pa.voiceover3 = vo[2];
			GameObject boom = Scenes.Go("BaseExplosion Trigger", managers);
			Scenes.Add<BoxCollider>(boom, b => { b.isTrigger = true; b.enabled = false; });
			// The explosion trigger holds back its "BaseExplosionStarted" for 3 s.
			pa.baseExplosionTrigger = explosion = Scenes.Add<MessageTrigger>(boom, m => { m.target = paGo; m.message = "BaseExplosionStarted"; m.delay = 3f; });
			return new GameObject[0];
		}, 20f, "vo_pa_1", "vo_pa_2", "vo_pa_3", "vo_tutorial3b");
		Text subtitle = player.GetCurrentSubtitles().GetComponentInChildren<Text>();

		// Each PA voice-over cuts the one before it.
		Switch(paTriggers[0].transform, true);
		Host.RunSeconds(1f);
		Assert.Equal("PA announcement 1.", subtitle.text);
		Switch(paTriggers[1].transform, true);
		Host.RunSeconds(1f);
		// Once the second has started, the first's source no longer plays.
		Assert.Null(SoundScene.Playing("vo_pa_1"));
		Switch(paTriggers[2].transform, true);
		Host.RunSeconds(1f);
		Assert.Null(SoundScene.Playing("vo_pa_2"));
		Assert.Equal("PA announcement 3.", subtitle.text);

		// The explosion (its trigger's delay) before the third is 16 s in: it is cut, and a second later its short ending plays from the same speaker.
		Switch(explosion, true);
		// 3.1 s covers the trigger's 3 s delay.
		Host.RunSeconds(3.1f);
		Assert.Null(SoundScene.Playing("vo_pa_3"));
		Host.RunSeconds(1f);
		// The ending plays at the third speaker's position.
		Assert.Equal(pa.voiceover3.transform.position, SoundScene.Playing("vo_tutorial3b").transform.position);
		Assert.Equal("Tutorial transmission 3b.", subtitle.text);
		Assert.Equal(0f, explosion.delay); // the third over, the PA launched the explosion trigger itself

		// A synced group (the wall projector's track) starts its sources together; switched off it silences or pauses them.
		AudioSource left = Scenes.Add<AudioSource>(Scenes.Go("Left"), s => { s.clip = Scenes.BlankClip("left", 10f); s.playOnAwake = false; });
		// Two blank ten-second clips are started by the group, not on awake.
		AudioSource right = Scenes.Add<AudioSource>(Scenes.Go("Right"), s => { s.clip = Scenes.BlankClip("right", 10f); s.playOnAwake = false; });
		SyncedAudioGroup track = Scenes.Add<SyncedAudioGroup>(Scenes.Go("Track"), g => { g.sources = new[] { left, right }; g.volume = 0.5f; });
		track.Play();
		Host.RunSeconds(1f);
		Assert.True(left.isPlaying && right.isPlaying);
		// Started together, both sources report the same time.
		Assert.Equal(left.time, right.time);
		// The group's 0.5 is applied to each source.
		Assert.Equal(0.5f, left.volume);
		track.gameObject.SetActive(false);
		// With the default disable mode, the sources are silenced to volume 0.
		Assert.Equal(0f, right.volume);
		track.gameObject.SetActive(true);
		// Switching the group back on restores the volume while the sources keep playing.
		Assert.True(right.isPlaying && right.volume > 0f);
		// In PAUSE mode, disabling the group pauses its sources.
		track.onDisableMode = SyncedAudioGroup.OnDisableMode.PAUSE;
		track.gameObject.SetActive(false);
		Assert.False(left.isPlaying);
		track.Stop();
		// After Stop, neither the group nor its sources play.
		Assert.False(track.IsPlaying() || right.isPlaying);
	}
}
