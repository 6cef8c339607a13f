/*
 * Every LateUpdate, aligns this object's forward axis with the target's forward axis.
 */
using UnityEngine;

public class FollowForwardDirection : MonoBehaviour {
	public GameObject target;

	void LateUpdate() {
		transform.forward = target.transform.forward;
	}
}
