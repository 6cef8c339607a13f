// Engine stand-in: AudioSettings, the audio clock (following the real time since start) and output rate.
namespace UnityEngine {
	public sealed class AudioSettings {
		public static double dspTime {
			get { return Time.realtimeSinceStartup; }
		}

		public static int outputSampleRate {
			get { return 48000; }
		}
	}
}
