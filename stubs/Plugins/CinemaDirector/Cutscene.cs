// Stand-in of CinemaDirector: a Cutscene whose running time advances while it plays; its tracks are not evaluated.
using UnityEngine;

namespace CinemaDirector {
	public class Cutscene : MonoBehaviour {
		public float Duration = 30f;
		bool playing;

		public float RunningTime { get; private set; }

		public void Optimize() { }

		public void Play() {
			playing = true;
		}

		public void SetRunningTime(float time) {
			RunningTime = Mathf.Clamp(time, 0f, Duration);
		}

		void Update() {
			if (!playing) return;
			RunningTime = Mathf.Min(RunningTime + Time.deltaTime, Duration);
			if (RunningTime >= Duration) playing = false;
		}
	}
}
