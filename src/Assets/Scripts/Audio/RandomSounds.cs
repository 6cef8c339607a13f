/*
 * Plays a randomly chosen sound from a list over and over, with a random wait before each one and
 * a random volume, pitch and optional start offset, fade and duration. Update starts one
 * WaitAndPlaySound coroutine whenever the waiting flag is clear. That coroutine plays a sound only
 * if the player is close enough and, when an area is set, the audio listener is inside it. It then
 * either hands off to WaitAndStopSound or clears the flag itself, so the flag is the only thing
 * that starts the next cycle.
 */
using UnityEngine;
using System.Collections;
using System;

public class RandomSounds : MonoBehaviour
{
    public string[] sounds;

    public float minInterval = 0f;
    public float maxInterval;

    public float minDuration;
    public float maxDuration;

    public float minVolume = 1f;
    public float maxVolume = 1f;

    public float minPitch = 1f;
    public float maxPitch = 1f;

    public bool useFades;
    public float minFadeIn;
    public float maxFadeIn;
    public float minFadeOut;
    public float maxFadeOut;

    public bool playAtRandomPosition;

    public bool positional = true;
    public float maxDistanceToPlayer = 30;

    public BoxCollider requiredAudioListenerArea;

    public bool fake3d;

    /// <summary>
    /// True from the moment a cycle starts until it finishes, so Update never runs two cycles at
    /// once.
    /// </summary>
    private bool waiting;
    private Sound.SoundRef currentSound;
    /// <summary>
    /// Volume the current sound had just after it started, used as the base that SetVolume scales.
    /// </summary>
    private float currentSoundVolume;

    private void Update()
    {
        if (!waiting)
        {
            waiting = true;
            StartCoroutine(WaitAndPlaySound());
        }
    }

    public void SetVolume(float vol)
    {
        // Scales relative to the starting volume rather than the current one, so repeated calls
        // don't compound: a start volume of 0.8 and vol 0.5 give 0.4.
        if (currentSound != null && currentSound.IsPlaying())
        {
            currentSound.SetVolume(currentSoundVolume * vol);
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        if (currentSound != null && currentSound.IsPlaying())
        {
            currentSound.Stop();
        }
        // Clearing the flag lets Update begin a new cycle as soon as the component is enabled
        // again.
        waiting = false;
    }

    private IEnumerator WaitAndPlaySound()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(minInterval, maxInterval));

        if (this.enabled && Vector3.Distance(transform.position, Player.instance.transform.position) < maxDistanceToPlayer)
        {
            if (requiredAudioListenerArea == null || requiredAudioListenerArea.bounds.Contains(Player.instance.GetAudioListener().transform.position))
            {
                if (positional)
                {
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // always falls between 0 and sounds.Length - 1.
                    currentSound = Sound.PlaySound(
                        sounds[UnityEngine.Random.Range(0, sounds.Length)],
                        gameObject,
                        UnityEngine.Random.Range(minVolume, maxVolume),
                        UnityEngine.Random.Range(minPitch, maxPitch)
                    );
                    if (fake3d)
                    {
                        currentSound.AddFake3D(gameObject, currentSound.GetVolume());
                    }
                    currentSoundVolume = currentSound.GetVolume();
                }
                else
                {
                    currentSound = Sound.PlaySound(
                        sounds[UnityEngine.Random.Range(0, sounds.Length)],
                        UnityEngine.Random.Range(minVolume, maxVolume),
                        UnityEngine.Random.Range(minPitch, maxPitch)
                    );
                    currentSoundVolume = currentSound.GetVolume();
                }

                if (playAtRandomPosition)
                {
                    // Random.value is in 0..1, so this picks a start point anywhere in the clip,
                    // for example 0.25 of a 4 second clip starts at 1 second.
                    currentSound.SetPlaybackPos(UnityEngine.Random.value * currentSound.GetClipLength());
                }

                if (useFades)
                {
                    currentSound.FadeIn(UnityEngine.Random.Range(minFadeIn, maxFadeIn));
                }
            }
        }

        // A minDuration of zero or less, or a max below the min, lets the sound play to its
        // natural end.
        if (minDuration > 0f && maxDuration >= minDuration)
        {
            StartCoroutine(WaitAndStopSound());
        }
        else
        {
            waiting = false;
        }
    }

    private IEnumerator WaitAndStopSound()
    {
        if (currentSound != null && currentSound.IsPlaying())
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(minDuration, maxDuration));

            if (useFades)
            {
                currentSound.Fadeout(UnityEngine.Random.Range(minFadeOut, maxFadeOut));
            }
            else
            {
                currentSound.Stop();
            }
        }
        waiting = false;
    }
}
