/*
 * Registers the crate with the SaveManager as a persistent object whose ID combines its name and
 * its rigidbody's id. It saves an empty dictionary, and loading restores nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CargoCrate : MonoBehaviour, IPersistent
{
	public void InitPersistent()
	{
		this.persistentRb = base.GetComponent<PersistentRigidbody>();
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	private void Start()
	{
	}

	public string GetUniqueID()
	{
		// InitPersistent must have run first so that persistentRb is set.
		return base.transform.name + this.persistentRb.id;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		return dictionary;
	}

	public void Load(Dictionary<string, string> data)
	{
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	private PersistentRigidbody persistentRb;
}
