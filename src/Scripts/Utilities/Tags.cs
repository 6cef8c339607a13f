/*
 * Registry keyed by GameObject instance ID, so code can ask whether an object is climbable;
 * unregistered objects answer false.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tags : MonoBehaviour {

	public static Dictionary<int, Tags> taggedGameObjects = new Dictionary<int, Tags>();

	public enum Tag {
		CLIMBABLE
	};

	public bool climbable;

	void Awake() {
		if(taggedGameObjects.ContainsKey(gameObject.GetInstanceID())) {
			// Removing first lets a later Tags on the same object replace the earlier entry
			// instead of throwing on Add.
			taggedGameObjects.Remove(gameObject.GetInstanceID());
		}
		taggedGameObjects.Add(gameObject.GetInstanceID(), this);
	}

	public static bool CheckForTag(GameObject go, Tag tag) {
		if(!taggedGameObjects.ContainsKey(go.GetInstanceID())) return false;
		return CheckForTag(taggedGameObjects[go.GetInstanceID()], tag);
	}
	public static bool CheckForTag(Tags tags, Tag tag) {
		switch(tag) {
			case Tag.CLIMBABLE:
				return tags.climbable;
		}
		return false;
	}
}
