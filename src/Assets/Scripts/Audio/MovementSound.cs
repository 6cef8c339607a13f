/*
 * Measures speed from position change each physics step, and while enabled and above playThreshold
 * it keeps one loop playing with speed-scaled volume; otherwise it stops and drops the loop.
 */
using UnityEngine;

public class MovementSound : MonoBehaviour
{
    public string soundLoop;
    public bool enableSound;
    public float fullVolumeMovementSpeed = 1f;
    public float playThreshold = 0.1f;

    private Vector3 prevPos;
    private Sound.SoundRef soundRef;

    private void Start()
    {
        prevPos = transform.position;
    }

    private void FixedUpdate()
    {
        Vector3 delta = prevPos - transform.position;
        float v = delta.magnitude / Time.fixedDeltaTime;
        if (enableSound && v > playThreshold)
        {
            if (soundRef == null)
            {
                soundRef = Sound.PlaySound(soundLoop, gameObject, 1f);
            }

            // E.g. speed 0.5 with fullVolumeMovementSpeed 1 gives volume 0.5, and faster speeds
            // cap at 1.
            soundRef.SetVolume(Mathf.Min(v / fullVolumeMovementSpeed, 1f));
        }
        else
        {
            if (soundRef != null)
            {
                soundRef.Stop();
                soundRef = null;
            }
        }
        prevPos = transform.position;
    }
}
