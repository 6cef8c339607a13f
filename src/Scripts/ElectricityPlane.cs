/*
 * Makes a plane spark in irregular bursts and reacts when particles hit it. Each frame, Update
 * sums three sine waves of real time. While the sum is above a threshold and sparks are enabled,
 * it turns on the particle emitters, the light and the sound, and gives the wire end one random
 * push. Otherwise it turns them off. SetElectricity switches the linked objects, this object's box
 * collider and the sparks together. OnParticleCollision spawns a short-lived splash effect at the
 * top of the collider, no more often than a random cooldown allows.
 */
using UnityEngine;

public class ElectricityPlane : RoomBehaviour
{
    public Rigidbody wireEnd;
    public float wireForceMultiplier = 10f;

    public bool enableSparks = true;

    public ParticlePlayground.PlaygroundParticlesC particles;
    public ParticleSystem particleSystem;

    public Light light;
    float lastSparkleEffectTime = -1;

    public GameObject[] disableObjects;

    public Sound soundToPlay;

    public override void RoomActivation(bool enabled)
    {
        gameObject.SetActive(enabled);
    }

    /// <summary>
    /// True once the current burst has pushed the wire, so the force is applied only on the first
    /// frame of each burst.
    /// </summary>
    bool prevFrame = false;

	void Update () 
	{
		// The sum ranges from -3 to 3. The 31 rad/s term makes the signal flicker quickly, and the
		// slow terms decide when bursts can happen. For example, at t = 1 s the terms give about
		// 0.84 + 0.91 - 0.41 = 1.34, which is above 0.8, so the plane sparks.
		var wave = Mathf.Sin (Time.realtimeSinceStartup * 1f) + Mathf.Sin (Time.realtimeSinceStartup * 2f) + Mathf.Sin (Time.realtimeSinceStartup * 31);
		if (enableSparks && wave > 0.8f)
		{
			if (!prevFrame)
			{
				if (wireEnd != null)
				{
					wireEnd.AddForce (wireForceMultiplier * Random.insideUnitSphere);
				}
				prevFrame = true;
			}

			if (particles != null)
			{
				particles.emit = true;
			}

            if (particleSystem != null)
            {
                particleSystem.enableEmission = true;
            }

			if (light != null)
			{
				light.enabled = true;
			}

            if (!soundToPlay.IsPlaying())
            {
                soundToPlay.Play();
            }
		}
		else
		{
			prevFrame = false;

			if (particles != null)
			{
                particles.emit = false;
			}

			if (particleSystem != null)
			{
                particleSystem.enableEmission = false;
			}

			if (light != null)
			{
				light.enabled = false;
			}
		}
	}

    public void SetElectricity(bool enabled)
    {
        // The collider is toggled inside this loop, so it only changes when disableObjects has at
        // least one entry.
        foreach (GameObject g in disableObjects)
        {
            g.SetActive(enabled);
            var col = GetComponent<BoxCollider>();
            if (col != null)
            {
                col.enabled = enabled;
            }
        }

        enableSparks = enabled;
    }

    public bool ElectricityOn()
    {
        return enableSparks;
    }

	/// <summary>
	/// Update no longer runs once the object is disabled, for example through
	/// RoomActivation(false), so the effects are switched off here rather than left on from the
	/// last burst.
	/// </summary>
	void OnDisable()
	{
		if (light != null)
		{
			light.enabled = false;
		}
		if (particles != null)
		{
            particles.emit = false;
		}
		if (particleSystem != null)
		{
            particleSystem.enableEmission = false;
		}
	}

    public ParticleCollisionEvent[] collisionEvents;

	void OnParticleCollision(GameObject other)
	{
		var pSystem = other.GetComponent<ParticleSystem>();
		if (pSystem != null)
		{
			// The array is grown to the size the colliding system reports but is not filled here.
			int safeLength = pSystem.GetSafeCollisionEventSize();
			if (collisionEvents == null || collisionEvents.Length < safeLength)
			{
				collisionEvents = new ParticleCollisionEvent[safeLength];
			}
			// The cooldown is re-rolled on every call and falls between 0.5 and 2.5 seconds, so
			// splashes come at uneven intervals.
			if ((Time.time - lastSparkleEffectTime) > 0.5f + 2*Random.value)
			{
				lastSparkleEffectTime = Time.time;
				var rsrc = Resources.Load ("Prefabs/Effects/Electric Water Particles");
				if (rsrc != null)
				{
					var effect = (GameObject)GameObject.Instantiate (rsrc);
					var col = GetComponent<BoxCollider> ().bounds;
					// The effect is placed at the centre of the box collider's top face and
					// destroyed after one second.
					effect.transform.position = new Vector3 (col.center.x, col.max.y, col.center.z);
					Destroy (effect, 1f);
				}
			}
		}
	}
}
