// Engine stand-in: AudioMixer with its groups, snapshots and exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
		internal AudioMixerSnapshot[] transitionSnapshots;
		internal float[] transitionWeights;
		internal float transitionTime;

		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool SetFloat(string name, float value) {
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) {
			return parameters.TryGetValue(name, out value);
		}

		public bool ClearFloat(string name) {
			return parameters.Remove(name);
		}

		/// <summary>
		/// A name with no snapshot makes and returns a new one here; Unity returns null.
		/// </summary>
		public AudioMixerSnapshot FindSnapshot(string name) {
			AudioMixerSnapshot snapshot = snapshots.Find(s => s.name == name);
			if (snapshot == null) {
				snapshot = new AudioMixerSnapshot(this, name);
				snapshots.Add(snapshot);
			}
			return snapshot;
		}

		/// <summary>
		/// Gives exactly one group, named exactly subPath and made if missing; Unity matches paths
		/// and may return none or several.
		/// </summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath) {
			AudioMixerGroup group = groups.Find(g => g.name == subPath);
			if (group == null) {
				group = new AudioMixerGroup(this, subPath);
				groups.Add(group);
			}
			return new[] { group };
		}

		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
			transitionSnapshots = snapshots;
			transitionWeights = weights;
			transitionTime = timeToReach;
		}
	}

	public class AudioMixerGroup : Object {
		internal AudioMixerGroup(AudioMixer mixer, string name) {
			audioMixer = mixer;
			this.name = name;
		}

		public AudioMixer audioMixer { get; private set; }
	}

	public class AudioMixerSnapshot : Object {
		internal AudioMixerSnapshot(AudioMixer mixer, string name) {
			audioMixer = mixer;
			this.name = name;
		}

		public AudioMixer audioMixer { get; private set; }

		public void TransitionTo(float timeToReach) {
			audioMixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach);
		}
	}
}
