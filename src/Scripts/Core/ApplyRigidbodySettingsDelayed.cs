/*
 * Waits `delay` seconds plus one more frame, then writes gravity, collision, velocity and
 * constraint settings onto the object's Rigidbody and removes this component, so the settings are
 * applied once.
 */
using UnityEngine;
using System.Collections;

public class ApplyRigidbodySettingsDelayed : MonoBehaviour
{
	public float delay = 1.0f;
	public bool zeroVelocity = false;
	public bool zeroAngularVelocity = false;
	public bool freezeLocalRotation = false;
	public RigidbodyConstraints constraints;
    public bool gravity = true;
    public bool detectCollisions = true;
    public bool smallUpwardNod = false;

	void Awake()
	{
		if (GetComponent<Rigidbody>() == null)
		{
			Debug.LogError("ApplyRigidbodySettingsDelayed: No Rigidbody found in " + name);
			Destroy(this);
		}
	}

	void Start()
	{
		StartCoroutine(WaitAndApplySettings());
	}

	IEnumerator WaitAndApplySettings()
	{
		yield return new WaitForSeconds(delay);
        yield return null;

		Rigidbody rb = GetComponent<Rigidbody>();
        rb.useGravity = gravity;
        rb.detectCollisions = detectCollisions;

        if (zeroVelocity)
            rb.velocity = Vector3.zero;
		if (zeroAngularVelocity)
			rb.angularVelocity = Vector3.zero;
		if (freezeLocalRotation)
			gameObject.AddComponent<FreezeLocalRotation>();
		// Constraints are written whatever the flags say, so the inspector value, which defaults
		// to no constraints, replaces what the body had.
		rb.constraints = constraints;
        if (smallUpwardNod)
            rb.AddForce(Vector3.up * 0.1f);

		Destroy(this);
	}
}
