/*
 * Spins the object every frame about rotateVector at speed degrees per second, in local or world
 * axes.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour {

	public Vector3 rotateVector;
	public float speed;

	public bool rotateLocal = true;

	void Update () {
		if (rotateLocal) {
			transform.Rotate(rotateVector, speed * Time.deltaTime, Space.Self);
		} else {
			transform.Rotate(rotateVector, speed * Time.deltaTime, Space.World);
		}
	}
}
