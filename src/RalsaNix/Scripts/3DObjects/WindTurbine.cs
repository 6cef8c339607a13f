/*
 * Spins the blades and sways the missile around Y, both scaled by multiplier. StartSpinning also
 * ramps multiplier up to 1.
 */
using UnityEngine;

public class WindTurbine : MonoBehaviour {

	public bool spinAtStart;

	bool isSpinning;
	bool increaseSpinSpeed;

	public Transform blades;

	public Transform missile;

	Vector3 missileStartRotation;

	public float multiplier;

	public float rotationSpeed = 100.0f;

	public float missileRotationSpeed = 10.0f;

	public float missileRotationAngle = 30.0f;

	public float speedToGainMaxSpeed = 0.1f;

	// Use this for initialization
	void Start ()
	{
		missileStartRotation = missile.localEulerAngles;

		if (spinAtStart)
		{
			// Spinning from the start uses the inspector multiplier without ramping it.
			isSpinning = true;
		}
	}

	/* Triggered by RTE. */
	public void Explode()
	{
		StartSpinning();
	}

	public void StartSpinning()
	{
		isSpinning = true;
		increaseSpinSpeed = true;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!isSpinning)
		{
			return;
		}

		if (multiplier < 1.0f && increaseSpinSpeed)
		{
			// Rises by speedToGainMaxSpeed per second. For example, 0.1 takes ten seconds to go
			// from 0 to 1.
			multiplier += Time.deltaTime * speedToGainMaxSpeed;
			multiplier = Mathf.Clamp01(multiplier);
		}

		blades.Rotate(Vector3.right, -rotationSpeed * multiplier * Time.deltaTime, Space.Self);
		// Sways between plus and minus missileRotationAngle times multiplier.
		float angle = Mathf.Sin(Time.time * missileRotationSpeed) * missileRotationAngle * multiplier;
		missile.localEulerAngles = missileStartRotation + Vector3.up * angle;
	}
}
