// Stand-in of Particle Playground: PlaygroundParticlesC holds its emission settings; nothing is drawn.
using UnityEngine;

namespace ParticlePlayground {
	public class PlaygroundParticlesC : MonoBehaviour {
		public bool emit = true;
		public float scale = 1f;
		public float turbulenceStrength;
		public ParticleSystem shurikenParticleSystem;

		void Awake() {
			if (shurikenParticleSystem == null) shurikenParticleSystem = GetComponent<ParticleSystem>();
		}

		public bool IsReady() {
			return true;
		}

		public void Emit(bool setEmission) {
			emit = setEmission;
		}

		/// <summary>
		/// Emits nothing and returns -1, unlike the library, which returns the emitted particle's
		/// index.
		/// </summary>
		public int Emit(Vector3 givePosition, Vector3 giveVelocity, Color32 giveColor) {
			return -1;
		}
	}
}
