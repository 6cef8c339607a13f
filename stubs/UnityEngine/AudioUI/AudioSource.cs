// Engine stand-in: AudioSource, holding its settings, its playing state advancing with time each frame.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

	public sealed class AudioSource : Behaviour {
		// Every source made, and those playing. Engine components get no OnEnable/OnDisable, so each frame the
		// sources are checked for being switched on or off: on, a source with playOnAwake and a clip plays (on its
		// first switch-on only when it was built with a scene, as Awake then sees the clip); off, it stops.
		static readonly List<AudioSource> all = new List<AudioSource>();
		static readonly Dictionary<AudioSource, bool> unseen = new Dictionary<AudioSource, bool>(ReferenceEqualityComparer.Instance);
		static readonly HashSet<AudioSource> active = new HashSet<AudioSource>(ReferenceEqualityComparer.Instance);
		bool wasOn;

		AudioClip m_Clip;
		float m_Time;
		bool playing, paused;
		float delay, oneShotLeft;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float spatialBlend;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float dopplerLevel = 1f;
		public float spread;
		public int priority = 128;
		public float panStereo;
		public AudioMixerGroup outputAudioMixerGroup;
		public bool bypassEffects;
		public bool bypassListenerEffects;
		public bool bypassReverbZones;
		public bool ignoreListenerPause;
		public bool ignoreListenerVolume;

		static AudioSource() {
			Host.FrameStepped += Advance;
			Host.Resetting += () => {
				all.Clear();
				unseen.Clear();
				active.Clear();
			};
		}

		public AudioSource() {
			all.Add(this);
			unseen[this] = Lifecycle.deferActivation;
		}

		public AudioClip clip {
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float time {
			get { return m_Time; }
			set { m_Time = m_Clip == null ? 0f : Math.Clamp(value, 0f, m_Clip.length); }
		}

		public int timeSamples {
			get { return m_Clip == null ? 0 : (int)(m_Time * m_Clip.frequency); }
			set { time = m_Clip == null ? 0f : (float)value / m_Clip.frequency; }
		}

		public bool isPlaying {
			get { return !paused && (playing || oneShotLeft > 0f); }
		}

		public void Play() {
			if (m_Clip == null) return;
			if (!isActiveAndEnabled) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (m_Time >= m_Clip.length) m_Time = 0f;
			playing = true;
			paused = false;
			delay = 0f;
			Track();
		}

		public void PlayDelayed(float delay) {
			Play();
			if (playing) this.delay = Math.Max(0f, delay);
		}

		/// <summary>
		/// Turned into a delay from dspTime, which here follows realtimeSinceStartup, so the start
		/// is timed by frames; Unity schedules the start on the audio clock with sample accuracy.
		/// </summary>
		public void PlayScheduled(double time) {
			PlayDelayed((float)(time - AudioSettings.dspTime));
		}

		public void PlayOneShot(AudioClip clip) {
			PlayOneShot(clip, 1f);
		}

		/// <summary>
		/// volumeScale is ignored here; in Unity it scales the volume of this one shot.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) {
			if (clip == null) return;
			oneShotLeft = Math.Max(oneShotLeft, clip.length);
			Track();
		}

		public void Stop() {
			playing = paused = false;
			m_Time = delay = oneShotLeft = 0f;
			active.Remove(this);
		}

		public void Pause() {
			if (playing || oneShotLeft > 0f) paused = true;
		}

		public void UnPause() {
			paused = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			PlayClipAtPoint(clip, position, 1f);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}

		/// <summary>
		/// Fills the buffer with zeros in this stub, unlike Unity, which copies the source's
		/// current output samples.
		/// </summary>
		public void GetOutputData(float[] samples, int channel) {
			Array.Clear(samples, 0, samples.Length);
		}

		/// <summary>
		/// Zeros only in this stub; Unity fills the buffer with the spectrum of the source's
		/// output.
		/// </summary>
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) {
			Array.Clear(samples, 0, samples.Length);
		}

		void Track() {
			active.Add(this);
		}

		static void Advance(float dt) {
			for (int i = all.Count - 1; i >= 0; i--) {
				AudioSource s = all[i];
				if (s == null) {
					all.RemoveAt(i);
					unseen.Remove(s);
					active.Remove(s);
					continue;
				}
				if ((s.playing || s.oneShotLeft > 0f) && !active.Contains(s)) s.Stop();
				bool on = s.gameObject != null && s.gameObject.registered && s.isActiveAndEnabled;
				if (on == s.wasOn) continue;
				s.wasOn = on;
				bool awake = true;
				if (unseen.TryGetValue(s, out bool builtWithScene)) {
					unseen.Remove(s);
					awake = builtWithScene;
				}
				if (!on) s.Stop();
				else if (awake && s.playOnAwake && s.m_Clip != null && !s.playing) s.Play();
			}
			foreach (AudioSource s in new List<AudioSource>(active)) s.Step(dt);
		}

		/// <summary>
		/// Playback is simulated: time moves by the frame delta times pitch rather than by an audio
		/// clock, and no sound is made.
		/// </summary>
		void Step(float dt) {
			if (this == null) {
				active.Remove(this);
				return;
			}
			if (paused || (AudioListener.pause && !ignoreListenerPause)) return;
			if (oneShotLeft > 0f) oneShotLeft = Math.Max(0f, oneShotLeft - dt * Math.Abs(pitch));
			if (playing) {
				if (delay > 0f) {
					delay -= dt;
					dt = delay < 0f ? -delay : 0f;
					if (delay < 0f) delay = 0f;
				}
				if (m_Clip == null) {
					playing = false;
					m_Time = 0f;
				} else if (dt > 0f) {
					float length = m_Clip.length;
					m_Time += dt * pitch;
					if (m_Time >= length || m_Time < 0f) {
						if (loop && length > 0f) {
							m_Time %= length;
							if (m_Time < 0f) m_Time += length;
						} else if (m_Time < 0f && m_Time - dt * pitch > 0f) {
							m_Time = 0f; // played backwards to the start: it stands there, still playing, until the next step ends it
						} else {
							playing = false;
							m_Time = 0f;
						}
					}
				}
			}
			if (!playing && oneShotLeft <= 0f) active.Remove(this);
		}
	}
}
