/*
 * Use starts a vibrationTime-second run: Update spins the head, FixedUpdate pushes the rigidbody
 * with random forces, the controller vibrates while carried and a motor sound loops. Update ends
 * the run once the timer passes, which also stops the sound.
 */
using UnityEngine;
using System;

public class ToothbrushUse : SecondaryUse
{
	private float vibrationTimer;
	private const float vibrationSpeed = 500f;
    private const float vibrationForce = 10f;
	private bool isVibraring;
	public Transform head;
	public AnimateLocalPosition button;
    private Rigidbody rb;
	private float vibrationTime = 10f;
    private Sound.SoundRef soundRef;

	public override void Awake()
	{
		isDefault = false;
	}

	private void Start() {
		// Keeps the button pressed until the run ends: vibrationTime minus the animation duration.
		button.delayBetweenPingPong = vibrationTime - button.duration;
		rb = GetComponent<Rigidbody>();
	}

	public override void UpdateOnCarry()
	{
		if (isVibraring) {
			Singleton<Vibration>.instance.Vibrate (1f, 1f);
		}
	}
	
	private void Update () {
		if (!isVibraring) {
			return;
		}

		if (Time.time < vibrationTimer) {
			head.Rotate(Vector3.up, vibrationSpeed * Time.deltaTime, Space.Self);
		} else {
			isVibraring = false;
		}

		// Starts the sound once per run; stops it on the frame the run ends.
		if (isVibraring && soundRef == null)
		{
			soundRef = Sound.PlaySound ("screwdriver_motor", gameObject, 0.3f, 0.8f);
		}
		else if (!isVibraring && soundRef != null)
		{
			soundRef.Stop ();
			soundRef = null;
		}
	}

	private void FixedUpdate() {
		if (isVibraring) {
			var x = UnityEngine.Random.Range (-1f, 1f);
			var y = UnityEngine.Random.Range (-1f, 1f);
			var z = UnityEngine.Random.Range (-1f, 1f);

			var v = new Vector3 (x, y, z) * vibrationForce;

			rb.AddForce (v);
		}
	}

	public override void Use()
	{
		if (!isVibraring) {
			vibrationTimer = Time.time + vibrationTime;
			isVibraring = true;

			button.StartAnimating ();
		}
	}
}
