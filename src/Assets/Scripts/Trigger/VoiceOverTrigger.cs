/*
 * Plays the vo line on enter, from the source object or the player's helmet radio. It can first
 * stop the current voice-over, and it applies a non-default pitch.
 */
using UnityEngine;

public class VoiceOverTrigger : TriggerBase
{
    public string vo;
    public GameObject source;
    public bool helmetRadio;
    public bool stopCurrent;
    public float volume = 1.0f;
    public float pitch = 1.0f;

    public override void TriggerEnter(Collider other)
    {
        GameObject VOSource = source;
        if (helmetRadio)
        {
            // Helmet radio overrides any assigned source.
            VOSource = Player.instance.radioAudioPos;
        }

        if (stopCurrent)
        {
            VoiceOverManager.instance.Stop();
        }

        Sound.SoundRef voiceOverSoundRef = VoiceOverManager.instance.PlayVoiceOver(vo, VOSource, volume, 
            false, true, helmetRadio);

        // The returned reference can be null, so pitch is set only when a reference came back and
        // pitch differs from 1.
        if (pitch != 1.0f)
        {
            if (voiceOverSoundRef == null)
            {
                // I'll use this warning to instrument a bit more why this null ref is happening
                Debug.LogWarning("VoiceOverTrigger tried to play a null voice over. Trigger=" + this + " vo=" + vo);
            }
            else
            {
                voiceOverSoundRef.SetPitch(pitch);
            }
        }
    }
}
