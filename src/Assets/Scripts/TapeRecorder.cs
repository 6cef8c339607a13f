/*
 * Simulates a cassette recorder that takes an audio tape quest item in a slot, plays that tape's
 * voice-over, and drives a three-wheel counter and a blinking light from its state. Update runs
 * the whole machine each frame. An automatic rewind countdown takes priority. Otherwise it manages
 * the lid and slot, ramps the tape speed, starts, resumes or pauses the content sound, bends its
 * pitch with the joystick, and sets volumes from the parent room and the audible area.
 * StartPlayback, StopPlayback and Eject only flip flags or start animations, which Update and the
 * hatch callbacks act on later. The static playbackPositions map lets a tape resume where it
 * stopped in any recorder, and the static playingTapeRecorder lets a new playback stop the
 * previous recorder. State is saved and restored through the IPersistent string dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class TapeRecorder : MonoBehaviour, IPersistent {
	public GeneralInteraction playButton;
	public JoystickInteraction joystick;
	public AnimateLocalRotation hatchOpener;
	public QuestItemSlot tapeSlot;
	public Transform ejectTransform;
	public Transform counterWheel1;
	public Transform counterWheel2;
	public Transform counterWheel3;
	public AnimateLightIntensity blinkingLight;
	public AnimateLightIntensity blinkingLightAmbient;
	public AnimateEmission blinkingLightEmission;
	public AreaTracker tapeSlotObjectTracker;

	/// <summary>
	/// Accumulated counter angles in degrees; MoveCounter adds 36 per second of tape to wheel 3,
	/// 3.6 to wheel 2 and 0.36 to wheel 1.
	/// </summary>
	private float counterWheel1Rotation;
	private float counterWheel2Rotation;
	private float counterWheel3Rotation;
	
	/// <summary>
	/// Keyed by tape ID and shared by every recorder. An entry is created at zero when a tape is
	/// inserted or found in the slot at Start, updated every playing frame, and reset to zero when
	/// the tape reaches its end.
	/// </summary>
	static public Dictionary<QuestItem.ID, float> playbackPositions = new Dictionary<QuestItem.ID, float>();

	private bool playing;
	private Sound.SoundRef contentSound;
	private Sound.SoundRef tapeSound;
	/// <summary>
	/// 0 when stopped and 1 at full speed; Update ramps it and it scales the pitch, so play starts
	/// and stops with an audible slur.
	/// </summary>
	private float tapeSpeed;
	private bool hatchOpen;

	public QuestItem currentTape;
	private bool closeLidAfterSlotAnimation;

	private float prevPlaybackPos;

	/// <summary>
	/// Seconds of automatic rewind left; while above zero Update runs only the rewind branch, and
	/// StartPlayback, StopPlayback and Eject do nothing.
	/// </summary>
	private float rewindTimer;
	private Sound.SoundRef rewindSound;
	private Room parentRoom;
	private Fake3d fake3d;
	/// <summary>
	/// Volume of the mechanical hum, multiplied by GetVolumeMultiplier wherever it is set.
	/// </summary>
	private const float TAPE_SOUND_VOLUME = 0.3f;
	private bool hasSubtitles;

	public BoxCollider audibleArea;
	public float tapeWobbleMultiplier = 1.0f;
	public float audibleAreaFadeDistance = 1.5f;

	/// <summary>
	/// Transform of the last inserted tape; while it is still parented to the slot, Update keeps
	/// the slot disabled.
	/// </summary>
	private Transform lastTape;

	/// <summary>
	/// Recorder whose PlaySound last succeeded; cleared on stop or eject.
	/// </summary>
	static private TapeRecorder playingTapeRecorder = null;

	/// <summary>
	/// Registers with SaveManager and caches the enclosing Room, whose IsActive state gates the
	/// volumes set in Update.
	/// </summary>
	public void InitPersistent() {
		SaveManager.instance.AddPersistentObject(this);
		parentRoom = GetComponentInParent<Room>();
	}
	
	private void Start() {
		// HatchChanged fires when the hatch animation ends, both when opening and when closing.
		hatchOpener.SetAnimationDoneDelegate(HatchChanged);

		// An empty recorder starts with its hatch open and light off; a pre-placed tape is put
		// into the slot and given a position entry so Update can index playbackPositions.
		if(currentTape == null) {
			OpenHatch();
			SetBlinkingLight(false);
		}
		else {
			SetBlinkingLight(true);
			tapeSlot.SetUsedItem(currentTape);
			if(!playbackPositions.ContainsKey(currentTape.questItemID)) {
				playbackPositions[currentTape.questItemID] = 0;
			}
			playButton.transitionType = GeneralInteraction.TransitionType.Once;
		}

		playButton.transitionType = GeneralInteraction.TransitionType.PingPong;

		DimensionManager.instance.AddDimensionChangeCallback(DimensionChanged);
	}

	/// <summary>
	/// Sounds are muted rather than stopped so OnEnable can restore their volume; a rewind in
	/// progress is finished at once because Update won't run while disabled.
	/// </summary>
	void OnDisable() {
		if(contentSound != null) {
			contentSound.SetVolume(0);
		}
		if(tapeSound != null) {
			tapeSound.SetVolume(0);
		}
		if(rewindTimer > 0) {
			RewindDone();
			rewindTimer = 0;
		}
	}

	void OnEnable() {
		if(contentSound != null) {
			contentSound.SetVolume(GetVolumeMultiplier());
		}

		if(tapeSound != null) {
			tapeSound.SetVolume(TAPE_SOUND_VOLUME * GetVolumeMultiplier());
		}
	}

	public void DimensionChanged(DimensionManager.Dimension newDimension) {
		StopPlayback();
	}

	/// <summary>
	/// The animations are stopped only if the light is animating; the emission is reset to its
	/// start colour in both cases.
	/// </summary>
	public void SetBlinkingLight(bool on) {
		if(on) {
			blinkingLight.StartAnimating();
			blinkingLightAmbient.StartAnimating();
			blinkingLightEmission.StartAnimating();
		} else if(blinkingLight.IsAnimating()) {
			blinkingLight.StopAnimating();
			blinkingLightAmbient.StopAnimating();
			blinkingLightEmission.StopAnimating();
		}

		blinkingLight.targetLight.enabled = on;
		blinkingLightAmbient.targetLight.enabled = on;
		blinkingLightEmission.SetEmissionColor(blinkingLightEmission.from);
	}

	private void OnDestroy() {
		SaveManager.RemovePersistentObject(this);
	}

	/// <summary>
	/// Only marks the recorder as playing; Update starts the sound once tapeSpeed rises above zero.
	/// Ignored with no tape or during a rewind.
	/// </summary>
	public void StartPlayback() {
		if(currentTape != null && rewindTimer <= 0) {
			SetBlinkingLight(false);
			playButton.disabled = true;
			playing = true;

			// The stats flag is set only on the first play of each tape, because used is set right
			// after.
			if(!currentTape.used) {
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_1) StatsTracker.audio_tape_dark_1 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_2) StatsTracker.audio_tape_dark_2 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_3) StatsTracker.audio_tape_dark_3 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_4) StatsTracker.audio_tape_dark_4 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_5) StatsTracker.audio_tape_dark_5 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_6) StatsTracker.audio_tape_dark_6 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_7) StatsTracker.audio_tape_dark_7 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_8) StatsTracker.audio_tape_dark_8 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_9) StatsTracker.audio_tape_dark_9 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_10) StatsTracker.audio_tape_dark_10 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_11) StatsTracker.audio_tape_dark_11 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_12) StatsTracker.audio_tape_dark_12 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_13) StatsTracker.audio_tape_dark_13 = true;
				
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_1) StatsTracker.audio_tape_light_1 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_2) StatsTracker.audio_tape_light_2 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_3) StatsTracker.audio_tape_light_3 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_4) StatsTracker.audio_tape_light_4 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_5) StatsTracker.audio_tape_light_5 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_6) StatsTracker.audio_tape_light_6 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_7) StatsTracker.audio_tape_light_7 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_8) StatsTracker.audio_tape_light_8 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_9) StatsTracker.audio_tape_light_9 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_10) StatsTracker.audio_tape_light_10 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_11) StatsTracker.audio_tape_light_11 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_12) StatsTracker.audio_tape_light_12 = true;
				if(currentTape.questItemID == QuestItem.ID.AUDIO_TAPE_LIGHT_13) StatsTracker.audio_tape_light_13 = true;
			}

			currentTape.used = true;			
		}
	}

	/// <summary>
	/// Ignored unless playing and not rewinding. The play button is popped back if it is still
	/// pressed.
	/// </summary>
	public void StopPlayback() {
		if(playing && rewindTimer <= 0) {
			playing = false;
			SetBlinkingLight(true);
			if(!playButton.IsAtOriginalTransform()) {
				playButton.ButtonAction(true, true);
			}
			playButton.disabled = false;
			
			// hasSubtitles is true only after this recorder's PlaySound succeeded, so subtitles
			// from another source are left alone.
			if(hasSubtitles && Player.instance.GetCurrentSubtitles() != null) {
				Player.instance.GetCurrentSubtitles().Clear();
			}

			if(contentSound != null) {
				contentSound.Stop();
				contentSound = null;
			}

			hasSubtitles = false;
			playingTapeRecorder = null;
		}
	}

	/// <summary>
	/// Acts only with the hatch closed, no rewind and no slot or hatch animation running; the tape
	/// itself moves out in HatchChanged when the opening animation ends.
	/// </summary>
	public void Eject() {
		if(!hatchOpen && rewindTimer <= 0 && !tapeSlot.IsAnimating() && !hatchOpener.IsAnimating()) {
			if(playing) {
				StopPlayback();
			}
			hatchOpener.StartAnimating();
			SetBlinkingLight(false);
		}		
	}

	/// <summary>
	/// Jumps the hatch straight to its open phase without animating.
	/// </summary>
	private void OpenHatch() {
		hatchOpener.SetPhase(1);
		hatchOpen = true;
		SetBlinkingLight(false);
	}

	/// <summary>
	/// Takes the tape now in the slot and sets closeLidAfterSlotAnimation so Update closes the lid
	/// once the slot has finished placing it.
	/// </summary>
	private void TapeInserted() {
		currentTape = tapeSlot.GetUsedItem();
		lastTape = currentTape.transform;
		if(!playbackPositions.ContainsKey(currentTape.questItemID)) {
			playbackPositions[currentTape.questItemID] = 0;
		}
		closeLidAfterSlotAnimation = true;
		playButton.transitionType = GeneralInteraction.TransitionType.Once;
		SetBlinkingLight(true);
	}

	/// <summary>
	/// Phase 1 is open. On opening with a tape, a self-destroying animator moves the tape to
	/// ejectTransform in 0.6 s and TapeEjected runs when it arrives; on closing only hatchOpen
	/// changes.
	/// </summary>
	public void HatchChanged(SimpleAnimator animator) {
		hatchOpen = animator.GetAnimationPhase() == 1;
		if(hatchOpen && currentTape != null) {
			AnimateWorldPosition animator2 = currentTape.gameObject.AddComponent<AnimateWorldPosition>();
			animator2.from = currentTape.transform.position;
			animator2.to = ejectTransform.position;
			animator2.duration = 0.6f;
			animator2.destroyWhenDone = true;
			animator2.StartAnimating();
			animator2.SetAnimationDoneDelegate(TapeEjected);
		}
	}	

	/// <summary>
	/// Hands the tape back to the world: re-enables it and its colliders and clears the playback
	/// state tied to it.
	/// </summary>
	private void TapeEjected(SimpleAnimator animator) {
		currentTape.enabled = true;
		currentTape.EnableColliders(true);
		playButton.transitionType = GeneralInteraction.TransitionType.PingPong;
		currentTape = null;
		hasSubtitles = false;
		playingTapeRecorder = null;

		if(contentSound != null) {
			contentSound.Stop();
			contentSound = null;
		}

		if(tapeSound != null) {
			tapeSound.Stop();
		}

		if(hasSubtitles && Player.instance.GetCurrentSubtitles() != null) {
			Player.instance.GetCurrentSubtitles().Clear();
		}
	}

	private void ResetCounter() {
		counterWheel1.localEulerAngles = Vector3.zero;
		counterWheel2.localEulerAngles = Vector3.zero;
		counterWheel3.localEulerAngles = Vector3.zero;
		counterWheel1Rotation = 0;
		counterWheel2Rotation = 0;
		counterWheel3Rotation = 0;
	}

	private void Update() {
		// The hum sound exists only while the content sound is actually playing.
		if(contentSound != null && contentSound.IsPlaying()) {
			if(tapeSound == null) {
				tapeSound = Sound.PlaySound("cassette_recorder_play", gameObject, TAPE_SOUND_VOLUME);
			}
		} else {
			if(tapeSound != null) {
				tapeSound.Stop();
				tapeSound = null;
			}
		}

		// Rewind: the timer falls by deltaTime and the counter moves back ten tape seconds per
		// real second. Since the rewind is started with prevPlaybackPos / 10, a tape ended at 60 s
		// rewinds for 6 s and the counter turns back 60 s, to where it started.
		if(rewindTimer > 0) {
			if(rewindSound == null || !rewindSound.IsPlaying()) {
				rewindSound = Sound.PlaySound("cassette_recorder_rewind", gameObject);
			}
			rewindSound.SetVolume((parentRoom != null && parentRoom.IsActive())? GetVolumeMultiplier() : 0);

			float prevTimer = rewindTimer;
			rewindTimer = Mathf.MoveTowards(rewindTimer, 0, Time.deltaTime);
			MoveCounter((rewindTimer - prevTimer) * 10);

			if(rewindTimer == 0) {
				RewindDone();
				Sound.PlaySound("cassette_recorder_button", gameObject, (parentRoom != null && parentRoom.IsActive())? GetVolumeMultiplier() : 0);
			}
			// Skips everything below, so no playback logic runs during a rewind.
			return;
		}

		// Closes the lid after a tape is inserted, but only once the slot animation has finished.
		if(closeLidAfterSlotAnimation && !tapeSlot.IsAnimating()) {
			closeLidAfterSlotAnimation = false;
			hatchOpener.StartAnimating(true);
		}

		// The slot accepts a tape only while the recorder is empty, the hatch is open and nothing
		// is inside the tracked area.
		tapeSlot.disabled = currentTape != null || !hatchOpen || tapeSlotObjectTracker.gameObjects.Count > 0;

		if(lastTape != null && lastTape.parent == tapeSlot.transform) {
			tapeSlot.disabled = true;
		}

		// Speeds up to full in a third of a second and slows to a stop in an eighth.
		if(playing) {
			tapeSpeed = Mathf.MoveTowards(tapeSpeed, 1, Time.deltaTime * 3);
		} else {
			tapeSpeed = Mathf.MoveTowards(tapeSpeed, 0, Time.deltaTime * 8);
		}

		// When the tape has come to a stop the sound is paused, not stopped, so it resumes in
		// place.
		if(tapeSpeed == 0 && contentSound != null && contentSound.IsPlaying()) {
			if(contentSound != null) contentSound.Pause();
		} else if(playing && currentTape != null && tapeSpeed > 0) {
			if(contentSound == null || !contentSound.IsPlaying()) {
				if(contentSound == null) {
					contentSound = PlaySound();
					// No sound was returned. playing is set true only so StopPlayback's guard
					// passes and restores the light and button; then the rest of the playback
					// state is cleared.
					if(contentSound == null) {
						rewindTimer = 0;
						playing = true;
						StopPlayback();
						playing = false;
						tapeSpeed = 0;
					} else if(playing && VideoCaptureMode.currentMode != VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE && Player.instance.GetCurrentSubtitles() != null) {
						if(contentSound.GetAudioClip() != null) Player.instance.GetCurrentSubtitles().DisplaySubtitle(contentSound.GetAudioClip().name, contentSound.GetClipLength());
						Player.instance.GetCurrentSubtitles().SetPos(contentSound.GetPlaybackPos());
					}
				} else {
					if(contentSound != null) contentSound.Play();
					if(contentSound.GetSpatialBlend() < 1 && audibleArea == null) {
						contentSound.AddFake3D(gameObject);
					}
				}
				// Both new and resumed sounds are moved to the stored position for this tape, and
				// prevPlaybackPos is synced so the counter doesn't jump.
				if(contentSound != null) contentSound.SetPlaybackPos(playbackPositions[currentTape.questItemID]);
				if(contentSound != null) prevPlaybackPos = contentSound.GetPlaybackPos();
			}
		}

		if(contentSound != null && contentSound.IsPlaying()) {
			// Within half a second of the end: stop, reset the stored position and start an
			// automatic rewind lasting a tenth of the played time; the button stays disabled until
			// RewindDone.
			if(prevPlaybackPos > contentSound.GetClipLength() - 0.5f) {
				StopPlayback();
				playbackPositions[currentTape.questItemID] = 0;
				playButton.disabled = true;
				if(!playButton.IsAtOriginalTransform()) {
					playButton.ButtonAction(true, false);
				}
				rewindTimer = prevPlaybackPos / 10;
				return;
			}

			// Two slow sines give a slight pitch wobble of at most about 0.0017, scaled by
			// tapeWobbleMultiplier.
			float wobble = Mathf.Sin(contentSound.GetPlaybackPos() * 0.5f) * 0.0015f + Mathf.Sin(contentSound.GetPlaybackPos() * 0.11f) * 0.0002f;
			float joystickValue = joystick.GetVertical();
			float pitch = 1;
			// Joystick centred: pitch follows tape speed, from 0.7 when stopped to about 1 at full
			// speed. Pushed up: 1 + 2j², reaching 3 at j = 1. Pulled down: 1 − 4(1 − (1 + j)²), so
			// j = −0.5 gives −2 and j = −1 gives −3; a negative pitch plays backwards.
			if(joystickValue == 0) {
				pitch = 0.7f + tapeSpeed * tapeSpeed * 0.3f + wobble * tapeWobbleMultiplier;
			} else if(joystickValue > 0) {
				pitch = 1 + joystickValue * joystickValue * 2;
			} else {
				pitch = 1 + (1 - (1 + joystickValue) * (1 + joystickValue)) * -4;
			}
			// The pitch moves toward the target at 20 units per second rather than jumping.
			contentSound.SetPitch(Mathf.MoveTowards(contentSound.GetPitch(), pitch, Time.deltaTime * 20));
			if(tapeSound != null) tapeSound.SetPitch(contentSound.GetPitch());

			float currentPlaybackPos = contentSound.GetPlaybackPos();
			// A jump of half the clip or more is treated as a wrap-around and ignored, so the
			// counter and stored position don't leap.
			if(Mathf.Abs(currentPlaybackPos - prevPlaybackPos) >= contentSound.GetClipLength() / 2) {
				currentPlaybackPos = prevPlaybackPos;
			}
			MoveCounter(currentPlaybackPos - prevPlaybackPos);

			if(Player.instance.GetCurrentSubtitles() != null) {
				Player.instance.GetCurrentSubtitles().SetPos(currentPlaybackPos);
			}

			prevPlaybackPos = currentPlaybackPos;

			playbackPositions[currentTape.questItemID] = currentPlaybackPos;

			// Reversed back to the very start: the sound is dropped and playback ends, with the
			// play button released.
			if(contentSound.GetPitch() < 0 && contentSound.GetPlaybackPos() == 0) {
				contentSound.Stop();
				contentSound = null;
				if(hasSubtitles && Player.instance.GetCurrentSubtitles() != null) {
					Player.instance.GetCurrentSubtitles().Clear();
				}
				playing = false;
				tapeSpeed = 0;
				playButton.disabled = false;
				if(!playButton.IsAtOriginalTransform()) {
					playButton.ButtonAction(true, false);
				}
			}	
		}

		// Outside the active room the sounds are muted and the fake 3D effect is disabled; while
		// fake3d exists, the content volume is not set here.
		if(parentRoom != null) {
			if(fake3d != null) {
				fake3d.enabled = parentRoom.IsActive();
			}

			if(contentSound != null && contentSound.IsPlaying()) {
				if(!parentRoom.IsActive()) {
					contentSound.SetVolume(0);
				} else if(fake3d == null) {
					contentSound.SetVolume(GetVolumeMultiplier());
				}
			}

			if(tapeSound != null && tapeSound.IsPlaying()) {
				tapeSound.SetVolume((parentRoom.IsActive())? TAPE_SOUND_VOLUME * GetVolumeMultiplier() : 0);
			}

			if(rewindSound != null && rewindSound.IsPlaying()) {
				rewindSound.SetVolume((parentRoom.IsActive())? GetVolumeMultiplier() : 0);
			}

			// Subtitles are hidden while the recorder's room is not active.
			if(contentSound != null && contentSound.IsPlaying() && Player.instance.GetCurrentSubtitles() != null) {
				Player.instance.GetCurrentSubtitles().hideTemporarily = !parentRoom.IsActive();
			}
		}

		// Trailer capture mode mutes the tape content.
		if(contentSound != null && contentSound.IsPlaying() && VideoCaptureMode.currentMode == VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE) {
			contentSound.SetVolume(0);
		}
	}

	/// <summary>
	/// If the player is still carrying a tape when the slot closes, the recorder ejects and the
	/// player drops the tape.
	/// </summary>
	public void TapeSlotClosed() {
		if(Player.instance.IsCarryingQuestItem() && Player.instance.GetCarriedQuestItem().questItemType == QuestItem.Type.AUDIO_TAPE) {
			Eject();
			Player.instance.DropObject();
		}
	}

	/// <summary>
	/// Ends a rewind: stops its sound, re-enables the play button, clears subtitles and leaves the
	/// tape at rest.
	/// </summary>
	private void RewindDone() {
		if(rewindSound != null) rewindSound.Stop();
		playButton.disabled = false;
		if(Player.instance.GetCurrentSubtitles() != null) {
			Player.instance.GetCurrentSubtitles().Clear();
		}
		tapeSpeed = 0;
	}

	/// <summary>
	/// Drives a three-digit odometer. Wheel 3 turns continuously, one 36° digit per tape second.
	/// Wheels 2 and 1 rest on whole digits and roll to the next only during the last 10% and 1% of
	/// their own travel, while the faster wheel passes from 9 to 0.
	/// </summary>
	private void MoveCounter(float playbackDiff) {
		counterWheel1Rotation += playbackDiff * 0.01f * 36;
		counterWheel2Rotation += playbackDiff * 0.1f * 36;
		counterWheel3Rotation += playbackDiff * 1 * 36;

		int o = 0;
		float offset;

		o = (int)(Mathf.Floor(counterWheel1Rotation / 36f) * 36);

		offset = (counterWheel1Rotation - o) / 36f;
		offset = offset >= 0.99f ? (offset - 0.99f) / 0.01f : 0;
		counterWheel1.localEulerAngles = new Vector3(-(o + (offset * 36)), 0, 0);

		// Example: wheel 2 at 34.2° (9.5 s) gives o = 0 and offset = 0.95; that is past 0.9, so it
		// becomes 0.5 and the wheel shows −18°, half way between digits.
		o = (int)(Mathf.Floor(counterWheel2Rotation / 36f) * 36);

		offset = (counterWheel2Rotation - o) / 36f;
		offset = offset >= 0.9f ? (offset - 0.9f) / 0.1f : 0;
		counterWheel2.localEulerAngles = new Vector3(-(o + (offset * 36)), 0, 0);

		counterWheel3.localEulerAngles = new Vector3(-counterWheel3Rotation, 0, 0);
	}

	/// <summary>
	/// Stops the recorder recorded as playing, then requests this tape's voice-over.
	/// </summary>
	private Sound.SoundRef PlaySound() {
		if(playingTapeRecorder != null) {
			playingTapeRecorder.StopPlayback();
		}

		// Careful, PlaySound returns null sometimes!
		Sound.SoundRef contentSound = Singleton<VoiceOverManager>.instance.PlayVoiceOver(GetSoundAssetName(), gameObject, 1, false, false, false);
		// A null sound is passed back for Update to handle.
		if(contentSound == null) return null;

		hasSubtitles = true;

		playingTapeRecorder = this;

		if(Player.instance.GetCurrentSubtitles() != null) {
			// Subtitles are shown within one unit less than the sound's maximum distance from the
			// recorder.
			Player.instance.GetCurrentSubtitles().SetVisibilityDistance(transform.position, contentSound.GetAudioSource().maxDistance - 1);
		}

		// Starts at the current tape speed so the pitch ramps up with the tape.
		contentSound.SetPitch(tapeSpeed);
		
		// A fake 3D effect is added only for sounds that aren't fully spatial, and only when no
		// audible area handles the fade.
		if(contentSound.GetSpatialBlend() < 1 && audibleArea == null) {
			fake3d = contentSound.AddFake3D(gameObject);
		} else {
			fake3d = null;
		}

		return contentSound;
	}

	/// <summary>
	/// Returns 1 with no audible area or with the listener inside it. Outside, it falls linearly to
	/// 0 at audibleAreaFadeDistance from the box; 0.75 m away with the default 1.5 gives 0.5.
	/// </summary>
	private float GetVolumeMultiplier() {
		if(audibleArea == null 
		   || (audibleArea.bounds.Contains(Player.instance.GetAudioListener().transform.position))) 
			return 1;

		return 1 - Mathf.Clamp01(Vector3.Distance(Player.instance.GetAudioListener().transform.position, 
		                                          audibleArea.bounds.ClosestPoint(Player.instance.GetAudioListener().transform.position)) / audibleAreaFadeDistance);
	}

	/// <summary>
	/// Maps each tape ID to its voice-over asset name; IDs not listed return string.Empty.
	/// </summary>
	private string GetSoundAssetName() {
		switch(currentTape.questItemID) {
			case QuestItem.ID.AUDIO_TAPE_1:
				return "vo_cassette_1";
			case QuestItem.ID.AUDIO_TAPE_2:
				return "vo_cassette_1b";
			case QuestItem.ID.AUDIO_TAPE_3:
				return "vo_cassette_3";
			case QuestItem.ID.AUDIO_TAPE_4:
				return "vo_cassette_4";
			case QuestItem.ID.AUDIO_TAPE_5:
				return "vo_cassette_5";
			case QuestItem.ID.AUDIO_TAPE_6:
				return "vo_cassette_6";
			case QuestItem.ID.AUDIO_TAPE_7:
				return "vo_cassette_7";
			case QuestItem.ID.AUDIO_TAPE_8:
				return "vo_cassette_8";
			case QuestItem.ID.AUDIO_TAPE_9:
				return "vo_cassette_9";
			case QuestItem.ID.AUDIO_TAPE_10:
				return "vo_cassette_10";
			case QuestItem.ID.AUDIO_TAPE_11:
				return "vo_cassette_11";
			case QuestItem.ID.AUDIO_TAPE_12:
				return "vo_cassette_12";
			case QuestItem.ID.AUDIO_TAPE_13:
				return "vo_cassette_13";

			case QuestItem.ID.AUDIO_TAPE_LIGHT_1:
				return "vo_vasili_tape_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_2:
				return "vo_karen_light_tape_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_3:
				return "vo_amy_tape_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_4:
				return "vo_amy_tape_2";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_5:
				return "vo_vasili_tape_2";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_6:
				return "antabus_buffer_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_7:
				return "accident_district_2";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_8:
				return "vo_philip_tape_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_9:
				return "vo_karen_light_tape_2";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_10:
				return "accident_district_3";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_11:
				return "vo_amy_tape_3";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_12:
				return "accident_district_1";
			case QuestItem.ID.AUDIO_TAPE_LIGHT_13:
				return "antabus_buffer_2";
		}

		return string.Empty;
	}

	public string GetUniqueID () {
		// Prefixes the ID that SaveManager derives from the object.
		return "tape_recorder_" + SaveManager.CreateIDForStaticGameObject(gameObject);
	}

	public Dictionary<string, string> GetSaveData () {
		Dictionary<string, string> data = new Dictionary<string, string>();
		// "0" means no tape; otherwise the tape is stored by the name of its ID, and the playback
		// position is stored only while playing.
		data["tape"] = currentTape != null? currentTape.questItemID.ToString() : "0";
		data["playing"] = playing? "1" : "0";
		if(playing) data["playback_pos"] = contentSound.GetPlaybackPos().ToString();
		data["hatch"] = hatchOpen? "1" : "0";
		return data;
	}

	/// <summary>
	/// Restores tape, playback and hatch. A tape is found by matching the saved ID name against
	/// QuestItem.items; with no match, the current tape is kept.
	/// </summary>
	public void Load (Dictionary<string, string> data) {
		if(data.ContainsKey("tape")) {
			string id = data["tape"];
			if(id.Equals("0")) {
				currentTape = null;
				SetBlinkingLight(false);
			} else {
				foreach(QuestItem item in QuestItem.items) {
					if(item.questItemID.ToString().Equals(id)) {
						currentTape = item;
						break;
					}
				}
			}
		}

		// Any running sound is dropped so playback restarts from the saved state.
		if(contentSound != null && contentSound.IsPlaying()) {
			contentSound.Stop();
			contentSound = null;
		}

		playing = false;
		tapeSpeed = 0;

		if(data.ContainsKey("playing") && data["playing"].Equals("1")) {
			// The sound is created here directly, and StartPlayback then sets the flags; the saved
			// position is applied if it parses, otherwise an error is logged.
			contentSound = PlaySound();
			StartPlayback();

			if(data.ContainsKey("playback_pos")) {
				try {
					float playbackPos = float.Parse(data["playback_pos"]);
					contentSound.SetPlaybackPos(playbackPos);
				} catch {
					Debug.LogError("Failed to load playback pos. Tape recorder = " + GetUniqueID());
				}
			}
		}

		// The hatch is set straight to its open or closed rotation without animating.
		hatchOpen = data.ContainsKey("hatch") && data["hatch"].Equals("1");

		hatchOpener.transform.localRotation = hatchOpen? hatchOpener.to : hatchOpener.from;
	}

	public MonoBehaviour GetMonoBehaviour () {
		return this;
	}
}
