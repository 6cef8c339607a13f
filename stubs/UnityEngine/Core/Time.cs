// Engine stand-in: Time, the simulated clock the Host advances frame by frame.
namespace UnityEngine {
	public static class Time {
		internal static double timeValue, fixedTimeValue, unscaledTimeValue, levelLoadTime;
		internal static bool inFixedStep;
		static float delta, unscaledDelta;

		public static float time => (float)(inFixedStep ? fixedTimeValue : timeValue);
		public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
		public static float fixedTime => (float)fixedTimeValue;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static float unscaledTime => (float)unscaledTimeValue;
		public static float unscaledDeltaTime => unscaledDelta;
		/// <summary>
		/// In this stub this reads the simulated unscaled clock, which advances only as frames are
		/// stepped, unlike Unity, which reads real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup => (float)unscaledTimeValue;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad => (float)(timeValue - levelLoadTime);

		internal static void BeginFrame(float dt) {
			frameCount++;
			unscaledDelta = dt;
			unscaledTimeValue += dt;
			delta = System.Math.Min(dt, maximumDeltaTime) * timeScale;
			timeValue += delta;
		}

		internal static void Reset() {
			timeValue = fixedTimeValue = unscaledTimeValue = levelLoadTime = 0;
			inFixedStep = false;
			delta = unscaledDelta = 0;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			timeScale = 1f;
		}
	}
}
