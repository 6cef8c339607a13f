/*
 * Spins a rigidbody about a set axis while switched on, at a speed read from a knob when it is
 * switched on. After it is switched off, the rotation slows linearly to a stop over SLOWDOWN_TIME
 * while the stop sound plays.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class LabMixer : MonoBehaviour
{
    public float maxRotationSpeed;
    float currentRotationSpeed;

    public Vector3 rotationAxis;
    public bool isOn;

    Rigidbody rb;

	
	private Sound.SoundRef rotationSound;

	void Start()
	{
        rb = GetComponent<Rigidbody>();
    }

    const float SLOWDOWN_TIME = 1.863f; // The time it takes for the mixer to slow down after turning it off (length of test_tube_machine_stop sound)
    float timeTurnedOff;
    
    public GeneralInteraction speedKnob;

	public void Toggle()
    {
        isOn = !isOn;
        if (isOn)
        {
            // The speed is sampled only when switched on, so turning the knob while running has no
            // effect until the next toggle.
            UpdateSpeed();
			Sound.PlaySound("test_tube_machine_start", gameObject);
			rotationSound = Sound.PlaySound("test_tube_machine_on", gameObject);
        }
        else
        {
            // This timestamp drives the coast-down in FixedUpdate.
            timeTurnedOff = Time.time;

			Sound.PlaySound("test_tube_machine_stop", gameObject);
			
			if (rotationSound != null)
			{
				rotationSound.Stop();
				rotationSound = null;
			}
		}
    }

	void OnDisable()
	{
		if ( rotationSound != null && rotationSound.IsPlaying() )
			rotationSound.Stop();
	}

	void OnEnable()
	{
		if (rotationSound != null && isOn)
			rotationSound.Play();
	}

	void UpdateSpeed()
    {
        currentRotationSpeed = maxRotationSpeed * speedKnob.GetCompletionPercentage();
    }

    void FixedUpdate()
    {
        if (isOn)
        {
            // Speed is in degrees per second around the scaled axis; for example max 360 with the
            // knob at 0.5 turns 3.6 degrees per 0.02 s step.
            Quaternion framerotation = Quaternion.Euler(currentRotationSpeed * rotationAxis * Time.deltaTime);
            rb.MoveRotation(rb.rotation * framerotation);
        } else
        {
            if (Time.time < timeTurnedOff + SLOWDOWN_TIME)
            {
                // The fraction falls from 1 to 0; for example at 0.93 s after turning off it is
                // about 0.5, so the mixer spins at half speed.
                float fraction = 1 - (Time.time - timeTurnedOff) / SLOWDOWN_TIME;
                Quaternion framerotation = Quaternion.Euler(fraction * currentRotationSpeed * rotationAxis * Time.deltaTime);
                rb.MoveRotation(rb.rotation * framerotation);
            }
        }
	}
}
