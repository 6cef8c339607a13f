/*
 * Builds and initialises a list of scene objects that carry at least one IPersistent script.
 * UpdateObjects scans twice, once with the dark dimension active and once with the light one, so
 * objects from both are collected, and leaves the light dimension active. InitAll then reads that
 * list once and calls InitPersistent on every IPersistent component it finds.
 */
using UnityEngine;
using System.Collections.Generic;

public class PersistentObjects : Singleton<PersistentObjects> {
	public List<GameObject> peristentObjects;
	private bool isInited;
	
	public void UpdateObjects() 
	{
		peristentObjects = new List<GameObject>();
		Singleton<DimensionManager>.instance.SetActiveDimension(DimensionManager.Dimension.DARK, false);
		AddAllActiveMonos();
		Singleton<DimensionManager>.instance.SetActiveDimension(DimensionManager.Dimension.LIGHT, false);
		AddAllActiveMonos();

		Debug.Log("Updated all " + peristentObjects.Count + " persistent objects successfully.");
	}

	void AddAllActiveMonos() {
		// FindObjectsOfType returns only active objects, which is why the caller switches
		// dimensions between scans.
		object [] activeGameObjects = Object.FindObjectsOfType(typeof(GameObject));
		foreach (object o in activeGameObjects)
		{
			GameObject g = (GameObject)o;
			MonoBehaviour[] scripts = g.GetComponents<MonoBehaviour>();

			foreach (MonoBehaviour script in scripts) {
				// The Contains check stops an object found in both scans from being listed twice,
				// and break adds it once however many IPersistent scripts it has.
				if (script is IPersistent && !peristentObjects.Contains(g)) {
					peristentObjects.Add(g);
					break;
				}
			}
		}
	}
	
	public void InitAll() 
	{
		// A second call only logs an error, so components are never registered twice.
		if (isInited) {
			Debug.LogError("Trying to init persistent objects again. Init terminated.");
			return;
		}

		Debug.Log("Inited: " + peristentObjects.Count + " persistent objects.");
		if (peristentObjects.Count == 0) {
			Debug.LogError("No persistent objects found! Please generate a new list.", gameObject);
		}
		// Null entries, such as destroyed objects, are logged by index and skipped.
		for (int i = 0; i < peristentObjects.Count; i++) {
			if (peristentObjects[i] != null) {
				MonoBehaviour[] allBehaviours = peristentObjects[i].GetComponents<MonoBehaviour>();
				for (int c = 0; c < allBehaviours.Length; c++) {
					if (allBehaviours[c] is IPersistent) {
						((IPersistent)allBehaviours[c]).InitPersistent();
					}
				}
			} else {
				Debug.LogError("Null persistent objects at " + i);
			}
		}

		// This is set even when the list was empty, so an empty first run still blocks later
		// calls.
		isInited = true;
	}

}
