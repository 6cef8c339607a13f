/*
 * Plays this sound as a voice-over through the VoiceOverManager singleton, which interrupts
 * current speech and does not queue.
 */
using UnityEngine;

public class VoiceOver : Sound
{
    bool allowQueue = false;
    bool allowInterupt = true;

    public override void Play()
    {
        // Passing gameObject only when positional gives the manager a source to play from;
        // otherwise null is passed.
        if( positional ) soundRef = Singleton< VoiceOverManager >.instance.PlayVoiceOver( soundToPlay, gameObject, volume, allowInterupt, allowQueue );
        else soundRef = Singleton< VoiceOverManager >.instance.PlayVoiceOver( soundToPlay, null, volume, allowInterupt, allowQueue );
    }

    public override void Stop()
    {
        // Calls the manager's parameterless Stop instead of acting on soundRef.
        Singleton< VoiceOverManager >.instance.Stop();
    }
}
