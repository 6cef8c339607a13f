/*
 * Plays named MasterAudio sounds from a component and offers static helpers for one-shot playback,
 * bus volume control, a world-wide low-pass filter, mixer snapshots and master volume. Each
 * playback is held in a SoundRef, which wraps the PlaySoundResult and checks for null on most
 * calls, so a failed or stopped sound turns later calls into no-ops. The component tracks its own
 * paused flag alongside the SoundRef's, so that disabling, enabling, room state and listener
 * distance can pause, resume, start or stop the sound. Static state is shared by every instance: a
 * per-bus priority list of controllers, the global low-pass setting applied to each new SoundRef,
 * and the master volume and mute flag pushed to the mixer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DarkTonic.MasterAudio;

public class Sound : MonoBehaviour {

  /// <summary>
  /// MasterAudio group name passed to every play call made by this component.
  /// </summary>
  public string soundToPlay;

  public bool playOnStart;

  /// <summary>
  /// Chooses PlaySound3DFollowTransform on this transform when true, plain PlaySound otherwise.
  /// </summary>
  public bool positional = true;

  public bool playBasedOnAudioListenerDistance;

  /// <summary>
  /// Listener distance below which Update starts the sound; it is also an upper bound on the fake
  /// 3D fade range.
  /// </summary>
  public float audioListenerTriggerDistance = 20;

  /// <summary>
  /// If set, will adjust volume of source based on distance if playBasedOnAudioListenerDistance is checked.
  /// </summary>
  public bool fake3dByListenerDistance; 

  /// <summary>
  /// Randomizes the playback position of the sound clip, this is only done once at time of play.
  /// </summary>
  public bool randomStartPos;

  /// <summary>
  /// Only the instance Play passes this delay; the static PlaySound(Sound) helper plays with zero
  /// delay.
  /// </summary>
  public float delay = 0f;

  /// <summary>
  /// When above zero, OnDestroy fades the sound out over this time instead of stopping it at once.
  /// </summary>
  public float fadeoutTime;

  /// <summary>
  /// Base volume; SetVolume overwrites it, and the fake 3D fade in Update scales this value rather
  /// than the live source volume.
  /// </summary>
  public float volume = 1f;

  public float pitch = 1f;

  /// <summary>
  /// If assigned to a room, sound will pause if that room is inactive.
  /// </summary>
  public bool pauseOnRoomDeactivate;

  public bool stopOnDisable;

  /// <summary>
  /// An empty string is passed to MasterAudio as null.
  /// </summary>
  public string variation;

  protected SoundRef soundRef;

  /// <summary>
  /// Component-level pause flag, separate from SoundRef's own; Pause sets it even when nothing is
  /// playing, so OnEnable then starts a fresh Play.
  /// </summary>
  private bool paused;

  /// <summary>
  /// Found in Awake and looked up again in Start if still null.
  /// </summary>
  private Room parentRoom;

  // --------------- static stuff

  static float masterVolume = 1.0f;

  static bool muted = false;

  /// <summary>
  /// Records the last snapshot requested, even when ApplyMixerSnapshot skipped the transition
  /// because a menu was showing.
  /// </summary>
  public static AudioMixerSnapshot currentSnapShot = null;

  // world-global low-pass
  public class LowPassFilter {
    public float cutoff = 5000;
  }
  /// <summary>
  /// Null means the global low-pass is off; when set, its cutoff is applied to each AudioSource of
  /// a new SoundRef.
  /// </summary>
  static LowPassFilter globalLowPass = null;

  // world sound buses/channels
  private class BusController {
    public MonoBehaviour monoBehaviour;
    /// <summary>
    /// Lists stay sorted by ascending priority; the last entry is the one whose volume calls take
    /// effect.
    /// </summary>
    public int priority = 1;

    public BusController(MonoBehaviour mb, int prio) {
      monoBehaviour = mb;
      priority = prio;
    }
  }
  /// <summary>
  /// Keyed by bus name; a list is created on first request and kept even after it empties.
  /// </summary>
  static Dictionary<string, List<BusController>> busControllers = new Dictionary<string, List<BusController>>();

  // ---------------

  public class SoundRef {
    /// <summary>
    /// Null when MasterAudio returned no result or after Stop, which makes every guarded method do
    /// nothing.
    /// </summary>
    protected PlaySoundResult result;

    private bool paused = false;

    public SoundRef(PlaySoundResult result) {
      if(result != null) {
        // Adds the global low-pass to the new variation's source before any caller can use it.
        ApplyFilters(result.ActingVariation.GetComponent<AudioSource>());
      }

      this.result = result;
    }

    public bool IsPlaying() {
      // False after Stop because Stop clears the result, so a stopped SoundRef can never report
      // playing again.
      return result != null && result.ActingVariation != null && result.ActingVariation.GetComponent<AudioSource>().isPlaying;
    }

    public void Play() {
      if(result != null && result.ActingVariation != null) {
        // Plays through the variation's ospAudioSource when one exists, otherwise through the
        // plain AudioSource.
        if(result.ActingVariation.ospAudioSource != null) {
          result.ActingVariation.ospAudioSource.Play();
        }
        else {
          result.ActingVariation.GetComponent<AudioSource>().Play();
        }
        paused = false;
      }
    }

    public void Stop() {
			if(result != null && result.ActingVariation != null) {
				// Clearing the result afterwards makes this reference dead; starting the sound
				// again needs a new SoundRef.
				result.ActingVariation.Stop(false, true);
        result = null;
        paused = false;
      }
    }

    public void Pause() {
      // The paused guard keeps a second Pause from calling into MasterAudio again; Play clears it.
      if(!paused && result != null && result.ActingVariation != null) {
        result.ActingVariation.Pause();
        paused = true;
      }
    }

    public bool IsPaused() {
      return paused;
    }

    public void FadeIn(float time)
    {
      if(result != null && result.ActingVariation != null)
      {
        result.ActingVariation.useFades = true;

        // The current source volume becomes the fade target: a source at 0.8 is set to 0 and then
        // faded back to 0.8 over the given time.
        float targetVolume = result.ActingVariation.GetComponent<AudioSource>().volume;
        result.ActingVariation.AdjustVolume(0);
        result.ActingVariation.FadeToVolume(targetVolume, time);
      }
    }

    public void Fadeout(float time) {
      if(result != null && result.ActingVariation != null) {
        result.ActingVariation.FadeOutNow(time);
      }
    }

    public float GetVolume() {
      // Logs an error and returns 0 when there is no source, so 0 is ambiguous with a real silent
      // volume.
      if(result == null || result.ActingVariation == null || result.ActingVariation.GetComponent<AudioSource>() == null) {
        Debug.LogError("Tried to get a volume for sound which is null.");
        return 0;
      }
      return result.ActingVariation.GetComponent<AudioSource>().volume;
    }

    public void SetVolume(float vol) {
      if(result != null && result.ActingVariation != null) {
        result.ActingVariation.AdjustVolume(vol);
      }
    }

    /// <summary>
    /// Each missing link is logged separately so the error names which one was null; all return 0.
    /// </summary>
    public float GetPitch() {
      if(result == null) {
        Debug.LogError("Result is null.");
        return 0;
      }
      if(result.ActingVariation == null) {
        Debug.LogError("ActingVariation is null.");
        return 0;
      }
      if(result.ActingVariation.GetComponent<AudioSource>() == null) {
        Debug.LogError("No audiosouce found.");
        return 0;
      }

      return result.ActingVariation.GetComponent<AudioSource>().pitch;
    }

    public void SetPitch(float pitch) {
      if(result != null && result.ActingVariation != null) {
        result.ActingVariation.GetComponent<AudioSource>().pitch = pitch;
      }
    }

    public void SetSpatialBlend(float level)
    {
      if (result != null && result.ActingVariation != null)
      {
        result.ActingVariation.GetComponent<AudioSource>().spatialBlend = level;
      }
    }

    /// <summary>
    /// Returns the same spatialBlend as GetSpatialBlend, giving 0 with no result, while
    /// Sound.GetPanLevel gives 1 when there is no SoundRef.
    /// </summary>
    public float GetPanLevel()
    {
      if (result != null && result.ActingVariation != null)
      {
        return result.ActingVariation.GetComponent<AudioSource>().spatialBlend;
      }
      else
      {
        return 0;
      }
    }

    public float GetClipLength() {
      if(result != null && result.ActingVariation != null) {
        // Length of the variation's assigned clip; Play uses it to choose a random start position.
        return result.ActingVariation.GetComponent<AudioSource>().clip.length;
      }

      return 0f;
    }

    public void SetPlaybackPos(float time) {
      if(result != null && result.ActingVariation != null) {
        result.ActingVariation.GetComponent<AudioSource>().time = time;
      }
    }

    public float GetPlaybackPos() {
      var ret = 0.0f;

			if(result != null && result.ActingVariation != null) {
        ret = result.ActingVariation.GetComponent<AudioSource>().time;
      }

      return ret;
    }

    public float GetSpatialBlend() {
      if(result != null && result.ActingVariation != null) {
        return result.ActingVariation.GetComponent<AudioSource>().spatialBlend;
      }

      return 0f;
    }

    public AudioClip GetAudioClip() {
      if(result != null) {
        return result.ActingVariation.GetComponent<AudioSource>().clip;
      }

      return null;
    }

    public AudioSource GetAudioSource() {
      if(result != null) {
        return result.ActingVariation.GetComponent<AudioSource>();
      }

      return null;
    }

    /// <summary>
    /// The filter is added through MasterAudio's temporary-filter call on the acting variation;
    /// returns null when nothing is playing.
    /// </summary>
    public AudioLowPassFilter AddLowPassFilter(float cutoff, float resonanceQ = 1f) {
      if(result != null && result.ActingVariation != null) {
        return result.ActingVariation.AddTemporaryLowPassFilter(cutoff, resonanceQ);
      }

      return null;
    }

    public AudioHighPassFilter AddHighPassFilter(float cutoff, float resonanceQ = 1f) {
      if(result != null && result.ActingVariation != null) {
        return result.ActingVariation.AddTemporaryHighPassFilter(cutoff, resonanceQ);
      }

      return null;
    }

    public AudioDistortionFilter AddDistortionFilter(float distAmount) {
      if(result != null && result.ActingVariation != null) {
        return result.ActingVariation.AddTemporaryDistortionFilter(distAmount);
      }

      return null;
    }

    /// <summary>
    /// Adds a Fake3d component to the given host and points it at this SoundRef with the given full
    /// volume.
    /// </summary>
    public Fake3d AddFake3D(GameObject componentHost, float fullVolume = 1f) {
      var filter = componentHost.AddComponent<Fake3d>();
      filter.fullVolume = fullVolume;
      filter.targetSound = this;

      return filter;
    }

  }

  void Awake() {
    // Looked up in Awake so OnEnable and Update have the room before Start runs.
    parentRoom = GetComponentInParent<Room>();
  }

  void Start() {
    if(parentRoom == null) {
      parentRoom = GetComponentInParent<Room>();
    }
    
    // Starts and then pauses at once when the room is inactive, so the paused flag is set for
    // OnEnable to resume from.
    if (playOnStart) {
      Play();

      if(parentRoom != null && !parentRoom.IsActive()) {
        Pause();
      }
    }
  }
  
  void OnDestroy() {
    if(soundRef != null) {
      // Uses fadeoutTime when positive, so destroying the component can leave a fade running on
      // the MasterAudio variation.
      if(fadeoutTime > 0f) {
        soundRef.Fadeout(fadeoutTime);
      }
      else {
        soundRef.Stop();
      }
    }
  }

  void OnDisable() {  
    if(IsPlaying()) {
      // Stops when asked to or when this GameObject itself was deactivated; a disable coming only
      // from a parent, or from the component alone, pauses so OnEnable can resume.
      if(stopOnDisable || !gameObject.activeSelf) {
        Stop();
      }
      else {
        Pause();
      }
    }
  }

  void OnEnable() {    
    // Resumes only when the component recorded a pause; otherwise enabling does nothing.
    if(paused) {
      if(soundRef != null && soundRef.IsPaused()) {
        // The position is captured before Play and written back after, so playback continues where
        // the pause left it.
        var pos = soundRef.GetPlaybackPos();
        soundRef.Play();
        soundRef.SetPlaybackPos(pos);
        paused = false;
      }
      else {
        Play();
      }
    }
  }
  
  public virtual void Play() {
    // Returns early while playing, so repeated calls from Update or OnEnable never layer
    // instances.
    if(IsPlaying()) {
      return;
    }

    PlaySoundResult result = null;

    if(positional) {
      result = MasterAudio.PlaySound3DFollowTransform(soundToPlay, transform, volume, pitch, delay, (variation != null && variation.Length > 0) ? variation : null);
    }
    else {
      result = MasterAudio.PlaySound(soundToPlay, volume, pitch, delay, (variation != null && variation.Length > 0) ? variation : null);
    } 

    // A new SoundRef replaces the old one each time; a null result still yields a SoundRef whose
    // calls are no-ops.
    soundRef = new SoundRef(result);

    if (randomStartPos)
    {
      // Random.value lies in [0, 1]: an 8 second clip with value 0.25 starts at 2 seconds.
      soundRef.SetPlaybackPos(soundRef.GetClipLength() * UnityEngine.Random.value);
    }

    paused = false;
  }

  public virtual void Stop() {
    if(soundRef != null) {
      soundRef.Stop();
      paused = false;
    }
  }

  public void Pause() {
    if(soundRef != null) {
      soundRef.Pause();
    }

    // Set even without a SoundRef, which makes OnEnable call Play later.
    paused = true;
  }

  public bool IsPaused() {
    return paused;
  }

  public void SetVolume(float v) {
    // Stored as well as forwarded, so the next Play and the fake 3D fade use the new value.
    volume = v;
    if(soundRef != null) {
      soundRef.SetVolume(v);
    }
  }

  public void SetPitch(float p) {
    pitch = p;
    if(soundRef != null) {
      soundRef.SetPitch(p);
    }
  }

  public void SetSpatialBlend(float l) {
    if(soundRef != null) {
      soundRef.SetSpatialBlend(l);
    }
  }

  public float GetPanLevel()
  {
    if (soundRef != null)
    {
      return soundRef.GetPanLevel();
    }
    else
      return 1.0f;
  }
      
  public bool IsPlaying() {
    return soundRef != null && soundRef.IsPlaying();
  }

  public SoundRef GetSoundRef() {
    return soundRef;
  }

  /// <summary>
  /// If playOnStart is used, adjusting fields like volume afterwards won't affect the sound instance. So use this method instead.
  /// </summary>
  /// <returns>The sound.</returns>
  public static SoundRef PlaySound(Sound copyFrom) {
    // Reads soundToPlay, volume and pitch from the component at call time; only the positional
    // path forwards the variation, and neither path forwards delay.
    if(copyFrom.positional) {          
      return PlaySound(copyFrom.soundToPlay, copyFrom.gameObject, copyFrom.volume, copyFrom.pitch, (copyFrom.variation != null && copyFrom.variation.Length > 0) ? copyFrom.variation : null);
    }
		else {
	    return PlaySound(copyFrom.soundToPlay, copyFrom.volume, copyFrom.pitch);
		}
  }

  public static SoundRef PlaySound(string soundToPlay, float volume = 1.0f, float? pitch = null, string variation = null) {
     // Non-positional, immediate playback; the returned SoundRef is owned by the caller, who must
     // stop it.
     PlaySoundResult result = MasterAudio.PlaySound(soundToPlay, volume, pitch, 0, variation);

    return new SoundRef(result);
  }

  public static SoundRef PlaySound(string soundToPlay, GameObject source, float volume = 1.0f, float? pitch = null, string variation = null) {
     // The sound follows source's transform as it moves.
     PlaySoundResult result = MasterAudio.PlaySound3DFollowTransform(soundToPlay, source.transform, volume, pitch, 0, variation);

    return new SoundRef(result);
  }

	public static SoundRef PlaySound(string soundToPlay, Vector3 position, float volume = 1.0f, float? pitch = null, string variation = null) {
     // Plays at a fixed world position that does not track any object.
     PlaySoundResult result = MasterAudio.PlaySound3DAtVector3(soundToPlay, position, volume, pitch, 0, variation);

    return new SoundRef(result);
  }

  public static SoundRef PlaySoundDelayed(string soundToPlay, float delay, float volume = 1.0f, float? pitch = null, string variation = null) {
     PlaySoundResult result = MasterAudio.PlaySound(soundToPlay, volume, pitch, delay, variation);

    return new SoundRef(result);
  }

  public static SoundRef PlaySoundDelayed(string soundToPlay, float delay, GameObject source, float volume = 1.0f, float? pitch = null, string variation = null) {
     PlaySoundResult result = MasterAudio.PlaySound3DFollowTransform(soundToPlay, source.transform, volume, pitch, delay, variation);

     return new SoundRef(result);
  }

	public static SoundRef PlaySoundDelayed(string soundToPlay, float delay, Vector3 position, float volume = 1.0f, float? pitch = null, string variation = null) {
     PlaySoundResult result = MasterAudio.PlaySound3DAtVector3(soundToPlay, position, volume, pitch, delay, variation);

	   return new SoundRef(result);
  }

  public static void StopSound(string soundToStop) {
    // Stops every playing instance of the group, including those started through other SoundRefs
    // or components.
    MasterAudio.StopAllOfSound(soundToStop);
  }

  public static void FadeoutSound(string sound, float fadetime)
  {
    var audioGroupInfo = MasterAudio.GetGroupInfo(sound);
    if (audioGroupInfo != null)
    {
      // Fades only variations whose AudioSource is currently playing; an unknown group is logged.
      foreach (var source in audioGroupInfo._sources)
      {
        if (source.variation.GetComponent<AudioSource>().isPlaying)
          source.variation.FadeOutNow(fadetime);
      }
    }
    else
    {
      Debug.LogError("Can't fade out audio. Unable to get audio info on: " + sound);
    }
  }

  public static bool IsSoundPlaying(string sound)
  {
    var audioGroupInfo = MasterAudio.GetGroupInfo(sound);
    if (audioGroupInfo != null)
    {
      foreach (var source in audioGroupInfo._sources)
      {
        // True as soon as any variation of the group is playing.
        if (source.variation.GetComponent<AudioSource>().isPlaying)
          return true;
      }
    }
    else
    {
      Debug.LogError("Unable to get audio info on: " + sound);
    }

    return false;
  }

  public static bool RequestBusControl(string bus, MonoBehaviour controller, int priority = 1) {
    // A null controller is refused and returns false; a non-null one is always accepted, even if
    // already listed.
    if(controller != null) {
      if(!busControllers.ContainsKey(bus)) {
        busControllers[bus] = new List<BusController>();
      }
      var i = busControllers[bus].Count;
      for(int j = 0; j < busControllers[bus].Count; j++) {
        // Inserts before the first entry with a higher priority, so equals go after existing ones:
        // priorities [1, 1, 3] plus a request at 2 give [1, 1, 2, 3], and a request at 3 is
        // appended and becomes the controller.
        if(busControllers[bus][j].priority > priority) {
          i = j;
          break;
        }
      }
      busControllers[bus].Insert(i, new BusController(controller, priority));
      return true;
    }
    return false;
  }

  public static bool IsBusBeingControlled(string bus) {
    return busControllers.ContainsKey(bus) && busControllers[bus].Count > 0;
  }

  public static void ReleaseBusControl(string bus, MonoBehaviour controller) {
    if(busControllers.ContainsKey(bus)) {
      var controllers = busControllers[bus];
      for(int i = 0; i < controllers.Count; i++) {
        // Removes only the first matching entry, so a controller requested twice keeps one entry
        // after a single release.
        if(controllers[i].monoBehaviour.Equals(controller)) {
          busControllers[bus].RemoveAt(i);
          break;
        }
      }
    }
  }

  public static void SetBusVolume(string bus, float volume, MonoBehaviour controller) {
    if(busControllers.ContainsKey(bus)) {
      var controllers = busControllers[bus];
      // Searches from the end so the controlling (last) entry is checked first; a listed
      // controller that is not last returns without changing the volume.
      for(int i = controllers.Count - 1; i >= 0; i--) {
        if(controllers[i].monoBehaviour.Equals(controller)) {
          // i == last controller
          if(i == controllers.Count - 1) {
            MasterAudio.SetBusVolumeByName(bus, volume);
          }
          return;
        }
      }
    }
    // Reached when the bus has no list or the controller is not in it.
    Debug.LogError(controller.gameObject.GetFullPathToObject() + "." + controller + " doesn't have control for bus " + bus);
  }

  public static float GetBusVolume(string bus) {
    // Reads the default volume kept by the SoundBuses singleton, which callers use as the bus's
    // base level.
    return Singleton<SoundBuses>.instance.GetDefaultBusVolume(bus);
  }

  public static void FadeBusToVolume(string bus, float volume, float time, MonoBehaviour controller) {
    if(busControllers.ContainsKey(bus)) {
      var controllers = busControllers[bus];
      // Same rule as SetBusVolume; here an error is logged only when the bus has no list, and an
      // unlisted controller on a known bus returns silently.
      for(int i = controllers.Count - 1; i >= 0; i--) {
        if(controllers[i].monoBehaviour.Equals(controller)) {
          // i == last controller
          if(i == controllers.Count - 1) {
            MasterAudio.FadeBusToVolume(bus, volume, time);
          }
          return;
        }
      }
    }

    else {
      Debug.LogError(controller.gameObject.GetFullPathToObject() + "." + controller + " doesn't have control for bus " + bus);
    }
  }
  
  static void ApplyFilters(AudioSource source) {
    // An existing low-pass filter on the source is left as it is, including its cutoff.
    if(globalLowPass != null && source.gameObject.GetComponent<AudioLowPassFilter>() == null) {
      var filter = source.gameObject.AddComponent<AudioLowPassFilter>();
      filter.cutoffFrequency = globalLowPass.cutoff;
    }
  }
  
  public static void SetMixerGroupPitch(AudioMixerGroup group, float pitch) {
    // Sets the exposed Pitch parameter on the mixer the group belongs to.
    group.audioMixer.SetFloat("Pitch", pitch);
  }

  public static float GetMixerGroupPitch(AudioMixerGroup group) {
    var pitch = 1f;
    group.audioMixer.GetFloat("Pitch", out pitch);
    return pitch;
  }

  public static void ApplyMixerSnapshot(AudioMixerSnapshot snapshot, float time = 3f) {
    // The transition is skipped while a main menu is showing, or runs when no MainMenu singleton
    // exists.
    if(Singleton<MainMenu>.instance == null || !Singleton<MainMenu>.instance.IsAnyMenuShowing()) {
      // A single snapshot with weight 1 makes this a full transition over time.
      Singleton<AudioConfig>.instance.masterGroup.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot }, new float[] { 1f }, time);
    }
    currentSnapShot = snapshot;
  }

  public static void SetGlobalLowPassFilter(float cutoff) {
    globalLowPass = new LowPassFilter();
    globalLowPass.cutoff = cutoff;

    // Covers the AudioSources under MasterAudio at this moment, adding a filter where none exists
    // and updating the cutoff where one does; later sources get it through ApplyFilters.
    AudioSource[] sources = MasterAudio.Instance.gameObject.GetComponentsInChildren<AudioSource>();
    foreach (AudioSource source in sources) {
      var filter = source.gameObject.GetComponent<AudioLowPassFilter>();
      if(filter == null) {
        filter = source.gameObject.AddComponent<AudioLowPassFilter>();
      }
      filter.cutoffFrequency = cutoff;
    }
  }

  public static bool IsGlobalLowPassOn() {
    return globalLowPass != null;
  }

  public static void RemoveGlobalLowPassFilter() {
    // Cleared first so SoundRefs made after this call get no filter.
    globalLowPass = null;

    AudioSource[] sources = MasterAudio.Instance.gameObject.GetComponentsInChildren<AudioSource>();
    foreach (AudioSource source in sources) {
      var filter = source.gameObject.GetComponent<AudioLowPassFilter>();
      if(filter != null) {
        // Destroys every low-pass filter on those objects, whichever code added it, including
        // temporary ones added through AddLowPassFilter.
        Object.Destroy(filter);
      }
    }
  }

  public static float GetMasterVolume() {
    return masterVolume;
  }

  /// <summary>
  /// Use volume in [0, 1].
  /// </summary>
  public static void SetMasterVolume(float volume, bool bypassOptions = false) {
    // in testing scenes, audio config is often missing
    if(Singleton<AudioConfig>.instance == null) {
      return;
    }
    // The Settings value is scaled by 0.01: volume 1 with a stored setting of 50 gives a master
    // volume of 0.5.
    masterVolume = volume * (bypassOptions ? 1f : Settings.GetFloat("pollen_general_volume") * 0.01f);
    UpdateMasterVolume();
  }

  public static bool IsMuted() {
    return muted;
  }

  public static void SetMute(bool mute) {
    // in testing scenes, audio config is often missing
    if(Singleton<AudioConfig>.instance == null) {
      return;
    }

    // The master volume is kept while muted so unmuting restores it.
    muted = mute;
    UpdateMasterVolume();
  }

  static void UpdateMasterVolume() {
    // nasty hack: FMOD doesn't allow -infinity decibel values so we have to clamp to -80
    if (muted) {
      // ToMixerVol(0) is -80, the floor of the curve, offset by the configured default master
      // volume.
      Singleton<AudioConfig>.instance.masterGroup.audioMixer.SetFloat("MasterVolume", ToMixerVol(0f) + Singleton<AudioConfig>.instance.defaultMasterVolume);
    } else {
      Singleton<AudioConfig>.instance.masterGroup.audioMixer.SetFloat("MasterVolume", ToMixerVol(masterVolume) + Singleton<AudioConfig>.instance.defaultMasterVolume);
    }
  }

  /// <summary>
  /// Converts a linear normalized volume to a mixer volume.
  /// </summary>
  /// <returns>The mixer volume.</returns>
  /// <param name="v">Volume.</param>
  public static float ToMixerVol(float v) {
    // Cubic ease-out from linear volume to decibels: 0 maps to -80, 1 to 0, and 0.5 to -80 + 80 ×
    // (1 − 0.125) = -10.
    return -80 + 80 * (1 - (1 - v) * (1 - v) * (1 - v));
  }

	void Update() {
    // auto play/stop based on player postion
    if(playBasedOnAudioListenerDistance) {

      if(Vector3.Distance(transform.position, Player.instance.GetAudioListener().transform.position) < audioListenerTriggerDistance) {
        if(!IsPlaying()) {
          
          // Within range, play starts unless the room is inactive and pauseOnRoomDeactivate is
          // set; a missing room never blocks it.
          if (parentRoom == null || parentRoom.IsActive() || !pauseOnRoomDeactivate) {
            Play();
          }
        }
      }
      else if(IsPlaying()) {
        // Leaving the range stops rather than pauses, so re-entering starts a fresh Play.
        Stop();
      }
    }

    if(fake3dByListenerDistance && IsPlaying()) {
      // as the player distance to the sound source changes the volume
      var distance = Vector3.Distance(transform.position, Player.instance.GetAudioListener().transform.position);
      // The fade range is the source's maxDistance, capped by the trigger distance when distance
      // playback is on: with trigger 20 and maxDistance 50, the range is 20.
      var maxDistance = playBasedOnAudioListenerDistance ? Mathf.Min(audioListenerTriggerDistance, soundRef.GetAudioSource().maxDistance): soundRef.GetAudioSource().maxDistance;
      // At distance 5 of a range of 20, vol is 1 − 0.25 = 0.75, and it is clamped to 0 at or
      // beyond the range.
      var vol = 1 - Mathf.Clamp01(distance / maxDistance);

      // Written to the SoundRef directly so the base volume field stays unscaled for the next
      // frame.
      soundRef.SetVolume(volume * vol);
    }

  }

}
