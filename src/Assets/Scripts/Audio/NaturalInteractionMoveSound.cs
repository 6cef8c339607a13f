/*
 * Tracks an interaction's completion percentage each frame and plays sounds as it changes. A click
 * plays once the value has moved more than soundInterval since the last click and minTimeInterval
 * seconds have passed. A middle sound plays on crossing 0.5, and edge sounds play on reaching
 * atMaxThreshold or atMinThreshold.
 */
using UnityEngine;

public class NaturalInteractionMoveSound : MonoBehaviour
{
    public NaturalInteraction interaction;
    public Sound atMaxSound;
    public Sound atMinSound;
    public Sound atMiddleSound;

    private float prevCompletionPercentage;
    private float prevSoundCompletionPercentage;
    private float prevSoundTime;

    public GameObject soundSource;
    public string sound = "switch_rotary_click_01";
    public float soundInterval = 0.03f;
    public float volume = 1f;
    public float pitch = 1f;
    public float minTimeInterval = 0.06f;

    public float atMaxThreshold = 0.95f;
    public float atMinThreshold = 0.05f;

    private void Start()
    {
        // Falls back to a NaturalInteraction on the same object; without one the component removes
        // itself.
        if (interaction == null)
        {
            interaction = GetComponent<NaturalInteraction>();
            if (interaction == null)
            {
                Debug.LogError(GetType() + " No interaction");
                Destroy(this);
                return;
            }
        }

        prevSoundCompletionPercentage = interaction.GetCompletionPercentage();
    }

    private void Update()
    {
        float p = interaction.GetCompletionPercentage();

        // Crossing 0.5 either way plays the middle sound and skips the click that frame.
        if (atMiddleSound != null && (
            (prevCompletionPercentage < 0.5f && p >= 0.5f) ||
            (prevCompletionPercentage > 0.5f && p <= 0.5f)))
        {
            atMiddleSound.Play();
        }
        else if (sound != null && sound.Length > 0 &&
            Mathf.Abs(p - prevSoundCompletionPercentage) > soundInterval && Time.time > prevSoundTime + minTimeInterval)
        {
            Sound.PlaySound(sound, soundSource != null ? soundSource : gameObject, volume, pitch);

            // Reset only when a click plays, so slow movement builds up until it passes
            // soundInterval, e.g. 0.03.
            prevSoundCompletionPercentage = interaction.GetCompletionPercentage();
            prevSoundTime = Time.time;
        }

        // Only the upward crossing plays it, so staying above the threshold does not repeat the
        // sound.
        if (prevCompletionPercentage < atMaxThreshold && p >= atMaxThreshold && atMaxSound != null)
        {
            atMaxSound.Play();
        }

        if (prevCompletionPercentage > atMinThreshold && p <= atMinThreshold && atMinSound != null)
        {
            atMinSound.Play();
        }

        prevCompletionPercentage = p;
    }
}
