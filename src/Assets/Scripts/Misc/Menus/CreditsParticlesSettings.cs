// Settings of the credits particles: the size of their position buffer.
public static class CreditsParticlesSettings {
	public enum ParticleImageSizes {
		Buffer256,
		Buffer512,
		Buffer1024
	}
}
