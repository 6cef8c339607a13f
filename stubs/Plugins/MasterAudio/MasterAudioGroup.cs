// Replacement of DarkTonic's MasterAudio: a sound group (a child of MasterAudio named as the sound, its variations below it), a bus, and a play's result.
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class MasterAudioGroup : MonoBehaviour {
		public float groupMasterVolume = 1f;
		public string busName = string.Empty;
	}

	[System.Serializable]
	public class GroupBus {
		public string busName;
		public float volume = 1f;
		internal float fadeTarget, fadeSpeed;
		internal bool fading;
	}

	public class PlaySoundResult {
		public bool SoundPlayed;
		public bool SoundScheduled;
		public SoundGroupVariation ActingVariation;
	}
}
