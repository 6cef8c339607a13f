// A place the teleport arc can climb: a position inside its collider sends the player to pos1 or pos2, its two ends.
using UnityEngine;
using System.Collections.Generic;

public class TeleportClimbArea : MonoBehaviour {
	static List<TeleportClimbArea> areas = new List<TeleportClimbArea>();

	public Transform pos1;
	public Transform pos2;

	void OnEnable() {
		areas.Add(this);
	}

	void OnDisable() {
		areas.Remove(this);
	}

	public static TeleportClimbArea GetClimbAreaForPos(Vector3 pos) {
		foreach (TeleportClimbArea area in areas) {
			foreach (Collider c in area.GetComponentsInChildren<Collider>()) {
				if (c.enabled && c.bounds.Contains(pos))
					return area;
			}
		}
		return null;
	}
}
