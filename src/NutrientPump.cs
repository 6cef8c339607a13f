/*
 * Runs a pump that starts only in the LIGHT dimension with both tank slots filled. Starting plays
 * the start, motor and water-flow sounds and may send a message to another object. Update sets the
 * motor volume from the loudest sound area and stops the pump if either tank is removed. Only the
 * running flag is saved, and loading restarts the pump through the unchecked start path.
 */
using UnityEngine;
using System.Collections.Generic;

public class NutrientPump : MonoBehaviour, IPersistent {
	public CollectableSnapPosition tankASlot;
	public CollectableSnapPosition tankBSlot;

	public Sound[] waterflowSounds;
	public SoundArea[] soundAreas;
	private Sound pumpSound;

	public GameObject messageTarget;
	public string message;

	public bool running = false;

	public void InitPersistent () {
		pumpSound = GetComponent<Sound>();
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	public void StartPump () {
		// If a tank is missing or the dimension is wrong, a refusal sound plays instead.
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT && tankASlot.GetSnappedbject() != null && tankBSlot.GetSnappedbject() != null) {
			ForceStartPump();
		} else {
			Sound.PlaySound("elevator_call", gameObject);
		}
	}

	/// <summary>
	/// Skips the tank check so that a loaded save can restart the pump. Sounds play only in LIGHT,
	/// but running is set to true in any dimension.
	/// </summary>
	private void ForceStartPump () {
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT) {
			Sound.PlaySound("nutrient_pump_start", gameObject);
			pumpSound.Play();

			foreach (Sound waterflow in waterflowSounds) {
				waterflow.Play();
			}
		}

		running = true;

		if (messageTarget != null && message != null) {
			messageTarget.SendMessage(message);
		}
	}

	public void StopPump () {
		if (running) {
			running = false;
			
			Sound.PlaySound("nutrient_pump_stop", gameObject);
			pumpSound.Stop();

			foreach (Sound waterflow in waterflowSounds) {
				waterflow.Stop();
			}
		} else {
			Sound.PlaySound("elevator_call", gameObject);
		}
	}

	void Update () {
		if (pumpSound != null) {
			if (pumpSound.IsPlaying()) {
				float volume = 0f;

				// With no sound areas the pump plays at full volume. Otherwise the loudest area
				// wins: areas at 0.2 and 0.6 give a volume of 0.6.
				if (soundAreas.Length > 0) {
					foreach (SoundArea area in soundAreas) {
						volume = Mathf.Max(volume, area.GetCurrentVolume());
					}
				} else {
					volume = 1f;
				}

				pumpSound.SetVolume(volume);
			}

			if (running) {
				if (tankASlot.GetSnappedbject() == null || tankBSlot.GetSnappedbject() == null) {
					StopPump();
				}
			}
		}
	}

	public string GetUniqueID () {
		return "nutrientPump_" + SaveManager.CreateIDForStaticGameObject(this.gameObject);
	}

	public Dictionary<string, string> GetSaveData () {
		Dictionary<string, string> data = new Dictionary<string, string>();
		
		SaveManager.SavePersistentBool(running, "running", ref data);
		
		return data;
	}

	public void Load (Dictionary<string, string> data) {
		if (SaveManager.LoadPersistentBool("running", ref data)) {
			ForceStartPump();
		}
	}

	public MonoBehaviour GetMonoBehaviour () {
		return this;
	}
}
