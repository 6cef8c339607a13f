// Engine stand-in: audio filters and reverb zones, holding their settings.
namespace UnityEngine {
	public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User }

	public sealed class AudioLowPassFilter : Behaviour {
		public float cutoffFrequency = 5000f;
		public float lowpassResonanceQ = 1f;
	}

	public sealed class AudioHighPassFilter : Behaviour {
		public float cutoffFrequency = 5000f;
		public float highpassResonanceQ = 1f;
	}

	public sealed class AudioDistortionFilter : Behaviour {
		public float distortionLevel = 0.5f;
	}

	public sealed class AudioReverbZone : Behaviour {
		public float minDistance = 10f;
		public float maxDistance = 15f;
		/// <summary>
		/// Unlike Unity, a preset set here leaves room unchanged.
		/// </summary>
		public AudioReverbPreset reverbPreset = AudioReverbPreset.Generic;
		public int room = -1000;
	}
}
