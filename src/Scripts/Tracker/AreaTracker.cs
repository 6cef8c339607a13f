/*
 * Keeps gameObjects as the list of objects inside this trigger, in one of two modes chosen by
 * trackOnStay. Without it, the enter and exit callbacks add and remove entries and fire OnEnter
 * and OnExit. With it, OnTriggerStay gathers objects during physics steps, and LateUpdate swaps
 * them into gameObjects and fires OnStay for each.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaTracker : MonoBehaviour {

	public List<GameObject> gameObjects = new List<GameObject>();

	public bool trackOnStay;
	public bool trackRigidbodies = true;

	List<GameObject> stayingGameObjects;
	bool physicsStepped;

	void FixedUpdate() {
		physicsStepped = true;
	}

	void Awake() {
		if (trackOnStay) {
			stayingGameObjects = new List<GameObject>();
		}
	}

	/// <summary>
	/// With trackRigidbodies set, an entry is the rigidbody's GameObject, so a body with several
	/// colliders is added only once. Colliders with no rigidbody are ignored.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		if (trackOnStay) {
			return;
		}
		GameObject go = null;
		if (trackRigidbodies) {
			if (other.attachedRigidbody == null) {
				return;
			}
			go = other.attachedRigidbody.gameObject;
		} else {
			go = other.gameObject;
		}
		if (!gameObjects.Contains(go)) {
			gameObjects.Add(go);
			OnEnter(go);
		}
	}

	void OnTriggerStay(Collider other) {
		if (!trackOnStay) {
			return;
		}
		if (stayingGameObjects == null) {
			stayingGameObjects = new List<GameObject>();
		}
		GameObject go = null;
		if (trackRigidbodies) {
			if (other.attachedRigidbody == null) {
				return;
			}
			go = other.attachedRigidbody.gameObject;
		} else {
			go = other.gameObject;
		}
		if (!stayingGameObjects.Contains(go)) {
			stayingGameObjects.Add(go);
		}
	}

	void OnTriggerExit(Collider other) {
		if (trackOnStay) {
			return;
		}
		GameObject go = null;
		if (trackRigidbodies) {
			if (other.attachedRigidbody == null) {
				return;
			}
			go = other.attachedRigidbody.gameObject;
		} else {
			go = other.gameObject;
		}
		if (gameObjects.Contains(go)) {
			gameObjects.Remove(go);
			OnExit(go);
		}
	}

	protected virtual void OnEnter(GameObject go) { }
	protected virtual void OnExit(GameObject go) { }
	protected virtual void OnStay(GameObject go) { }

	void LateUpdate() {
		if (!trackOnStay) {
			return;
		}
		if (stayingGameObjects == null) {
			stayingGameObjects = new List<GameObject>();
		}
		// Frames with no FixedUpdate get no stay callbacks, so rebuilding the list on such a frame
		// would empty it while objects are still inside.
		if (!physicsStepped) {
			return;
		}
		physicsStepped = false;
		gameObjects.Clear();
		for (int i = 0; i < stayingGameObjects.Count; i++) {
			GameObject go = stayingGameObjects[i];
			gameObjects.Add(go);
			OnStay(go);
		}
		stayingGameObjects.Clear();
	}


}
