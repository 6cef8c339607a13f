/*
 * Turns the object toward a target in the chosen update callback: instantly when smooth is zero,
 * otherwise by at most smooth degrees per second.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
	public enum UpdateFunc
	{
		Update,
		LateUpdate,
		FixedUpdate
	}
	public UpdateFunc updateFunction;

	public Transform target;
	public float smooth;

	// Update is called once per frame
	void Update ()
	{
		if (updateFunction == UpdateFunc.Update)
			UpdateLookAt(Time.deltaTime);
	}

	void LateUpdate()
	{
		if (updateFunction == UpdateFunc.LateUpdate)
			UpdateLookAt(Time.deltaTime);
	}

	void FixedUpdate()
	{
		if (updateFunction == UpdateFunc.FixedUpdate)
			UpdateLookAt(Time.fixedDeltaTime);
	}

	void UpdateLookAt(float dt)
	{
		if (target != null)
		{
			if (smooth == 0.0f)
				transform.LookAt(target);
			else
			{
				Quaternion newRot = Quaternion.LookRotation(target.transform.position - transform.position);
				// RotateTowards caps each step in degrees, so smooth 90 with dt 0.02 turns at most
				// 1.8 degrees per call.
				transform.rotation = Quaternion.RotateTowards(transform.rotation, newRot, smooth * dt);
			}
		}
	}
}
