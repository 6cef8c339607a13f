// Replacement of DarkTonic's MasterAudio: the scene's sound manager; plays sound groups (its children) through their variations' AudioSources and keeps bus volumes.
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MasterAudio : MonoBehaviour {
	public class AudioInfo {
		public SoundGroupVariation variation;
		public AudioSource source;
	}

	public class AudioGroupInfo {
		public List<AudioInfo> _sources = new List<AudioInfo>();
		public MasterAudioGroup _group;
	}

	public List<GroupBus> groupBuses = new List<GroupBus>();

	static MasterAudio instance;

	public static MasterAudio Instance {
		get {
			if (instance == null) instance = FindObjectOfType<MasterAudio>();
			return instance;
		}
	}

	void Awake() {
		if (instance == null) instance = this;
	}

	void Update() {
		foreach (GroupBus bus in groupBuses) {
			if (!bus.fading) continue;
			bus.volume = Mathf.MoveTowards(bus.volume, bus.fadeTarget, bus.fadeSpeed * Time.deltaTime);
			if (bus.volume == bus.fadeTarget) bus.fading = false;
			RefreshBus(bus);
		}
	}

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
		return Play(sType, volumePercentage, pitch, delaySoundTime, variationName, null, null);
	}

	public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
		return Play(sType, volumePercentage, pitch, delaySoundTime, variationName, sourcePosition, null);
	}

	public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
		return Play(sType, volumePercentage, pitch, delaySoundTime, variationName, null, sourceTrans);
	}

	public static void StopAllOfSound(string sType) {
		MasterAudioGroup group = FindGroup(sType);
		if (group == null) return;
		foreach (SoundGroupVariation variation in Variations(group)) variation.Stop();
	}

	/// <summary>
	/// This builds a new AudioGroupInfo with new lists on each call, so changes made to it are not
	/// kept; the library hands back the info it keeps for the sound type.
	/// </summary>
	public static AudioGroupInfo GetGroupInfo(string sType) {
		MasterAudioGroup group = FindGroup(sType);
		if (group == null) return null;
		AudioGroupInfo info = new AudioGroupInfo { _group = group };
		foreach (SoundGroupVariation variation in Variations(group)) info._sources.Add(new AudioInfo { variation = variation, source = variation.VarAudio });
		return info;
	}

	public static void SetBusVolumeByName(string busName, float newVolume) {
		GroupBus bus = FindBus(busName);
		if (bus == null) {
			Debug.LogError("Could not find bus '" + busName + "' to set volume.");
			return;
		}
		bus.fading = false;
		bus.volume = newVolume;
		RefreshBus(bus);
	}

	public static void FadeBusToVolume(string busName, float newVolume, float fadeTime) {
		GroupBus bus = FindBus(busName);
		if (bus == null) {
			Debug.LogError("Could not find bus '" + busName + "' to fade it.");
			return;
		}
		if (fadeTime <= 0f) {
			SetBusVolumeByName(busName, newVolume);
			return;
		}
		bus.fadeTarget = newVolume;
		bus.fadeSpeed = Mathf.Abs(newVolume - bus.volume) / fadeTime;
		bus.fading = true;
	}

	internal static GroupBus FindBus(string busName) {
		MasterAudio ma = Instance;
		if (ma == null || string.IsNullOrEmpty(busName)) return null;
		return ma.groupBuses.Find(b => b.busName == busName);
	}

	static PlaySoundResult Play(string sType, float volume, float? pitch, float delay, string variationName, Vector3? position, Transform follow) {
		MasterAudioGroup group = FindGroup(sType);
		if (group == null) return null;
		List<SoundGroupVariation> variations = Variations(group);
		SoundGroupVariation chosen = null;
		if (!string.IsNullOrEmpty(variationName)) {
			chosen = variations.Find(v => v.name == variationName);
			if (chosen == null) {
				Debug.LogWarning("Could not find variation '" + variationName + "' of Sound Group '" + sType + "'.");
				return null;
			}
		} else {
			// With no variation named, the pick is random among the variations not playing, or
			// among all of them when every one plays; the group's sequence and weight settings of
			// the library are not modelled.
			List<SoundGroupVariation> free = variations.FindAll(v => !v.IsPlaying);
			List<SoundGroupVariation> pool = free.Count > 0 ? free : variations;
			if (pool.Count > 0) chosen = pool[Random.Range(0, pool.Count)];
		}
		if (chosen == null || chosen.VarAudio == null) {
			Debug.LogWarning("Sound Group '" + sType + "' has no variation to play.");
			return null;
		}
		if (position.HasValue) chosen.transform.position = position.Value;
		chosen.Play(volume, pitch, delay, follow);
		return new PlaySoundResult { SoundPlayed = delay <= 0f, SoundScheduled = delay > 0f, ActingVariation = chosen };
	}

	static MasterAudioGroup FindGroup(string sType) {
		MasterAudio ma = Instance;
		if (ma == null) {
			Debug.LogWarning("No MasterAudio in the Scene. Could not play sound '" + sType + "'.");
			return null;
		}
		MasterAudioGroup group = null;
		for (int i = 0; i < ma.transform.childCount && group == null; i++) {
			Transform child = ma.transform.GetChild(i);
			if (child.name == sType) group = child.GetComponent<MasterAudioGroup>();
		}
		if (group == null) Debug.LogWarning("MasterAudio could not find sound: " + sType + ". If your Scene just changed, this could happen when an object was destroyed. Please make sure to include the Sound Group in your MasterAudio prefab.");
		return group;
	}

	static List<SoundGroupVariation> Variations(MasterAudioGroup group) {
		List<SoundGroupVariation> list = new List<SoundGroupVariation>();
		for (int i = 0; i < group.transform.childCount; i++) {
			SoundGroupVariation variation = group.transform.GetChild(i).GetComponent<SoundGroupVariation>();
			if (variation != null) list.Add(variation);
		}
		return list;
	}

	static void RefreshBus(GroupBus bus) {
		MasterAudio ma = Instance;
		if (ma == null) return;
		foreach (MasterAudioGroup group in ma.GetComponentsInChildren<MasterAudioGroup>()) {
			if (group.busName != bus.busName) continue;
			foreach (SoundGroupVariation variation in Variations(group)) {
				if (variation.IsPlaying) variation.RefreshVolume();
			}
		}
	}
}
