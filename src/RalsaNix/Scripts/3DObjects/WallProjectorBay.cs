/*
 * Saves and restores whether the projector bay is open, and toggles the bay on eject, resetting
 * the projector to screen zero when it opens. InitPersistent must run before saving, since it
 * builds the save ID from the enclosing dimension and so keeps the Dark and Light copies apart.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallProjectorBay : MonoBehaviour, IPersistent
{

	public WallProjector wallProjector;

	public SimpleAnimator bay;

	[HideInInspector]
	public bool isOpen = false;

	public Transform[] dias;

	public Transform[] diaSlots;

	string saveId;

	public string GetUniqueID()
	{
		return saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentBool(isOpen, "isOpen", ref data);
		return data;
	}

	public void Load(Dictionary<string, string> data)
	{
		if (SaveManager.LoadPersistentBool("isOpen", ref data))
		{
			// Snaps to fully open or fully closed without animating.
			bay.SetPhase(1.0f);
			isOpen = true;
		}
		else
		{
			bay.SetPhase(0.0f);
			isOpen = false;
		}
	}

	public void LoadDias()
	{
		// Dia i belongs to screen i + 1, and screen zero has no dia. The dia of each enabled
		// screen is snapped into its slot.
		for (int i = 0; i < 5; i++)
		{
			if (wallProjector.screens[i + 1].isEnabled)
			{
				dias[i].transform.parent = diaSlots[i];
				dias[i].transform.localPosition = Vector3.zero;
				dias[i].transform.localEulerAngles = Vector3.zero;
			}
		}
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		string dimension;
		if (Utils.GetParentDimensionForObject(gameObject) == DimensionManager.Dimension.DARK)
		{
			dimension = "Dark";
		}
		else
		{
			dimension = "Light";
		}
		saveId = "WallProjectorBay" + dimension;

		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	void PressEject()
	{
		// Presses during the animation are ignored, so isOpen cannot get ahead of the animator.
		if (!bay.IsAnimating())
		{
			bay.StartAnimating(isOpen);
			if (!isOpen && wallProjector != null)
			{
				wallProjector.SetScreenZero();
			}
			isOpen = !isOpen;
			if (isOpen)
			{
				Sound.PlaySound("diaroom_machine_open", gameObject);
			}
			else
			{
				Sound.PlaySound("diaroom_machine_close", gameObject);
			}
		}
	}
}
