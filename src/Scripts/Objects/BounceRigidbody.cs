/*
 * Makes a Rigidbody hop at random intervals. Update starts a wait once the body sleeps, or at any
 * time when bounceOnSleep is off. After a random delay the coroutine raises a flag, and
 * FixedUpdate applies a random upward impulse and spin on the next physics step. bounceScheduled
 * keeps a single wait pending at a time.
 */
using UnityEngine;
using System.Collections;

public class BounceRigidbody : MonoBehaviour
{
	public float minInterval = 0.5f;
	public float maxInterval = 1.5f;

	public float minForce = 5.0f;
	public float maxForce = 10.0f;

	public bool playSound = false;

	public bool enableBouncing = true;
	public bool bounceOnSleep = true;

	bool bounceScheduled = false;
	bool bounce = false;
	Collectable collectable;

	void Start()
	{
		if (GetComponent<Rigidbody>() == null)
		{
			Debug.LogError(GetType() + ": no rigidbody found.");
			Destroy(this);
		}

		collectable = GetComponent<Collectable>();
	}

	void Update()
	{
		if (enableBouncing && !bounceScheduled)
		{
			if (GetComponent<Rigidbody>().IsSleeping() || !bounceOnSleep)
				StartCoroutine(WaitAndBounce());
		}
	}
	
	IEnumerator WaitAndBounce()
	{
		bounceScheduled = true;
		yield return new WaitForSeconds(Random.Range(minInterval, maxInterval));
		bounce = true;
		bounceScheduled = false;
	}

	void FixedUpdate()
	{
		if (bounce)
		{
			float force = Random.Range(minForce, maxForce);
			// Straight up is tilted by at most 0.1 on each horizontal axis and then normalized.
			// For example, (0.1, 1, -0.1) becomes about (0.099, 0.990, -0.099).
			Vector3 dir = (Vector3.up + (Vector3.right * Random.Range(-0.1f, 0.1f)) + (Vector3.forward * Random.Range(-0.1f, 0.1f))).normalized;
			GetComponent<Rigidbody>().AddForce(dir * force, ForceMode.Impulse);
			GetComponent<Rigidbody>().AddTorque(Random.insideUnitSphere * Random.Range(minForce, maxForce), ForceMode.Impulse);
			bounce = false;
			
			if (playSound && collectable != null)
				collectable.PlayCollisionSound(collectable.CollisionMagnitudeToVolume(force));
		}
	}
}
