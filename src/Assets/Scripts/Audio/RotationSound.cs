/*
 * Plays a sound each time the object turns more than angleLimit degrees from where the last sound
 * played. With maxVolumeTime set, the sound gets quieter (and optionally lower in pitch) the
 * longer it has been since that sound.
 */
using UnityEngine;

public class RotationSound : MonoBehaviour
{
    public string sound;
    public float volume = 1f;
    public float pitch = 1f;
    public float angleLimit = 3f;

    public float maxVolumeTime;
    public float minVolumeMultiplier;

    public bool variablePitch;

    private Quaternion prevSoundRotation;
    private float prevSoundTime;

    private void Start()
    {
        prevSoundRotation = transform.rotation;
        prevSoundTime = Time.time;
    }

    private void Update()
    {
        if (sound == null || sound.Length == 0)
            return;

        if (Quaternion.Angle(prevSoundRotation, transform.rotation) > angleLimit)
        {
            float v = 1f;

            if(maxVolumeTime > 0f)
            {
                // E.g. maxVolumeTime 2 with 0.5 s since the last sound gives v = 0.75, never below
                // minVolumeMultiplier.
                v = Mathf.Clamp(1f - (Time.time - prevSoundTime) / maxVolumeTime, minVolumeMultiplier, 1f);
            }

            Sound.PlaySound(
                sound,
                gameObject,
                v * volume,
                variablePitch ? v * pitch : pitch
            );

            prevSoundRotation = transform.rotation;
            prevSoundTime = Time.time;
        }
    }
}
