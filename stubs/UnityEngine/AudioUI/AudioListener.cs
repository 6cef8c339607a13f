// Engine stand-in: AudioListener, the global listener volume and pause; its output is silence.
using System;

namespace UnityEngine {
	public sealed class AudioListener : Behaviour {
		static AudioListener() {
			Host.Resetting += () => {
				volume = 1f;
				pause = false;
			};
		}

		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		/// <summary>
		/// Always gives zeros, unlike Unity's real output.
		/// </summary>
		public static void GetOutputData(float[] samples, int channel) {
			Array.Clear(samples, 0, samples.Length);
		}

		public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) {
			Array.Clear(samples, 0, samples.Length);
		}
	}
}
