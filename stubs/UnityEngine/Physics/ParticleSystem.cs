// Engine stand-in: ParticleSystem holding its settings and particles (no simulation), and the legacy particle types.
using System.Collections.Generic;

namespace UnityEngine {
	// Like Unity, a particle system comes with its renderer.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position;
			public Vector3 velocity;
			public float size;
			public float rotation;
			public float lifetime;
			public Color32 color;
		}

		readonly List<Particle> particles = new List<Particle>();

		// Like Unity's default, a system plays from its start unless playOnAwake is turned off before it is played or stopped.
		bool? playing;
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get => playing ?? playOnAwake; private set => playing = value; }
		public bool enableEmission { get; set; } = true;
		public bool loop { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float time { get; set; }
		public int particleCount => particles.Count;

		public void Play(bool withChildren = true) {
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.isPlaying = true;
		}

		public void Stop(bool withChildren = true) {
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.isPlaying = false;
		}

		public void Clear(bool withChildren = true) {
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.particles.Clear();
		}

		/// <summary>
		/// Every particle starts at the transform's position with zero velocity, unlike Unity,
		/// whose Emit places and launches particles by the system's shape and start settings.
		/// </summary>
		public void Emit(int count) {
			for (int i = 0; i < count; i++)
				Emit(transform.position, Vector3.zero, startSize, startLifetime, startColor);
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) {
			if (particles.Count < maxParticles)
				particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, color = color });
		}

		public void SetParticles(Particle[] particles, int size) {
			this.particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < maxParticles; i++)
				this.particles.Add(particles[i]);
		}

		ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
	}

	public class ParticleSystemRenderer : Renderer { }

	public struct ParticleCollisionEvent { }

	public static class ParticlePhysicsExtensions {
		// No particle collides here.
		public static int GetSafeCollisionEventSize(this ParticleSystem ps) => 0;
	}

	public class ParticleAnimator : Component {
		public float lightAnimationDuration;
	}
}
