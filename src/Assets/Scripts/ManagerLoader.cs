using UnityEngine;
using System;
using System.Collections.Generic;

public class ManagerLoader : MonoBehaviour {
	/// <summary>
	/// Adds preconfigured game objects to the scene. 
	/// Can be used to add prefab game objects to the scene.
	/// Useful for anything that needs to be always active, eg. controllers.
	/// game controllers etc.
	/// </summary>
	public List<GameObject> loadObjects;	// Manager prefabs that must be loaded.

	void Awake() {
		foreach (GameObject go in loadObjects) {
			if (go == null) {
				Debug.LogWarning("ManagerLoader has null reference.");
				continue;
			}
			GameObject go_ = (GameObject)GameObject.Instantiate(go);
			go_.name = go_.name.Replace("(Clone)", string.Empty);
			go_.transform.parent = this.transform;
		}
	}

	public static void CreateManagerLoaderIfNotExists() {
		if (GameObject.FindObjectOfType<ManagerLoader>() != null) {
			return; // Already created
		}

		GameObject go = Resources.Load("Prefabs/Manager Loader") as GameObject;
		if (go != null) {
			GameObject.Instantiate(go);
		}
	}
}
