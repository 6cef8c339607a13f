/*
 * Turns the control room lights off when the player enters carrying the first lab key. That state
 * is saved through the save manager so a load can restore it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StorageDarkness : Singleton<StorageDarkness>, IPersistent 
{	
	public Transform soundPos;
	
	bool lightsOff = false;

	public void InitPersistent()
	{		
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	
	public bool LightsOff()
	{
		return lightsOff;
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == Player.instance.gameObject && Inventory.instance.HasItem(QuestItem.ID.LAB_KEY_1))
		{
			lightsOff = true;
			ControlRoom.instance.SetLights(false);
			Sound.PlaySound("big_lights_off", soundPos.position);
		}
	}
	
	public string GetUniqueID()
	{
		return "storage";
	}
	
	public Dictionary<string,string> GetSaveData()
	{
		Dictionary<string,string> data = new Dictionary<string, string>();
		
		// Stored as "1" or "0"; Load treats only 1 as lights off.
		data["lightsoff"] = lightsOff ? "1" : "0";
		
		return data;
	}
	
	public void Load(Dictionary<string,string> data)
	{
		lightsOff = SaveManager.LoadPersistentInt("lightsoff", ref data) == 1;
		// Lights are set in both directions, so loading a save with the lights on switches them
		// back on.
		ControlRoom.instance.SetLights(!lightsOff);
	}
	
	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}
	
}
