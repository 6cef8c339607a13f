// Engine stand-in: legacy Animation with its states and clips (time advances each frame, a state stops at its end), RuntimeAnimatorController.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class AnimationClip : Object {
		public bool legacy { get; set; }
		public float length { get; private set; }

		// The clip lasts until the last key of its curves; the curves are not applied.
		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve) {
			Keyframe[] keys = curve != null ? curve.keys : null;
			if (keys != null && keys.Length > 0 && keys[keys.Length - 1].time > length)
				length = keys[keys.Length - 1].time;
		}
	}

	public class AnimationState {
		internal AnimationState(AnimationClip clip, string name) {
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length => clip != null ? clip.length : 0f;

		public float normalizedTime {
			get => length > 0f ? time / length : 0f;
			set => time = value * length;
		}
	}

	public class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		static Animation() {
			Host.FrameStepped += dt => {
				foreach (Animation a in Object.FindObjectsOfType<Animation>())
					if (a.isActiveAndEnabled)
						a.Advance(dt);
			};
		}

		public AnimationState this[string name] => states.Find(s => s.name == name);

		public bool isPlaying => states.Exists(s => s.enabled);

		public void AddClip(AnimationClip clip, string newName) {
			AnimationState old = this[newName];
			if (old != null)
				states.Remove(old);
			states.Add(new AnimationState(clip, newName));
		}

		public bool Play() {
			if (clip == null)
				return false;
			if (this[clip.name] == null)
				AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation) {
			AnimationState state = this[animation];
			if (state == null)
				return false;
			// Every other playing state is stopped and rewound, whatever its layer, while Unity's
			// default Play stops only the states in the same layer.
			foreach (AnimationState s in states)
				if (s != state && s.enabled)
					Rewind(s);
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		public void Stop() {
			foreach (AnimationState s in states)
				Rewind(s);
		}

		public IEnumerator GetEnumerator() => states.GetEnumerator();

		static void Rewind(AnimationState s) {
			s.enabled = false;
			s.time = 0f;
		}

		void Advance(float dt) {
			foreach (AnimationState s in states) {
				if (!s.enabled)
					continue;
				s.time += dt * s.speed;
				// A state stops and rewinds once time passes the end of its clip; no wrap mode is
				// kept, so nothing loops, ping-pongs or clamps as Unity's wrap modes can make it.
				if ((s.speed >= 0f && s.time >= s.length) || (s.speed < 0f && s.time <= 0f))
					Rewind(s);
			}
		}
	}

	public class RuntimeAnimatorController : Object { }
}
