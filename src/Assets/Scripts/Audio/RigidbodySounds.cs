/*
 * Plays sounds for a rigidbody when it is pushed, when it collides hard, and while it spins fast.
 * The spin sound uses two thresholds, so it starts once each time the spin rises above the trigger
 * limit and stops only once the spin falls to the lower stop limit.
 */
using UnityEngine;

public class RigidbodySounds : MonoBehaviour
{
    public Rigidbody sourceRigidbody;

    public string impulseSound;
    public float impulseLimit;
    public float impulseVelocityLimit;

    public string angularVelSound;
    public float angularVelTriggerLimit;
    public float angularVelStopLimit;

    private bool angularLimitSoundPlayed = false;

    private Sound.SoundRef pushedSoundRef;
    private Sound.SoundRef angularVelSoundRef;

    private void Awake()
    {
        if (sourceRigidbody == null)
        {
            sourceRigidbody = GetComponent<Rigidbody>();
            if (sourceRigidbody == null)
            {
                Debug.LogError(GetType().ToString() + ": No rigidbody found!", gameObject);
                // Removes only this component, so FixedUpdate never runs without a rigidbody.
                Destroy(this);
            }
        }
    }

    public void Pushed(Vector3 impulseForce)
    {
        // Ignores further pushes while the previous push sound is still playing.
        if (pushedSoundRef != null && pushedSoundRef.IsPlaying())
            return;

        if (impulseSound != null && impulseSound.Length > 0 && impulseForce.magnitude > impulseLimit)
        {
            if(impulseVelocityLimit != 0f)
            {
                Vector3 vel = sourceRigidbody.velocity;
                // This is the part of the velocity along the push direction. For example, with
                // velocity (2,0,0), a push along +x and a limit of 1, it gives 1 × 2 = 2, so the
                // sound plays.
                if (Vector3.Dot(vel.normalized, impulseForce.normalized) * sourceRigidbody.velocity.magnitude <= impulseVelocityLimit)
                    return;
            }

            pushedSoundRef = Sound.PlaySound(impulseSound, sourceRigidbody.gameObject, 1f);
        }
    }

    private void FixedUpdate()
    {
        if (angularVelSound != null && angularVelSound.Length > 0)
        {
            Vector3 angularVel = sourceRigidbody.angularVelocity;
            if (angularVel.magnitude > angularVelTriggerLimit)
            {
                // Plays the spin sound only once for each rise above the trigger limit.
                if (!angularLimitSoundPlayed)
                {
                    if (angularVelSoundRef == null || !angularVelSoundRef.IsPlaying())
                    {
                        angularLimitSoundPlayed = true;
                        angularVelSoundRef = Sound.PlaySound(angularVelSound, sourceRigidbody.gameObject, 1f);
                    }
                }
            }
            else
            {
                // Between the stop and trigger limits the sound keeps playing, but the flag still
                // resets, so the sound can start again later.
                if (sourceRigidbody.angularVelocity.magnitude <= angularVelStopLimit)
                {
                    if (angularVelSoundRef != null && angularVelSoundRef.IsPlaying())
                    {
                        angularVelSoundRef.Stop();
                    }
                }
                angularLimitSoundPlayed = false;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Compares the collision's relative speed against the same limit that Pushed uses for
        // force magnitude.
        if (collision.relativeVelocity.magnitude > impulseLimit)
        {
            Sound.PlaySound(impulseSound, sourceRigidbody.gameObject, 1f);
        }
    }
}
