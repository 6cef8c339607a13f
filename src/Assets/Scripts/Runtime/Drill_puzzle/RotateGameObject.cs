// Spins its object about its local y axis at rot_speed_y degrees a second.
using UnityEngine;

public class RotateGameObject : MonoBehaviour {
	public float rot_speed_y;

	void Update() {
		transform.Rotate(Vector3.up, rot_speed_y * Time.deltaTime);
	}
}
