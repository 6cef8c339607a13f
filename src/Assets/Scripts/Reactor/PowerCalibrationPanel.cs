/*
 * Runs a three-meter calibration puzzle. Buttons choose the active meter, and each frame Update
 * compares the knobs' completion values with that meter's target combination, moving its needle
 * toward full as they match. When a meter's averaged error falls under TOLERANCE, it is marked
 * calibrated, its done lamp lights and the reactor audio advances a phase; the third calibration
 * restores power and autosaves. Targets are created lazily: a zero entry in combinations counts as
 * not chosen yet, and SetActiveMeter fills it from the current knob positions. Combinations,
 * calibrated flags and the active meter round-trip through the save dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerCalibrationPanel : MonoBehaviour, IPersistent {
	/// <summary>
	/// Allowed error per knob, in completion units from 0 to 1, and also the threshold for the
	/// averaged leftover error.
	/// </summary>
	private const float TOLERANCE = 0.06f;

	public Light[] calibrationDoneLights;
	public GameObject[] needles;
	public GeneralInteraction[] buttons;
	public Light[] buttonLights;
	public LeverInteraction[] knobs;
	/// <summary>
	/// One flag per meter, indexed in step with needles, calibrationDoneLights and combinations.
	/// </summary>
	public bool[] calibrated = new bool[3];

	public Vector3[] combinations;
	private Vector3[] needlePositions = new Vector3[3];
	
	private float[] prevKnobStates = new float[3];
	
	private int activeMeter;
	
	private float wobble;
	
	public LedLight[] controlledLeds;
	public LedLight[] controlledLedsOff;
	
	public bool calibratedAtStart;
	public bool randomizeCombinations = true;

	private Sound.SoundRef knobSound;

	public void InitPersistent() {
		// Runs before randomizing, so any target it creates for meter 0 is replaced by the loop
		// below; meters 1 and 2 are set to zero here and get a target when first selected.
		SetActiveMeter(activeMeter);

		if (randomizeCombinations) {
			for (int i = 0; i < combinations.Length; i++) {
				if (i == 0)
					combinations[0] = GetRandomCombinationFromCurrentKnobState();
				else
					combinations[i] = Vector3.zero;
			}
		}
		
		// Rest positions are captured before any UpdateNeedle call moves the needles, because
		// every needle target is an offset from them.
		for (int i = 0; i < needles.Length; i++) {
			needlePositions[i] = needles[i].transform.localPosition;
		}
		
		for (int i = 0; i < knobs.Length; i++) {
			if (calibratedAtStart) {
				// A panel that starts calibrated gives each knob a random setting; its meters are
				// then simply flagged as done rather than matched to that setting.
				float completion = Random.Range(knobs[i].minAngle, knobs[i].maxAngle);
				knobs[i].SetCompletion(completion);
			}
			
			prevKnobStates[i] = knobs[i].GetCompletionPercentage();
		}
		
		if (calibratedAtStart) {
			for (int i = 0; i < calibrated.Length; i++) {
				calibrated[i] = true;
			}
			
			if (Random.value < 0.5f) {
				ActivateMeter2();
			} else {
				ActivateMeter3();
			}
		}
		
		for (int i = 0 ; i < needles.Length ; i++) {
			UpdateNeedle(i, calibrated[i] ? 1 : 0, true);
		}
		
		for (int i = 0 ; i < calibrationDoneLights.Length ; i++) {
			TurnOnLight(calibrationDoneLights[i], calibrated[i]);
		}

		
		// A panel that starts calibrated is not registered with SaveManager, so its state is
		// neither saved nor loaded.
		if (!calibratedAtStart) {
			Singleton<SaveManager>.instance.AddPersistentObject(this);
		}
	}

	private Vector3 GetRandomCombinationFromCurrentKnobState() {
		Vector3 comb = Vector3.zero;
		for (int i = 0; i < knobs.Length; i++) {
			// Each target lies 0.25 to 0.75 ahead of the knob's current completion, wrapped into
			// 0..1. For example, a knob at 0.9 with Random.value 0.2 gives 0.9 + 0.25 + 0.1 =
			// 1.25, stored as 0.25. The Vector3 indexer accepts only indices 0 to 2, so at most
			// three knobs fit.
			comb[i] = (knobs[i].GetCompletionPercentage() + 0.25f + Random.value * 0.5f) % 1;
		}
		return comb;
	}
	
	private void SetActiveMeter(int meter) {
		activeMeter = meter;
		
		for (int i = 0; i < buttons.Length; i++) {
			TurnOnLight(buttonLights[i], i == activeMeter);
		}
		
		// A target is chosen only while its entry is zero, so selecting a meter again keeps the
		// puzzle it already has.
		if (randomizeCombinations && combinations[meter] == Vector3.zero) {
			combinations[meter] = GetRandomCombinationFromCurrentKnobState();
		}
	}
	
	public void ActivateMeter1() {
		SetActiveMeter(0);
	}
	
	public void ActivateMeter2() {
		SetActiveMeter(1);
	}
	
	public void ActivateMeter3() {
		SetActiveMeter(2);
	}
	
	void Update() {
		Vector3 combination = combinations[activeMeter];
		float needlePos = 0;
		if (!calibrated[activeMeter]) {
			float totalOffset = 0;
			for (int i = 0; i < knobs.Length; i++) {
				float offset = Mathf.Abs(knobs[i].GetCompletionPercentage() - combination[i]);

				// Only error above TOLERANCE counts, and it is averaged over the knobs. Offsets of
				// 0.1, 0.05 and 0.2 leave 0.04, 0 and 0.14, which average to 0.06; that is not
				// below TOLERANCE, so the meter stays uncalibrated and the needle aims at 1 - 0.12
				// = 0.88.
				totalOffset += Mathf.Max(offset - TOLERANCE, 0);
			}
			
			totalOffset /= knobs.Length;
			
			if (totalOffset < TOLERANCE) {
				calibrated[activeMeter] = true;
				TurnOnLight(calibrationDoneLights[activeMeter], true);
				
				// Counting happens after the flag is set, so the first meter solved yields phase 1
				// and the third triggers CalibrationComplete.
				int calibratedCount = 0;
				for (int i = 0; i < calibrated.Length; i++) {
					if (calibrated[i])
						calibratedCount++;
				}
				
				switch (calibratedCount) {
				case 1:
					Singleton<ReactorAudio>.instance.CalibrationPhase(1);
					break;
				case 2:
					Singleton<ReactorAudio>.instance.CalibrationPhase(2);
					break;
				case 3:
					Singleton<ReactorAudio>.instance.CalibrationPhase(3);

					CalibrationComplete();
					break;
				}
			}
			
			needlePos = 1-Mathf.Min(1, totalOffset * 2);
			
			// Three sines weighted 0.5, 0.3 and 0.2 give an irregular jitter, clamped to ±0.3,
			// which is applied only while the active meter is uncalibrated.
			wobble = Mathf.Clamp(Mathf.Sin(Time.realtimeSinceStartup * 6.1f) * 0.5f +
				Mathf.Sin(Time.realtimeSinceStartup * 10.7f) * 0.3f +
				Mathf.Sin(Time.realtimeSinceStartup * 16.7f) * 0.2f, -0.3f, 0.3f);
		} else {
			wobble = 0;
			needlePos = 1;
		}
		
		UpdateNeedle(activeMeter, needlePos);
	}
	
	private void UpdateNeedle(int i, float needlePos, bool instant = false) {
		GameObject needle = needles[i];

		// Doubles the distance from the midpoint, so 0 maps to -0.5, 1 to 1.5 and 0.88 to 1.26.
		// The needle then sits 0.03 times that value along local z from its rest position, a span
		// of -0.015 to 0.045.
		if (needlePos < 0.5f) {
			needlePos = 0.5f - (0.5f - needlePos) * 2; 
		} else {
			needlePos = 0.5f + (needlePos - 0.5f) * 2; 
		}
		
		Vector3 pos = needle.transform.localPosition;
		
		float targetZ = needlePositions[i].z + needlePos * 0.03f;
		if (instant) {
			pos.z = targetZ;
		} else {
			// Non-instant moves travel at most 0.2 units per second toward the target, plus up to
			// ±0.0006 of wobble.
			pos.z = Mathf.MoveTowards(pos.z, targetZ, Time.deltaTime * 0.2f) + wobble * 0.002f;
		}
		
		needle.transform.localPosition = pos;
	}

	/// <summary>
	/// Power-on sequence: turns on control-room electricity if a ControlRoom exists, powers down
	/// and hides the off LEDs, powers up and shows the on LEDs, then plays sounds and autosaves.
	/// </summary>
	private void CalibrationComplete() {
		StatsTracker.generatorFixed = true;
		
		if (Singleton<ControlRoom>.instance != null) {
			Singleton<ControlRoom>.instance.SetElectricity(true);
		}
		for (int i = 0; i < controlledLedsOff.Length; i++) {
			if (controlledLedsOff[i] != null) {
				controlledLedsOff[i].SetPower(false);
				controlledLedsOff[i].isActive = false;
				controlledLedsOff[i].gameObject.SetActive(false);
			}
		}
		for (int i = 0; i < controlledLeds.Length; ++i) {
			if (controlledLeds[i] != null)
			{
				controlledLeds[i].SetPower(true);
				controlledLeds[i].gameObject.SetActive(true);
			}
		}
		
		Singleton<ReactorAudio>.instance.PlayPowerOnSounds();
		
		Singleton<SaveManager>.instance.AutoSave();
	}
	
	private void TurnOnLight(Light l, bool on) {
		l.enabled = on;
		// The glow lives on the renderer of the light's parent, so each light needs a parent
		// transform; reading material gives that renderer its own material instance.
		Renderer r = l.transform.parent.GetComponent<Renderer>();
		if (r != null) {
			r.material.EnableKeyword ("_EMISSION");
			r.material.SetColor("_EmissionColor", on ? Color.white * 0.45f : Color.black);
		}
	}

	public string GetUniqueID() {
		return "power_calibration_panel_" + SaveManager.CreateIDForStaticGameObject(gameObject);
	}

	public Dictionary<string, string> GetSaveData() {
		Dictionary<string, string> result = new Dictionary<string, string>();
		
		for (int i = 0; i < combinations.Length; i++) {
			SaveManager.SavePersistentVector3(combinations[i], "comb" + i, ref result);
		}
		
		for (int i = 0; i < calibrated.Length; i++) {
			SaveManager.SavePersistentBool(calibrated[i], "calibrated" + i, ref result);
		}
		
		SaveManager.SavePersistentInt(activeMeter, "activemeter", ref result);
		
		return result;
	}
	
	public void Load(Dictionary<string, string> data) {
		for (int i = 0; i < combinations.Length; i++) {
			combinations[i] = SaveManager.LoadPersistentVector3("comb" + i, ref data);
		}
		
		bool calibratedAll = true;
		
		for (int i = 0; i < calibrated.Length; i++) {
			calibrated[i] = SaveManager.LoadPersistentBool("calibrated" + i, ref data);
			calibratedAll &= calibrated[i];
		}
		
		// Called after the combinations are loaded, so SetActiveMeter sees the saved target and
		// keeps it.
		SetActiveMeter(SaveManager.LoadPersistentInt("activemeter", ref data));

		// Only a fully calibrated panel gets electricity and its on LEDs back; unlike
		// CalibrationComplete, this sets the state without playing sounds or saving.
		Singleton<ControlRoom>.instance.SetElectricity(calibratedAll);

		if (Singleton<ReactorAudio>.instance != null) {
			Singleton<ReactorAudio>.instance.SetRodAnimationDuration(calibratedAll);
		}

		for (int i = 0; i < controlledLedsOff.Length; i++) {
			if (controlledLedsOff[i] != null) {
				controlledLedsOff[i].isActive = !calibratedAll;
				controlledLedsOff[i].gameObject.SetActive(!calibratedAll);
			}
		}
		for (int i = 0; i < controlledLeds.Length; i++) {
			if (controlledLeds[i] != null) {
				controlledLeds[i].gameObject.SetActive(calibratedAll);
				controlledLeds[i].SetPower(calibratedAll);
			}
		}
		
		// Needles and lamps snap to the loaded state instead of easing there.
		for (int i = 0 ; i < needles.Length ; i++) {
			UpdateNeedle(i, calibrated[i] ? 1 : 0, true);
		}
		
		for (int i = 0 ; i < calibrationDoneLights.Length ; i++) {
			TurnOnLight(calibrationDoneLights[i], calibrated[i]);
		}
	}

	public MonoBehaviour GetMonoBehaviour() {
		return this;
	}
}
