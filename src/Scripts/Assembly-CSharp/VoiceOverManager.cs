/*
 * Plays voice-over lines one at a time with subtitles, keeping a queue of lines that arrive while
 * another is playing. PlayVoiceOver either interrupts the current line, queues the new one, or
 * drops it. Update advances the queue once the current line finishes. It also pauses the line
 * while the main menu is missing or paused, and turns the helmet transmission light off when the
 * queue empties. currentVO is the shared state, and null means nothing is playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VoiceOverManager : Singleton< VoiceOverManager >
{
    struct VoiceOver
    {
        public VoiceOver( string sound, GameObject go, float volume = 1.0f )
        {
            this.sound = sound;
            this.go = go;
            this.volume = volume;
        }

        public string sound;
        public GameObject go;
        public float volume;
    }

    Sound.SoundRef currentVO;
    List< VoiceOver > voQueue = new List< VoiceOver >();

    void Update()
    {
        if( currentVO != null )
        {
            // While the menu is missing or paused, the line is paused and the queue is frozen.
            // Once the menu is unpaused, the line is resumed.
            if( Singleton< MainMenu >.instance == null || Singleton< MainMenu >.instance.isPaused )
            {
                if (currentVO.IsPlaying()) currentVO.Pause();
                return;
            }
            else if (currentVO.IsPaused())
            {
                currentVO.Play();
            }
            
            if( !currentVO.IsPlaying() )
            {
                if( voQueue.Count > 0 )
                {
                    //pull the next voiceover off the queue
                    if (voQueue[0].sound == null || (!ReferenceEquals(voQueue[0].go, null) && voQueue[0].go == null))
                    {
                        // This drops entries with no sound name, or whose GameObject was set but
                        // has since been destroyed. Unity's == reports a destroyed object as null
                        // while ReferenceEquals does not. The return means the next entry is tried
                        // on the following frame.
                        voQueue.RemoveAt(0);
                        return;
                    }

                    // If playback returns null, currentVO becomes null, and Update stops advancing
                    // the queue until PlayVoiceOver is called again.
                    currentVO = PlaySoundWithSubtitles( voQueue[ 0 ].sound, voQueue[ 0 ].go, voQueue[ 0 ].volume );
                    voQueue.RemoveAt( 0 );
                }
                else
                {
                    // When the queue is empty and the line has ended, the manager goes idle and
                    // the helmet light is switched off.
                    currentVO = null;

                    if (Singleton<Helmet>.instance != null)
                    {
                        Singleton<Helmet>.instance.SetTransmissionLight(false);
                    }
                }
            }
        }
    }

    public void PlayVoiceOverDelayed(string name, GameObject go, float delay, float volume = 1.0f, bool allowInterrupt = false, bool allowQueue = true)
    {
        // The interrupt or queue decision is made when the delay ends, against whatever is playing
        // at that moment.
        StartCoroutine(WaitAndPlayVoiceOver(name, go, volume, delay, allowInterrupt, allowQueue));
    }

    IEnumerator WaitAndPlayVoiceOver(string name, GameObject go, float volume, float delay, bool allowInterrupt, bool allowQueue )
    {
        yield return new WaitForSeconds(delay);

        PlayVoiceOver(name, go, volume, allowInterrupt, allowQueue);
    }

    public Sound.SoundRef PlayVoiceOver( string name, GameObject go = null, float volume = 1.0f, bool allowInterrupt = false, bool allowQueue = true, bool isAISpeech = false)
    {
        // When allowInterrupt is set, the current line is stopped and its subtitles cleared.
        // Otherwise the new line is queued if allowQueue is set or dropped if not, and null is
        // returned in both cases.
        if( currentVO != null && currentVO.IsPlaying() ) 
        {
            if( allowInterrupt )
            {
                currentVO.Stop();

                Player.instance.GetCurrentSubtitles().Clear();
            }
            else
            {
                if( allowQueue )
                {
                    voQueue.Add( new VoiceOver( name, go, volume ) );
                }
                return null;
            }
        }

        currentVO = PlaySoundWithSubtitles( name, go, volume );

        // In trailer capture mode the line still plays, so queue timing is kept, but it is silent,
        // and PlaySoundWithSubtitles shows no subtitle.
        if (VideoCaptureMode.currentMode == VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE )
        {
            currentVO.SetVolume( 0.0f );
        }

        // Only AI speech turns the light on; Update turns it off when the queue drains.
        if (isAISpeech && Singleton<Helmet>.instance != null)
        {
            Singleton<Helmet>.instance.SetTransmissionLight(true);
        }

        return currentVO;
    }

    Sound.SoundRef PlaySoundWithSubtitles( string sound, GameObject go = null, float volume = 1.0f )
    {
        Sound.SoundRef soundRef = null;
        // With a GameObject the sound plays from that object; without one, the overload without it
        // is used.
        if( go != null ) soundRef = Sound.PlaySound( sound, go, volume );
        else soundRef = Sound.PlaySound( sound, volume );

        if (soundRef != null && VideoCaptureMode.currentMode != VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE)
        {
            Player.instance.GetCurrentSubtitles().DisplaySubtitle(sound, soundRef.GetClipLength());
        }

        return soundRef;
    }

    public void Stop()
    {
        // The queue is not cleared, so queued lines stay until a later PlayVoiceOver makes
        // currentVO non-null again.
        if( currentVO != null )
        {
            currentVO.Stop();
            currentVO = null;

            Player.instance.GetCurrentSubtitles().Clear();
        }
    }

    public void SetPosition(float t)
    {
        if (currentVO != null)
        {
            // Positions at or past the clip length are ignored. For example, with a 4-second clip,
            // t = 5 does nothing, while t = 2 moves both the audio and the subtitles to 2 seconds.
            if (t < currentVO.GetClipLength())
            {
                currentVO.SetPlaybackPos(t);
                Player.instance.GetCurrentSubtitles().SetPos(t);
            }
        }
    }
}
