/*
 * Runs a disposal hatch. Objects on valid layers that have a player interaction are queued when
 * they enter the trigger, and turning the handle opens or closes the hatch in two animated stages.
 * Closing, unless isFull, lights the purge LED and enables the purge collider. Half a second later
 * it moves every queued object under purgedObjectsParent and deactivates it. Only isOpen is saved,
 * under an ID shared by all units in the same dimension, and InitPersistent must run first to find
 * the BoxCollider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GarbageDisposalUnit : MonoBehaviour, IPersistent 
{
	public bool isFull;
	public LedLight fullLed;
	public LedLight purgeLed;
	public LayerMask validLayers;
	private List<GameObject> purgeObjects = new List<GameObject>();
	private BoxCollider purgeCollider;
	public GeneralInteraction handle;
	public AnimateLocalPosition doorRoot;
	public AnimateLocalPosition door;
	public Transform purgedObjectsParent;
	private bool isOpen;

	
	public string GetUniqueID()
	{
		string postfix = (Utils.GetParentDimensionForObject(gameObject) != DimensionManager.Dimension.DARK) ? "Light" : "Dark";
		return "GarbageDisposalUnit" + postfix;
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentBool(isOpen, "isOpen", ref data);
		return data;
	}

	public void Load(Dictionary<string, string> data)
	{
		isOpen = SaveManager.LoadPersistentBool("isOpen", ref data);

		// Load restores only the open pose; a saved closed state leaves the animators as they are.
		if (isOpen)
		{
			door.SetPhase(1.0f);
            doorRoot.SetPhase(1.0f);
		}
	}

	public void InitPersistent()
	{
		purgeCollider = GetComponent<BoxCollider>();
		purgeCollider.enabled = false;
		isOpen = false;

		if (isFull)
		{
			fullLed.SetOn();
		}
		else
		{	
			fullLed.SetOff();
		}
		purgeLed.SetOff();

		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	
	void UpdateLight()
	{
		StopCoroutine("LightAnimation");
		StartCoroutine("LightAnimation");
	}
	
	void OnTriggerEnter(Collider col)
	{
		// Tests the collider's layer bit against the mask; for example, layer 8 is accepted only
		// if bit value 256 is set.
		if (((1 << col.gameObject.layer) & validLayers)!=0)
		{
			if (!HasPurgeObject(col.gameObject) && PlayerInteraction.GetInteractionForCollider(col))
			{
				// Queues the object that owns the player interaction rather than the collider's
				// own object.
				purgeObjects.Add((PlayerInteraction.GetInteractionForCollider(col).gameObject));
				Debug.Log("Added " + col.gameObject.name + " to be purged.");
			}
		}
	}
	
	bool HasPurgeObject(GameObject o)
	{
		for (int i = 0; i < purgeObjects.Count; i++)
		{
			if (purgeObjects[i] == o.gameObject)
				return true;
		}
		return false;
	}
	
	public void UpdateHandle()
	{
		// A handle below 0.05 closes an open hatch and one above 0.095 opens a closed one; values
		// in between change nothing.
		if (handle.GetCompletionPercentage() < 0.05f && isOpen) 
		{
			//Turn off
			StartCoroutine("CloseHatch");
		}
		else if (handle.GetCompletionPercentage() > 0.095f && !isOpen) 
		{
			//Turn on
			StartCoroutine("OpenHatch");
		}
	}
	
	public void Purge()
	{
		if (purgeCollider == null)
		{
			Debug.LogError("No purge collider for garbage displosal unit!");
		}
		else
		{
			purgeCollider.enabled = true;
		}
		// The delay lets the newly enabled trigger report objects already inside it before
		// PurgeAll runs.
		Invoke("PurgeAll", 0.5f);
	}
	
	void PurgeAll()
	{
		for (int i = 0; i < purgeObjects.Count; i++)
		{
			Debug.Log("Purging: " + purgeObjects[i].name);
			purgeObjects[i].transform.position = purgedObjectsParent.position;
			purgeObjects[i].transform.parent = purgedObjectsParent;
			
			Collectable collectable = purgeObjects[i].GetComponent<Collectable>();
			if (collectable != null) 
			{
				if (collectable.isBookToBeBurnt)
				{
					StatsTracker.imAfraidDave = true;
				}
					
				if (collectable.name == "prop_bonzai _blooming")
					StatsTracker.bonzai_burnt = true;

				// Marks the collectable as no longer in play.
				collectable.isUsedInGame = false;
			}
			
			purgeObjects[i].SetActive(false);
		}

		purgeCollider.enabled = false;
	}
	
	IEnumerator OpenHatch()
	{
		// isOpen is set at the start, so UpdateHandle does not start a second opening while the
		// animation runs.
		isOpen = true;
		handle.selectable = false;
		Player.instance.StopInteraction();
		door.StartAnimating();
		while (door.IsAnimating()) yield return null;
		doorRoot.StartAnimating();
		while (doorRoot.IsAnimating()) yield return null;
		handle.selectable = true;
	}
	
	IEnumerator CloseHatch()
	{
		// The handle stays unselectable for the whole close and purge, and interaction is stopped
		// first.
		handle.selectable = false;
		Player.instance.StopInteraction();
		doorRoot.StartAnimating(true);
		while (doorRoot.IsAnimating()) yield return null;
		door.StartAnimating(true);
		while (door.IsAnimating()) yield return null;
		if (!isFull)
		{
			// Start Disposal
			purgeLed.SetOn();
			Purge();
			Sound.SoundRef sound = Sound.PlaySound("trash_compactor_on", gameObject);
			// The LED stays on for the length of the compactor sound clip.
			yield return new WaitForSeconds(sound.GetClipLength());
			purgeLed.SetOff();
		}
		handle.selectable = true;
		// isOpen turns false only after closing and purging finish.
		isOpen = false;
	}
}
