/*
 * Each LateUpdate copies the target's Euler angles plus per-axis offsets onto the chosen axes,
 * keeping this object's own angle on unfollowed axes.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour {

	public GameObject target;

	public bool followX = true;
	public bool followY = true;
	public bool followZ = true;

	public Vector3 offsetAngles = Vector3.zero;

	void LateUpdate() {

		Vector3 euler = transform.eulerAngles;

		if (followX) {
			euler.x = target.transform.eulerAngles.x + offsetAngles.x;
		}

		if (followY) {
			euler.y = target.transform.eulerAngles.y + offsetAngles.y;
		}

		if (followZ) {
			euler.z = target.transform.eulerAngles.z + offsetAngles.z;
		}

		transform.eulerAngles = euler;
	}
}
