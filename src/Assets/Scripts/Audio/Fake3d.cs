/*
 * Fades a playing sound linearly with distance from the player's audio listener, silent at the
 * source's maxDistance, and removes this component once the sound has played and stopped.
 */
using UnityEngine;

public class Fake3d:MonoBehaviour
{
    public Sound.SoundRef targetSound;
    private bool played;

    public float fullVolume = 1f;

    private void Update()
    {
        if(targetSound != null && targetSound.IsPlaying())
        {
            played = true;

            float targetSoundDistance = Vector3.Distance(transform.position, Player.instance.GetAudioListener().transform.position);
            float farVolume = targetSound.GetAudioSource().maxDistance;

            // E.g. 5 units away with maxDistance 20 gives fullVolume * 0.75.
            targetSound.SetVolume(fullVolume * (1f - Mathf.Clamp01(targetSoundDistance / farVolume)));
        }
        else if(played)
        {
            Destroy(this);
        }
    }
}
