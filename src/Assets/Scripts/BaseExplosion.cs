/*
 * Plays a timed explosion sequence. Explode can be called by other code or fired by B with right
 * Shift through DebugInputManager. Explode stops this object's running coroutines and starts two
 * new ones. ExplodeAnimator is the main timeline: after half a second it spins the wind turbines,
 * plays layered sounds, starts the fog ramp and drives the marcher material for 15 seconds. It
 * then shows sand and starts the endless visor-shatter loop. FractalAnimator advances the
 * material's time value for as long as the object runs. Start must run first, because it caches
 * the marcher material and hides the slow-walk and sand objects.
 */
using System.Collections;
using UnityEngine;
using ParticlePlayground;

public class BaseExplosion : Singleton<BaseExplosion>
{
	public PlaygroundParticlesC particles;
	public Material explosionMaterial;
	public PlaygroundParticlesC afterglowParticles;
	public PlaygroundParticlesC rockParticles;
	public GameObject sandParticles;
	public float shockwaveEndScale = 1000.0f;
	public float shockwaveDistance = 1.0f;
	public WindTurbine[] windTurbines;
	public BoxCollider safeZone;
	public MeshRenderer explosionMarcher;
	private Material marcherMaterial;
	private bool exploded = false;
	public GameObject slowDownWalk;

	void Start()
	{
		slowDownWalk.SetActive(false);
		if(sandParticles!=null)
			sandParticles.SetActive(false);

		if (explosionMarcher != null)
			marcherMaterial = explosionMarcher.material;

		DebugInputManager.RequestKeyCode(KeyCode.B, this, KeyCode.RightShift, "Start base explosion");
	}

    void Update()
    {
        if (DebugInputManager.GetKeyDown(KeyCode.B, this, KeyCode.RightShift))
        {
			Explode();
        }
    }

    public void Explode()
    {
		exploded = true;
		// Calling Explode again restarts the whole sequence instead of running a second copy
		// alongside the first. It also ends any running fog or shatter loop.
		StopAllCoroutines();
		slowDownWalk.SetActive(true);
		StartCoroutine(ExplodeAnimator());
		StartCoroutine(FractalAnimator());
		AnalyticsModule.Event("baseExplosion", "playTime", StatsTracker.totalPlayTime);
    }

	public bool HasExploded()
	{
		return exploded;
	}

	/// <summary>
	/// Never finishes on its own; only StopAllCoroutines or disabling the object ends it. Time
	/// advances at 5% of frame time from its starting value.
	/// </summary>
	IEnumerator FractalAnimator()
	{
		float t = 405;
		while (true)
		{
			yield return null;
			if (marcherMaterial != null)
				marcherMaterial.SetFloat("_MyTime", t);
			t += Time.deltaTime * 0.05f;
		}
	}

	/// <summary>
	/// The 3D voices sit above the particle origin. d points toward the player and r points
	/// sideways, so 02 and 03 are mirrored 30 units to either side.
	/// </summary>
	void PlaySounds()
	{
		Sound.PlaySound("rift_explosion_2D_01");
		Sound.PlaySound("rift_explosion_2D_02", 0.7f);
		Vector3 p = particles.transform.position;
		Vector3 r = particles.transform.right;
		Vector3 d = (Player.instance.transform.position - p).normalized;
		Sound.PlaySound("rift_explosion_3D_01", p + Vector3.up * 50);
		Sound.PlaySound("rift_explosion_3D_02", p + Vector3.up * 50 + d * 10 + r * 30);
		Sound.PlaySound("rift_explosion_3D_03", p + Vector3.up * 50 + d * 10 - r * 30);
		Sound.PlaySound("rift_explosion_3D_04", p + Vector3.up * 20 + d * 20 + r * 20, 0.5f);
		Sound.PlaySound("rift_explosion_3D_05", p + Vector3.up * 20 + d * 20 + r * 20, 0.5f);
	}

