/*
 * Shows, hides or flips the active state of one assigned GameObject; the methods take no
 * arguments, so calling them by name with Invoke works.
 */
using UnityEngine;

public class ActivateTriggerer : MonoBehaviour {
	public GameObject targetObject;

	public void ToggleActive() {
		targetObject.SetActive(!targetObject.activeSelf);
	}

	public void SetActiveTrue() {
		targetObject.SetActive(true);
	}

	public void SetActiveFalse() {
		targetObject.SetActive(false);
	}
}
