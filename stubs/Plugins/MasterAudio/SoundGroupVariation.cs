// Replacement of DarkTonic's MasterAudio: a variation of a sound group, played through the AudioSource on its object.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class SoundGroupVariation : MonoBehaviour {
		/// <summary>
		/// useFades is never read in this stub, so plays start and stop at full volume; the library
		/// fades the variation in and out by its fade settings when it is set.
		/// </summary>
		public bool useFades;
		public AudioSource ospAudioSource;

		float originalVolume = 1f, originalPitch = 1f, volumePercentage = 1f;
		bool captured, fading, stopAfterFade;
		float fadeTarget, fadeSpeed;
		Transform followTarget;
		List<Behaviour> temporaryFilters = new List<Behaviour>();

		public AudioSource VarAudio {
			get { return GetComponent<AudioSource>(); }
		}

		internal MasterAudioGroup ParentGroup {
			get { return transform.parent != null ? transform.parent.GetComponent<MasterAudioGroup>() : null; }
		}

		internal bool IsPlaying {
			get { return VarAudio != null && VarAudio.isPlaying; }
		}

		internal void Play(float volume, float? pitch, float delay, Transform follow) {
			AudioSource source = VarAudio;
			Capture();
			RemoveTemporaryFilters();
			fading = false;
			followTarget = follow;
			if (follow != null) transform.position = follow.position;
			source.pitch = pitch.HasValue ? pitch.Value : originalPitch;
			AdjustVolume(volume);
			if (delay > 0f) source.PlayDelayed(delay);
			else source.Play();
		}

		public void AdjustVolume(float volumePercentage) {
			Capture();
			this.volumePercentage = volumePercentage;
			RefreshVolume();
		}

		public void FadeToVolume(float newVolume, float fadeTime) {
			StartFade(newVolume, fadeTime, false);
		}

		public void FadeOutNow(float fadeTime) {
			StartFade(0f, fadeTime, true);
		}

		/// <summary>
		/// Both arguments are ignored here: there is no end detection or linked group to skip,
		/// unlike the library's Stop.
		/// </summary>
		public void Stop(bool stopEndDetection = false, bool skipLinked = false) {
			if (VarAudio != null) VarAudio.Stop();
			fading = false;
			followTarget = null;
			RemoveTemporaryFilters();
		}

		public void Pause() {
			if (VarAudio != null) VarAudio.Pause();
		}

		public AudioLowPassFilter AddTemporaryLowPassFilter(float cutoff, float resonanceQ) {
			AudioLowPassFilter filter = AddTemporary<AudioLowPassFilter>();
			filter.cutoffFrequency = cutoff;
			filter.lowpassResonanceQ = resonanceQ;
			return filter;
		}

		public AudioHighPassFilter AddTemporaryHighPassFilter(float cutoff, float resonanceQ) {
			AudioHighPassFilter filter = AddTemporary<AudioHighPassFilter>();
			filter.cutoffFrequency = cutoff;
			filter.highpassResonanceQ = resonanceQ;
			return filter;
		}

		public AudioDistortionFilter AddTemporaryDistortionFilter(float distAmount) {
			AudioDistortionFilter filter = AddTemporary<AudioDistortionFilter>();
			filter.distortionLevel = distAmount;
			return filter;
		}

		// The AudioSource's volume: the variation's own volume by the play's percentage, its group's and its bus's volumes.
		internal void RefreshVolume() {
			AudioSource source = VarAudio;
			if (source == null) return;
			MasterAudioGroup group = ParentGroup;
			float groupVolume = group != null ? group.groupMasterVolume : 1f;
			GroupBus bus = group != null ? global::MasterAudio.FindBus(group.busName) : null;
			source.volume = originalVolume * volumePercentage * groupVolume * (bus != null ? bus.volume : 1f);
		}

		void Update() {
			if (followTarget != null && IsPlaying) transform.position = followTarget.position;
			if (!fading) return;
			volumePercentage = Mathf.MoveTowards(volumePercentage, fadeTarget, fadeSpeed * Time.deltaTime);
			RefreshVolume();
			if (volumePercentage != fadeTarget) return;
			fading = false;
			if (stopAfterFade) Stop();
		}

		void StartFade(float target, float time, bool stop) {
			Capture();
			stopAfterFade = stop;
			if (time <= 0f) {
				volumePercentage = target;
				RefreshVolume();
				if (stop) Stop();
				return;
			}
			fadeTarget = target;
			fadeSpeed = Mathf.Abs(target - volumePercentage) / time;
			fading = true;
		}

		void Capture() {
			if (captured || VarAudio == null) return;
			captured = true;
			originalVolume = VarAudio.volume;
			originalPitch = VarAudio.pitch;
		}

		T AddTemporary<T>() where T : Behaviour {
			T filter = gameObject.AddComponent<T>();
			temporaryFilters.Add(filter);
			return filter;
		}

		void RemoveTemporaryFilters() {
			foreach (Behaviour filter in temporaryFilters) {
				if (filter != null) Destroy(filter);
			}
			temporaryFilters.Clear();
		}
	}
}
