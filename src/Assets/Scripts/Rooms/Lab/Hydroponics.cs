/*
 * Holds the state of the hydroponics puzzle. Draining the tunnel water works only in the LIGHT
 * dimension and only once. It cuts the electricity plane, turns off the ambient sound intensity,
 * records stats and analytics, and autosaves. Save data stores the plane's electricity, the
 * drained flag and the sound intensity when that sound object exists. The object leaves the save
 * manager when destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hydroponics : MonoBehaviour, IPersistent
{
	public ElectricityPlane electricity;
	private bool waterDrained = false;

	public void InitPersistent ()
	{
		Singleton<SaveManager>.instance.AddPersistentObject (this);
	}

	private void OnDestroy ()
	{
		SaveManager.RemovePersistentObject (this);
	}

	public void DrainTunnelWater ()
	{
		if (DimensionManager.instance.currentDimension == DimensionManager.Dimension.LIGHT) {
			// Once waterDrained is set, further calls do nothing, so analytics and the autosave
			// fire a single time.
			if (!waterDrained) {
				electricity.SetElectricity (false);
				if(HydroponicsAmbientSounds.instance != null)
					HydroponicsAmbientSounds.instance.intensityEnabled = false;
				waterDrained = true;
				StatsTracker.floorDryed = true;
				AnalyticsModule.Event ("hydroPuzzleSolved", "playTime", StatsTracker.totalPlayTime);
				Singleton<SaveManager>.instance.AutoSave ();
			}
		}
	}

	public string GetUniqueID ()
	{
		return "Hydroponics_puzzle";
	}

	public Dictionary<string, string> GetSaveData ()
	{
		Dictionary<string, string> ret = new Dictionary<string, string> ();

		SaveManager.SavePersistentBool (electricity.ElectricityOn (), "electricity", ref ret);
		SaveManager.SavePersistentBool (waterDrained, "waterDrained", ref ret);
		if(HydroponicsAmbientSounds.instance != null)
			SaveManager.SavePersistentBool(HydroponicsAmbientSounds.instance.intensityEnabled, "soundintensity", ref ret);

		return ret;
	}

	public void Load (Dictionary<string, string> data)
	{
		// Restores electricity directly rather than through DrainTunnelWater, so loading sends no
		// analytics and does not autosave.
		electricity.SetElectricity (SaveManager.LoadPersistentBool ("electricity", ref data));
		waterDrained = SaveManager.LoadPersistentBool ("waterDrained", ref data);
		if (HydroponicsAmbientSounds.instance != null)
			HydroponicsAmbientSounds.instance.intensityEnabled = SaveManager.LoadPersistentBool ("soundintensity", ref data);
	}

	public MonoBehaviour GetMonoBehaviour ()
	{
		return this;
	}
}
