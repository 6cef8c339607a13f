/*
 * Saves whether the control panel has been fitted to the dark airlock door. ControlPanelInserted
 * marks the door solved, shows the panel and hides the quest item slot. It autosaves after 0.2 s
 * before the panel becomes selectable. Load and InitPersistent show the panel and the slot to
 * match the solved flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DarkAirlockDressingRoomDoor : MonoBehaviour, IPersistent
{
	public GameObject controlPanel;
	public QuestItemSlot questItemSlot;
	private bool solved;

	public void InitPersistent ()
	{
		controlPanel.SetActive (solved);
		Singleton<SaveManager>.instance.AddPersistentObject (this);
	}

	private void ControlPanelInserted ()
	{
		solved = true;
		controlPanel.SetActive (true);
		// Selectable stays false until WaitAndSaveOpen turns it back on after saving.
		controlPanel.GetComponentInChildren<GeneralInteraction> ().selectable = false;
		questItemSlot.gameObject.SetActive (false);
		StartCoroutine (WaitAndSaveOpen ());
	}

	public string GetUniqueID ()
	{
		return "dark_airlock_door";
	}

	public Dictionary<string, string> GetSaveData ()
	{
		Dictionary<string, string> ret = new Dictionary<string, string> ();
		
		SaveManager.SavePersistentBool (solved, "solved", ref ret);
		
		return ret;
	}

	public void Load (Dictionary<string, string> data)
	{
		solved = SaveManager.LoadPersistentBool ("solved", ref data);
		if (controlPanel != null) {
			controlPanel.SetActive (solved);
		}
		if (questItemSlot != null) {
			questItemSlot.gameObject.SetActive (!solved);
		}
	}

	public MonoBehaviour GetMonoBehaviour ()
	{
		return this;
	}

	private IEnumerator WaitAndSaveOpen ()
	{
		yield return new WaitForSeconds (0.2f);
		// The autosave runs before the panel is selectable again, so the solved state is written
		// before the player can use the panel.
		Singleton<SaveManager>.instance.AutoSave ();
		controlPanel.GetComponentInChildren<GeneralInteraction>().selectable = true;
	}
}
