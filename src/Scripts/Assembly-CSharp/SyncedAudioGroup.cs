/*
 * Starts and stops a set of AudioSources together at one shared volume. The group remembers
 * whether it was last asked to play, so re-enabling the component starts its sources again.
 * Disabling applies the chosen mode to each source without changing that flag.
 */
using UnityEngine;

public class SyncedAudioGroup : MonoBehaviour {

    public enum OnDisableMode
    {
        STOP,   //stop the audio
        PAUSE,  //pause the audio
        ZERO_VOLUME //set the audio volume to zero
    }
	
	public AudioSource[] sources;

    /// <summary>
    /// Records the last Play or Stop request rather than the sources' actual state, and OnDisable
    /// leaves it unchanged.
    /// </summary>
    bool playing = false;
    public float volume = 1.0f;
    public OnDisableMode onDisableMode = OnDisableMode.ZERO_VOLUME;

    public void Play()
    {
        playing = true;
        foreach( AudioSource s in sources )
        {
            s.volume = volume;
            s.Play();
        }
	}

    public bool IsPlaying()
    {
        return playing;
    }

    public void Stop()
    {
        playing = false;
        foreach (AudioSource s in sources)
        {
            s.Stop();
        }
    }

    void OnEnable()
    {
        // Sources are started again only if the group was playing, and the volume is reapplied
        // because ZERO_VOLUME mode set it to zero on disable.
        if( playing )
        {
            foreach( AudioSource s in sources )
            {
                s.volume = volume;
                s.Play();
            }
        }
    }

    void OnDisable()
    {
        foreach( AudioSource s in sources )
        {
            // Null or destroyed entries are skipped here.
            if( s == null )
                continue;
            
            switch( onDisableMode )
            {
                case OnDisableMode.STOP:
                    s.Stop();
                    break;
                case OnDisableMode.PAUSE:
                    s.Pause();
                    break;
                case OnDisableMode.ZERO_VOLUME:
                    s.volume = 0.0f;
                    break;
                default:
                    break;
            }
        }
    }
}
