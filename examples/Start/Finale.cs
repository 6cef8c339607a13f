// The start's finale: the Slitscan scene the entity flight and the End demo lead to, and the prefabs its credits load.
using UnityEngine;

public static partial class Scenes {
	public static void RegisterFinale() {
		Host.RegisterScene("Slitscan", BuildSlitscan);
		Prefab("FX/Credits Particles", go => {
			Add<CreditsParticles>(go, c => c.m_particleMaterial = new Material(Shader.Find("GPUParticles/Particle")));
			Add<AudioSource>(go, a => { a.clip = BlankClip("credit"); a.playOnAwake = false; });
		});
		Prefab("Prefabs/Effects/Space Dust", go => Add<ParticleSystem>(go));
	}

	// Slitscan: the game scene's common part, the cutscene (its tracks are not run), the path the player rides, the landing pod and the credits.
	public static void BuildSlitscan() {
		BuildGameScene(Vector3.zero);
		var playerPath = Go("PlayerPath").transform;
		var pod = Go("LandingPod");
		Add<SlitscanLandingPodCamera>(pod, c => c.earthTransform = Go("Earth").transform);
		Add<Slitscan>(Go("Slitscan"), s => {
			s.cutScene = Add<CinemaDirector.Cutscene>(Go("Cutscene"));
			s.playerPath = playerPath;
			s.landingPod = pod;
		});
		Add<Credits>(Go("Credits"), c => {
			c.font = new TypogenicFont();
			c.fontMaterial = new Material(Shader.Find("Typogenic/Unlit Font"));
			c.playerRootTransform = playerPath;
		});
	}
}