    IEnumerator ExplodeAnimator()
	{
		Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotBaseExplosion, 3);
		yield return new WaitForSeconds(0.5f);
		
		for (int i = 0; i < windTurbines.Length; i++)
		{
			windTurbines[i].StartSpinning();
		}

		PlaySounds();

		BreathingSound.instance.SetEntityPresence(1);
		StartCoroutine(FogAnimator(8));

		float t = 0;
		float prevT = 0;
		// v runs from 0 to 1 over 15 seconds, so brightness rises quadratically from 0.5 to 4.5.
		// Offset w eases from 8 toward 0.75 through the input 1-(1-v)²; at v=0.5 that input is
		// 0.75.
		while (t < 15)
		{
			float v = t / 15.0f;

			if (marcherMaterial != null)
			{
				if(!explosionMarcher.gameObject.activeSelf)
					explosionMarcher.gameObject.SetActive(true);
				marcherMaterial.SetFloat("_BrightnessMultiplier", 0.5f + 4f * v * v);
				marcherMaterial.SetVector("_Offset", new Vector4(0, 0, 0, Mathf.SmoothStep(8f, 0.75f, 1 - Mathf.Pow(1 - v, 2))));
			}

			prevT = t;
			t += Time.deltaTime;
			yield return null;

			// The prevT/t pair detects crossing 12 seconds, so the normal snapshot is applied
			// exactly once.
			if(t > 12 && prevT <= 12)
				Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotNormal, 3);
		}

		BreathingSound.instance.SetEntityPresence(0);

		if (sandParticles != null)
			sandParticles.SetActive(true);

		// The shatter loop starts only if the VisorShatter singleton exists when the ramp ends.
		if (Singleton<VisorShatter>.instance != null)
			StartCoroutine(VisorShatterAnimator());
	}

	/// <summary>
	/// Starts 8.5 seconds after Explode (0.5 plus the 8 passed in). Fog eases quadratically over 10
	/// seconds; at v=0.5 density is 0.04+0.14·0.25=0.075.
	/// </summary>
	IEnumerator FogAnimator(float initialDelay)
	{
		yield return new WaitForSeconds(initialDelay);
		float t = 0;
		while (t < 10)
		{
			float v = t / 10.0f;
			Player.instance.cameraEffects.SetFogDensity(Mathf.Lerp(0.04f, 0.18f, v * v),
				Mathf.Lerp(1f, 0.11f, v * v));
			if (rockParticles != null)
				rockParticles.enabled = true;
			t += Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator VisorShatterAnimator()
	{
		int hitCount = 0;
		while (true)
		{
			// The gap between hits ranges from 0.05+0.65²≈0.47 s to 0.05+1.65²≈2.77 s.
			yield return new WaitForSeconds(0.05f + Mathf.Pow(0.65f + UnityEngine.Random.value, 2));

			if (Player.instance)
			{
				// A hit lands only while the player is outside the safe zone and the main menu
				// exists and is not paused.
				if (!safeZone.bounds.Contains(Player.instance.transform.position) && MainMenu.instance != null && !MainMenu.instance.isPaused && Singleton<VisorShatter>.instance != null)
				{
					hitCount++;
					Singleton<VisorShatter>.instance.AddShatter(1.0f, hitCount == 1);

					// hitCount==1 marks the first hit. Only then is the suffocation prefab spawned
					// under the helmet, and its component is added if missing.
					if(hitCount == 1)
					{
						Object prefab = Resources.Load("Prefabs/Effects/Suffocation Fluid");

						if (prefab != null)
						{
							GameObject obj = Instantiate(prefab) as GameObject;
							Utils.SetParent(obj.transform, Singleton<Helmet>.instance.transform, true, true, false);
							SuffocationFluidLogic suffo = obj.GetComponent<SuffocationFluidLogic>();
							if (suffo == null) suffo = obj.AddComponent<SuffocationFluidLogic>();
							if (suffo != null)
								suffo.StartSuffocation();
						}
					}
				}
			}
		}
	}
}
