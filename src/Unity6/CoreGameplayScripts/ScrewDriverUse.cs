/*
 * Use starts a three-second run: Update spins the head about its local x axis, FixedUpdate adds
 * random forces to the rigidbody, the controller vibrates while carried and a motor sound plays.
 * Update ends the run when the timer passes and stops the sound.
 */
using UnityEngine;
using System;

public class ScrewDriverUse : SecondaryUse
{
	private float vibrationTimer;
	private const float vibrationSpeed = 500f;
	private const float vibrationForce = 3f;
	private bool isVibrating;
	public Transform head;
	public AnimateLocalRotation button;
	private Rigidbody rb;
	private float vibrationTime = 3f;
	private Sound.SoundRef soundRef;

	public override void Awake()
	{
		isDefault = false;
	}

	private void Start() {
		// Holds the button for the rest of the run, e.g. 3 s minus its animation duration.
		button.delayBetweenPingPong = vibrationTime - button.duration;
		rb = GetComponent<Rigidbody>();
	}

	public override void UpdateOnCarry()
	{
		if (isVibrating) {
			Singleton<Vibration>.instance.Vibrate (1f, 1f);
		}
	}
	
	private void Update () {
		if (!isVibrating) {
			return;
		}

		if (Time.time < vibrationTimer) {
			head.Rotate(Vector3.right, vibrationSpeed * Time.deltaTime, Space.Self);
		} else {
			isVibrating = false;
		}
		if (isVibrating && soundRef == null)
		{
			soundRef = Sound.PlaySound ("screwdriver_motor", gameObject, 0.5f);
		}
		else if (!isVibrating && soundRef != null)
		{
			soundRef.Stop ();
			soundRef = null;
		}
	}

	private void FixedUpdate() {
		if(isVibrating) {
			var x = UnityEngine.Random.Range(-1f, 1f);
			var y = UnityEngine.Random.Range(-1f, 1f);
			var z = UnityEngine.Random.Range(-1f, 1f);

			var v = new Vector3(x, y, z) * vibrationForce;

			rb.AddForce(v);
		}
	}

	public override void Use()
	{
		// Presses during a run do not extend it.
		if (!isVibrating) {
			vibrationTimer = Time.time + vibrationTime;
			isVibrating = true;
			button.StartAnimating ();
		}
	}
}
