/*
 * Detaches this object to the scene root when it awakes.
 */
using UnityEngine;

public class NullParentOnAwake : MonoBehaviour {

	void Awake() {
		transform.parent = null;
	}
}
