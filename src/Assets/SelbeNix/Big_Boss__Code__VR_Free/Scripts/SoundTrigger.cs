/*
 * Plays, stops or fades audio when a qualifying object enters. It acts either by soundId through
 * the static Sound API or directly on an assigned Sound component. With useOnce, the first entry
 * marks the trigger used and later entries return at once. On exit, only an assigned Sound
 * component can be stopped, and only when stopOnExit is set.
 */
using UnityEngine;
using System.Collections;

public class SoundTrigger : TriggerBase
{
    public string soundId;

    public bool stopOnExit = false;

    public float fadeTime = 0;
    public float volume = 1.0f;

    public bool useOnce = false;

    public enum SoundAction
    {
        PLAY,
        PLAY_IF_NOT_PLAYING,
        STOP,
        FADE_BUS_VOLUME // volume = volume I want the bus to fade to
    }

    public SoundAction action = SoundAction.PLAY;

    /// <summary>
    /// If set, it uses this sound instead of the ID
    /// </summary>
    public Sound sound = null;

    /// <summary>
    /// Set on the first enter whether or not useOnce is on, but only read together with useOnce.
    /// </summary>
    bool used;
    /// <summary>
    /// Prevents starting a second fade-out coroutine while one is still running.
    /// </summary>
    bool fadingOut;

    public override void TriggerEnter(Collider other)
    {
        if (used && useOnce)
        {
            return;
        }

        used = true;

        if (sound == null)
        {
            switch (action)
            {
                case SoundAction.PLAY:
                    Sound.SoundRef soundRef = Sound.PlaySound(soundId, volume);
                    soundRef.FadeIn(fadeTime);
                    break;
                case SoundAction.PLAY_IF_NOT_PLAYING:
                    if (!Sound.IsSoundPlaying(soundId))
                    {
                        Sound.SoundRef newSoundRef = Sound.PlaySound(soundId, volume);
                        newSoundRef.FadeIn(fadeTime);
                    }
                    break;
                case SoundAction.STOP:
                    if (Sound.IsSoundPlaying(soundId))
                    {
                        // With a positive fadeTime, the stop is deferred to FadeOutAndStop.
                        // Otherwise the sound stops at once.
                        if (fadeTime > 0)
                        {
                            if (!fadingOut)
                            {
                                StartCoroutine(FadeOutAndStop());
                            }
                        }
                        else
                        {
                            Sound.StopSound(soundId);
                        }
                    }
                    break;
                case SoundAction.FADE_BUS_VOLUME:
                    // Here soundId names a bus. The fade runs only if control of that bus is
                    // granted.
                    if (Sound.RequestBusControl(soundId, this, 1))
                    {
                        Sound.FadeBusToVolume(soundId, volume, fadeTime, this);
                        Sound.ReleaseBusControl(soundId, this); // is ok to release it inmediately as it is a finsished sound
                    }
                    break;
            }
        }
        else
        {
            // With a Sound component assigned, PLAY behaves like PLAY_IF_NOT_PLAYING, and STOP and
            // FADE_BUS_VOLUME do nothing.
            switch (action)
            {
                case SoundAction.PLAY:
                case SoundAction.PLAY_IF_NOT_PLAYING:
                    if (!sound.IsPlaying())
                    {
                        sound.Play();
                    }
                    break;
            }
        }
    }

    public override void TriggerExit(Collider other)
    {
        // Sounds played by ID are not stopped on exit; stopOnExit affects only the assigned
        // component.
        if (stopOnExit)
        {
            if (sound != null)
            {
                sound.Stop();
            }
        }
    }

    /// <summary>
    /// Fades the sound by ID, waits the same fadeTime, then stops it. Clearing fadingOut lets a
    /// later STOP fade again.
    /// </summary>
    IEnumerator FadeOutAndStop()
    {
        fadingOut = true;
        Sound.FadeoutSound(soundId, fadeTime);
        yield return new WaitForSeconds(fadeTime);
        Sound.StopSound(soundId);
        fadingOut = false;
    }
}
