/*
 * Drives a two-pivot turret each physics step: joystick and turntable inputs are summed into an
 * input vector, which accelerates a damped angular speed that turns rotA and rotB. A ray from
 * rayStart along its up axis then kills the player, flings light resting rigidbodies away, or
 * latches onto a heavy one and pulls it toward a hold point currentBeamLength out along the ray. A
 * second, unlimited ray places the visible laser beam, dot and tube light. SetGun switches
 * emitters, lights, LED and sounds together, and SetBroken forces the gun off and blocks
 * re-enabling. Beam length, power state and both pivot rotations round-trip through SaveManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ParticlePlayground;

public class GravityGunController : MonoBehaviour, IPersistent {
	public Transform rotA;
	public Transform rotB;
	public Vector3 rotAAxis = Vector3.right;
	public Vector3 rotBAxis = Vector3.up;
	public Transform rayStart;
	/// <summary>
	/// The x components apply to rotA and the y components to rotB; damp multiplies the speed every
	/// step, so values below 1 make it decay.
	/// </summary>
	public Vector2 acceleration;
	public Vector2 damp;

	public ParticleSystem beamParticles = null;
	public PlaygroundParticlesC pgBeamParticles = null;

	/// <summary>
	/// Angular speed in degrees per fixed step, x for rotA and y for rotB.
	/// </summary>
	private Vector2 rotSpeed;

	public float pullForce = 3f; //The force applied to the target object.

	public float objectHitDistance = 20f; //How far the raycast reaches.
	public float maxBeamLength = 10f;
	public float minBeamLength = 1f;
	/// <summary>
	/// Distance from rayStart to the hold point the target is pulled toward, clamped to
	/// minBeamLength..maxBeamLength.
	/// </summary>
	private float currentBeamLength;

	//This vector will hold our last inputs from the FixedUpdate.
	private Vector2 prevInputAxis = Vector2.zero;

	public Collider lastHitCollider;
	public GameObject targetObject; //The last hit object by the raycast

	public JoystickInteraction beamLengthJoystick;

	public JoystickInteraction angleJoystick;
	public JoystickInteraction spinJoystick;

	public JoystickInteraction fourWayJoystick;
	public JoystickInteraction angleJoystick2;
	public WheelInteraction turntable;

	public bool isSimple;
	public JoystickInteraction simpleJoystick;

	public GameObject laserBeam;
	public GameObject laserDot;
	public Light laserLight;
	public CustomLight laserTubeLight;

	public bool gunEnabled = true;
	private bool broken;

	public Sound beamSound;
	float prevRotationSoundTime = 0f;

	public LedLight powerLed;

	public LayerMask laserLayers;

	private string saveId;

	#region IPersistent

	public void InitPersistent()
	{
		// Starts halfway out, e.g. 5 when maxBeamLength is 10, until Load replaces it.
		currentBeamLength = maxBeamLength / 2f;
		SetGun(gunEnabled);
		// The object's name becomes the ID returned by GetUniqueID.
		saveId = transform.name;
		SaveManager.instance.AddPersistentObject (this);
	}

	public string GetUniqueID()
	{
		return saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string,string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentFloat (currentBeamLength, "currentBeamLength", ref data);
		SaveManager.SavePersistentBool (gunEnabled, "gunEnabled", ref data);
		SaveManager.SavePersistentQuaternion (rotA.localRotation, "rotA", ref data);
		SaveManager.SavePersistentQuaternion (rotB.localRotation, "rotB", ref data);
		return data;
	}

	public void Load(Dictionary<string,string> data)
	{
		currentBeamLength = SaveManager.LoadPersistentFloat ("currentBeamLength", ref data);
		gunEnabled = SaveManager.LoadPersistentBool ("gunEnabled", ref data);
		rotA.localRotation = SaveManager.LoadPersistentQuaternion ("rotA", ref data);
		rotB.localRotation = SaveManager.LoadPersistentQuaternion ("rotB", ref data);
		// Re-applies the loaded power state so beam visuals, LED and sound match it.
		SetGun(gunEnabled);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	#endregion

    public void SetGun(bool enabled)
    {
		// While broken, enable requests are ignored but disabling still runs.
		if(broken)
		{
			if(enabled) return;
		}

		if(beamParticles != null)
		{
			beamParticles.enableEmission = enabled;
			Light [] lights = beamParticles.GetComponentsInChildren<Light>();
			foreach(Light l in lights)
			{
				l.enabled = enabled;
			}
		}

		if(pgBeamParticles != null)
		{
			pgBeamParticles.Emit(enabled);
			pgBeamParticles.turbulenceStrength = 5f;
		}

        laserBeam.SetActive(enabled);
        laserDot.SetActive(enabled);
		laserTubeLight.gameObject.SetActive(enabled);
		laserLight.gameObject.SetActive(enabled);

	    if (enabled)
	    {
	        powerLed.SetOn();
	        beamSound.Play();
	        Sound.PlaySound("laser_power_on", transform.position);
	    }
	    else
	    {
	        powerLed.SetOff();
            // The power-off sound plays only if the hum was running, so disabling an already-off
            // gun stays silent.
            if(beamSound.IsPlaying())
	            Sound.PlaySound("laser_power_off", transform.position);
	        beamSound.Stop();
	    }

		// Set last, so a rejected enable leaves gunEnabled unchanged.
		gunEnabled = enabled;
	}

	public void SetBroken(bool broken)
	{
		this.broken = broken;
		var renderers = laserBeam.GetComponentsInChildren<Renderer>();
		foreach (var renderer in renderers)
		{
			renderer.enabled = !broken;
		}

		laserDot.SetActive(!broken);
		// The flag is already updated, so breaking turns the gun off and repairing turns it back
		// on.
		SetGun(!broken);
    }

    public void TogglePower(float power)
    {
        // Hysteresis: 0.95 enables, 0.05 disables, and anything between 0.1 and 0.9 keeps the
        // current state, so a lever resting mid-way does not flicker the gun.
        if (power > 0.9f)
        {
            if (!gunEnabled)
                SetGun(true);
        }
        else if (power < 0.1f)
        {
            if (gunEnabled)
                SetGun(false);
        }
    }

	void FixedUpdate () {
		Vector2 inputAxis = Vector2.zero;

		if(isSimple)
		{
			if(simpleJoystick != null)
			{
				// Simple mode reads only this one joystick.
				inputAxis.x = 0.33f * simpleJoystick.GetHorizontal();
				inputAxis.y = 0.33f * simpleJoystick.GetVertical();
			}
		}
		else
		{
			if(angleJoystick != null)
			{
				inputAxis.y += 0.35f * angleJoystick.GetVertical();
			}

			if(angleJoystick2 != null)
			{
				inputAxis.x += 0.35f * angleJoystick2.GetVertical();
			}

			if(spinJoystick != null)
			{
				inputAxis.x += 0.25f * spinJoystick.GetVertical();
			}

			if(fourWayJoystick != null)
			{
				inputAxis.x += 0.35f * fourWayJoystick.GetVertical();
				inputAxis.y += 0.35f * fourWayJoystick.GetHorizontal();
			}

			if (turntable != null)
			{
				inputAxis.y += 0.1f * turntable.GetAngleChange();
			}
		}

        if (gunEnabled) //whine
        {
            // The whine plays when input starts or reverses (dot with the previous input is zero
            // or negative) or when it stops, at most once per 0.5 s of real time.
            if (inputAxis.sqrMagnitude > 0 && Vector2.Dot(inputAxis, prevInputAxis) <= 0 || (inputAxis.sqrMagnitude == 0 && prevInputAxis.sqrMagnitude > 0))
            {
                if (Time.realtimeSinceStartup - prevRotationSoundTime > 0.5f)
                {
                    prevRotationSoundTime = Time.realtimeSinceStartup;
                    Sound.PlaySound("gravity_gun_rotation", beamSound.transform.position);
                }
            }
        }
        prevInputAxis = inputAxis;

        //Damp the current speed and add change
        rotSpeed = Vector2.Scale(damp, rotSpeed);
		// Damping comes before the new input: with damp.x 0.9 and speed 10, a step without input
		// leaves 9, then 8.1.
		rotSpeed += Vector2.Scale(inputAxis, acceleration);

        if (isSimple)
        {
            // In simple mode only rotB turns, around its local forward and right axes, with no
            // angle limits.
            rotB.Rotate(Vector3.Scale(Vector3.forward, Vector3.one * rotSpeed.y), Space.Self);
            rotB.Rotate(Vector3.Scale(Vector3.right, Vector3.one * rotSpeed.x), Space.Self);
        }
        else
        {
            //Rotate
            Vector3 localEularAngles = rotA.localEulerAngles;
            // Euler angles come back in 0..360, so for a positive axis a value of 180 or more
            // means rotA dipped below zero; zeroing the speed there and at 100..180 keeps rotA
            // roughly between 0 and 100 degrees.
            float localRotA = GetScalarFromVector3(localEularAngles, rotAAxis);
            if (rotSpeed.x < 0.0f && localRotA >= 180.0f)
            {
                rotSpeed.x = 0;
            }
            if (rotSpeed.x > 0.0f && localRotA >= 100 && localRotA < 180)
            {
                rotSpeed.x = 0;
            }

            // Both pivots turn about world-space axes.
            rotB.Rotate(Vector3.Scale(rotBAxis, new Vector3(rotSpeed.y, rotSpeed.y, rotSpeed.y)), Space.World);
            rotA.Rotate(Vector3.Scale(rotAAxis, new Vector3(rotSpeed.x, rotSpeed.x, rotSpeed.x)), Space.World);
        }

		if(beamLengthJoystick != null)
		{
			// Each step adds 0.03 times the stick value, then clamps.
			currentBeamLength = Mathf.Clamp(currentBeamLength + beamLengthJoystick.GetVertical() * 0.03f, minBeamLength, maxBeamLength);
		}

		//Cast a ray from our start point down the specified axis

		RaycastHit hit;
		// Stays null except on the step a new target is latched, so only then is part of the pull
		// applied at the hit point; afterwards the body's own position is used.
		Vector3? hitPoint = null;
		if(gunEnabled && rayStart != null && Physics.Raycast(rayStart.position, rayStart.up, out hit, objectHitDistance, laserLayers))
		{
            lastHitCollider = hit.collider;
			if(hit.collider.gameObject == Player.instance.gameObject && Player.instance.IsAlive())
			{
                StatsTracker.dieGravityGun = true;
				Player.instance.Die(Player.DeathType.GRAVITY_BEAM);
				if(Player.instance.respawnByTeleport)
				{
					SetGun(false);
				}
			}
			
			Rigidbody hitRb = hit.collider.attachedRigidbody;
			if(hitRb != null)
			{
				if(hit.transform.GetComponent<FallenComputer>() != null)
				{
					hit.transform.GetComponent<FallenComputer>().PickUp();
				}

				// Bodies under 8 mass moving slower than 0.5 (0.25 is the squared speed) are
				// thrown back toward the gun with random spin.
				if(hitRb.mass < 8f && (hitRb.velocity.sqrMagnitude < 0.25f))
				{
					if(hitRb.GetComponentInChildren<RiftItem>() == null) //So we don't throw level critical items away by accident ;)
					{
						//Throw it back at the direction of the raycast
						Vector3 force = (-rayStart.up * 5f + UnityEngine.Random.insideUnitSphere).normalized;
						// The velocity change is 15 to 35 along a direction jittered by a random
						// unit-sphere offset.
						hitRb.AddForce(force * (15f + UnityEngine.Random.value * 20f), ForceMode.VelocityChange);
						hitRb.AddTorque(UnityEngine.Random.insideUnitSphere * 30f, ForceMode.VelocityChange);
					}
				}
				else if(hitRb.mass >= 8f && targetObject == null)
				{
					// The beam length snaps to the grab distance, e.g. a hit at 12 with
					// maxBeamLength 10 gives 10.
					currentBeamLength = Mathf.Clamp(hit.distance, minBeamLength, maxBeamLength);
					hit.collider.attachedRigidbody.constraints = RigidbodyConstraints.None;
					hit.collider.attachedRigidbody.isKinematic = false;
					targetObject = hit.collider.attachedRigidbody.gameObject;
					hitPoint = hit.point;
				}
			}
		}
		else
        {
            // A miss or a disabled gun releases the held target.
            lastHitCollider = null;
			targetObject = null;
        }

		// The held target is pulled every step, even when the ray now hits a different object.
		if(targetObject && targetObject.GetComponent<Rigidbody>() != null)
        {
            ApplyForce(targetObject.GetComponent<Rigidbody>(), hitPoint == null ? targetObject.GetComponent<Rigidbody>().position : (Vector3) hitPoint);
        }

		// Runs regardless of objectHitDistance and only positions visuals.
		if(!broken && gunEnabled && Physics.Raycast(rayStart.position, rayStart.up, out hit, float.PositiveInfinity, laserLayers))
		{
			// The beam is centred halfway along the ray and stretched to the hit distance.
			laserBeam.transform.localPosition = new Vector3(0f, hit.distance * 0.5f, 0f);
			laserBeam.transform.localScale = new Vector3(1f, 1f, hit.distance);
			
			laserDot.transform.position = hit.point;
			laserDot.transform.forward = hit.normal;
			
			laserTubeLight.transform.position = 0.5f * (rayStart.position + hit.point);
			laserTubeLight.m_TubeLength = (rayStart.position - hit.point).magnitude;
		}
	}

    void ApplyForce(Rigidbody rb, Vector3 forcePos)
    {
        Vector3 holdPoint = rayStart.position + rayStart.up * currentBeamLength;
        // The direction is normalized, so the pull does not grow with distance; Acceleration mode
        // ignores mass.
        Vector3 force = (holdPoint - rb.position).normalized;
        // 30% of the pull acts at forcePos, which can add torque, and 70% at the body's centre.
        rb.AddForceAtPosition(pullForce * 0.3f * force, forcePos, ForceMode.Acceleration);
        rb.AddForceAtPosition(pullForce * 0.7f * force, rb.position, ForceMode.Acceleration);

        GravityGunItem item = rb.gameObject.GetComponent<GravityGunItem>();
        if (item == null)
        {
            // The marker component is added on first grab and notified each step the body is held.
            item = rb.gameObject.AddComponent<GravityGunItem>();
	    }
        if (item != null)
        {
            item.GravityGunThisFrame();
        }
    }

    public float GetScalarFromVector3(Vector3 v, Vector3 axis)
    {
        // Returns the component for the first nonzero axis component, negated when it is negative;
        // e.g. axis (0,-1,0) and v (10,30,0) give -30, and a zero axis gives 0.
        if (axis.x > 0.0f)
        {
            return v.x;
        } else if (axis.x < 0.0f)
        {
            return -v.x;
        }
        else if (axis.y > 0.0f)
        {
            return v.y;
        }
        else if (axis.y < 0.0f)
        {
            return -v.y;
        }
        else if (axis.z > 0.0f)
        {
            return v.z;
        }
        else if (axis.z < 0.0f)
        {
            return -v.z;
        }
        return 0.0f;
    }

	public void ToggleSimple()
	{
		isSimple = !isSimple;

		//We need to reset the rotation for the rotation to work correctly when we are in non-simple mode
		rotA.localRotation = Quaternion.identity;
		rotB.localRotation = Quaternion.identity;

	}
}
