// Engine stand-in: AudioClip, sample data made in code (the only audio art there is).
using System;

namespace UnityEngine {
	public sealed class AudioClip : Object {
		public delegate void PCMReaderCallback(float[] data);
		public delegate void PCMSetPositionCallback(int position);

		float[] data = new float[0];

		AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public float length {
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return Create(name, lengthSamples, channels, frequency, stream, null, null);
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) {
			return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) {
			if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.channels = channels;
			clip.frequency = frequency;
			clip.data = new float[lengthSamples * channels];
			if (pcmsetpositioncallback != null) pcmsetpositioncallback(0);
			// This stub calls the reader once, filling the whole buffer. Unity calls it repeatedly
			// with chunks of data as the clip needs them.
			if (pcmreadercallback != null) pcmreadercallback(clip.data);
			return clip;
		}

		public bool SetData(float[] data, int offsetSamples) {
			if (this.data.Length == 0 || data == null) return false;
			int start = offsetSamples * channels;
			for (int i = 0; i < data.Length; i++) this.data[(start + i) % this.data.Length] = data[i];
			return true;
		}

		public bool GetData(float[] data, int offsetSamples) {
			if (this.data.Length == 0 || data == null) return false;
			int start = offsetSamples * channels;
			for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
			return true;
		}

		internal override Object CloneObject() {
			AudioClip clip = (AudioClip)MemberwiseClone();
			clip.data = (float[])data.Clone();
			return clip;
		}
	}
}
