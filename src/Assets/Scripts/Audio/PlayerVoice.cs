using UnityEngine;

public class PlayerVoice
{
    // Play the player voice sound. To keep the breathing sound away while playing the voice sound.
    public static void Play(string sound, float volume = 1f, float delay = 0f)
    {
        Sound.SoundRef soundRef = null;
        if (delay == 0f)
        {
            soundRef = Sound.PlaySound(sound, volume);
        }
        else
        {
            soundRef = Sound.PlaySoundDelayed(sound, delay, volume);
        }

        if (soundRef != null)
        {
            BreathingSound.SetQuiet(soundRef.GetClipLength() + delay + 0.5f);
        }
    }
}
