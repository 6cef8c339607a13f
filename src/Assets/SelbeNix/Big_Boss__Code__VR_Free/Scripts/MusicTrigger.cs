/*
 * Starts an AudioSource when something enters the trigger, when TriggerNow is called, or at Start
 * if triggerOnStart is set. It stays silent while video capture is in gameplay trailer mode. The
 * source is routed to AudioConfig's music mixer group when one exists. While the source plays,
 * Update keeps its spatial blend and its volume matched to the configured music volume, or runs a
 * linear fade once FadeOut has been called.
 */
using UnityEngine;

/// <summary>
/// Plays music upon entry, routed to the music mixer group.
/// </summary>
public class MusicTrigger : TriggerBase
{
    public AudioSource musicSource;

    public bool is3d = true;
    public float spatialAmount = 1.0f;

    private float fadeoutLength;
    private float fadeoutTime;
    private float fadeoutStartVolume = 1.0f;

    public bool triggerOnStart = false;

    /// <summary>
    /// Volume set on the source beforehand, captured in Awake as the base that musicVolume scales.
    /// </summary>
    private float sourceVolume = 1.0f;

    public override void Awake()
    {
        base.Awake();

        if (musicSource == null)
            musicSource = GetComponentInChildren<AudioSource>();

        sourceVolume = musicSource.volume;

        // When the source sits under this trigger in the hierarchy, it is moved up to the
        // trigger's parent.
        if (Utils.IsParentInHierarchy(musicSource.transform, transform))
        {
            musicSource.transform.parent = this.transform.parent;
        }
    }

    protected override void Start()
    {
        base.Start();

        if (AudioConfig.instance != null)
        {
            musicSource.outputAudioMixerGroup = AudioConfig.instance.musicGroup;
        }

        if (Application.isPlaying && triggerOnStart)
        {
            LaunchTriggerEnterNow();
        }
    }

    void Update()
    {
        if (musicSource.isPlaying)
        {
            musicSource.spatialBlend = (is3d == false) ? 0.0f : spatialAmount;

            // A nonzero fadeoutTime marks an active fade. Example: with length 2 s and start
            // volume 0.8, one second in gives (1 - 0.5) * 0.8 = 0.4. At two seconds the volume
            // reaches 0, the source stops and the fade is cleared.
            if (fadeoutTime > 0)
            {
                musicSource.volume = Mathf.Max(0, 1 - (Time.time - fadeoutTime) / fadeoutLength) * fadeoutStartVolume;
                if (musicSource.volume == 0)
                {
                    musicSource.Stop();
                    fadeoutTime = 0;
                }
            }
            else
            {
                musicSource.volume = (AudioConfig.instance == null) ? sourceVolume : (sourceVolume * AudioConfig.instance.musicVolume);
            }
        }
    }

    public void FadeOut(float length)
    {
        // A fade only starts on a playing source, and it starts from that source's current volume.
        if (musicSource != null && musicSource.isPlaying)
        {
            fadeoutLength = length;
            fadeoutTime = Time.time;
            fadeoutStartVolume = musicSource.volume;
        }
    }

    public override void TriggerEnter(Collider other)
    {
        if (VideoCaptureMode.currentMode == VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE)
        {
            // Don't trigger the music in the transition between sequences
            return;
        }

        if (!musicSource.isPlaying)
        {
            musicSource.volume = (AudioConfig.instance == null) ? sourceVolume : (sourceVolume * AudioConfig.instance.musicVolume);
            musicSource.Play();
        }
    }

    public void TriggerNow()
    {
        if (VideoCaptureMode.currentMode == VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE)
        {
            // Don't trigger the music in the transition between sequences
            return;
        }

        if (!musicSource.isPlaying)
        {
            musicSource.volume = (AudioConfig.instance == null) ? sourceVolume : (sourceVolume * AudioConfig.instance.musicVolume);
            musicSource.Play();
        }
    }
}
