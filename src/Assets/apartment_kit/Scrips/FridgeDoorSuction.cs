/*
 * While the hinge sits just off closed, between minAngle and maxAngle degrees either way, it
 * pushes the target with a local-space force each frame.
 */
using UnityEngine;

public class FridgeDoorSuction : MonoBehaviour 
{
	public HingeJoint hinge;
	public Rigidbody target;
	public Vector3 force;
	public float minAngle = 1;
	public float maxAngle = 4;
	
	void Update()
	{
		float angle = Mathf.Abs(hinge.angle);
		if (angle > minAngle && angle < maxAngle)
		{
			target.AddForce(target.transform.TransformDirection(force));
		}
	}
}
