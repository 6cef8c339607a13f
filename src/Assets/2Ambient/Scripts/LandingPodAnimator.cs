/*
 * Plays a scripted landing sequence for the pod's rigidbody. Two things drive it: a StateMachine
 * state and a chain of NaturalInteraction triggers. Each trigger callback moves the state on. The
 * next control then becomes selectable after a delay or at a set time in a state, in the order
 * smoke, lights, music, approach, then the parachute control at index 5. The Animate coroutine
 * runs every frame and applies the effects of the current state, such as torque, heat shield fade
 * and sun light. Touching an object named Terrain sets LANDED, and the Base_Demo scene loads ten
 * seconds later.
 */
using UnityEngine;
using System.Collections;

public class LandingPodAnimator : MonoBehaviour 
{
	StateMachine fsm;
	public float power = 0f;

	public float forceMultiplier = 100000f;
	public float forceDistance = 0.5f;

	public AudioClip musicClip;
	AudioSource audioSource;

	public NaturalInteraction[] naturalInteractions;
	public float[] originalIntensities;

	public Light spotLight;
	public Light sunLight;
	public ParticleSystem sparkleParticles;
	public ParticleSystem steamParticles;
	public MeshRenderer heatShield;
	public Transform sun;
	public Transform playerRoot;

	float rotationCorrection = 0.005f;

	public Terrain terrain;

	public int musicBpm = 118;

	float origShadowDistance;

	void Awake()
	{
		// The state machine is added in Awake so it exists before Start begins Animate. The
		// initial POWER state has no case in Animate, so nothing moves until interaction 0 is
		// triggered.
		fsm = gameObject.AddComponent<StateMachine>();
		fsm.Set("POWER", false);
	}

	void Start () 
	{
		// The global shadow distance is saved here because this scene lowers it to 50, and
		// OnDestroy puts it back.
		origShadowDistance = QualitySettings.shadowDistance;
		QualitySettings.shadowDistance = 50f;

		CreateAudioSource();
		SetWindowLights( 0f );

		SceneLoader.CreateSceneLoaderIfNotExists();

		StartCoroutine( Animate() );

		steamParticles.enableEmission = false;

		EnableTerrain( false );
	}

	void OnDestroy()
	{
		QualitySettings.shadowDistance = origShadowDistance;
	}

	/// <summary>
	/// Loops once per frame for the component's life. It first switches every interaction off, then
	/// InitNaturalInteractions re-enables only interaction 0. So the array needs at least six
	/// entries, and index 4 stays off.
	/// </summary>
	IEnumerator Animate()
	{
		float t = 0f;

		foreach (NaturalInteraction ni in naturalInteractions)
		{
			ni.selectable = false;
			ni.SetLightStates( CommonLightState.LightState.Off );
		}
		power = 1f;
		spotLight.intensity = 0f;
		InitNaturalInteractions();

		SetHeat( 0f );
		sunLight.intensity = 0f;

		while (true)
		{
			State state = fsm.Current;

			switch(state.id)
			{
				case "LIGHTS":
					// Torque amplitude follows a half sine over the first 5 s of LIGHTS: 0 at the
					// start, 3.5 at 2.5 s, back to 0 at 5 s and 0 afterwards. Each axis gets a
					// random share from 0 to 1 every frame.
					float curr = Mathf.Clamp01( fsm.StateTime() / 5f );
					float torque = 3.5f * Mathf.Sin( curr * Mathf.PI );
					GetComponent<Rigidbody>().AddTorque( torque * Random.value, torque * Random.value, torque * Random.value, ForceMode.VelocityChange );

					break;
				case "MUSIC":
					break;
				case "APPROACH":
					// local stays 0 for the first 3 s of APPROACH and would reach 1 at 13 s, and
					// heat is its square. At 8 s local is 0.5 and heat is 0.25. The state leaves
					// at 10 s, when local is 0.7.
					float local = Mathf.Clamp01( ( fsm.StateTime () - 3f ) / 10f );
					SetHeat( local * local );

					forceMultiplier = Mathf.Lerp( 0f, 5000f, local );

					// At 6, 8 and 9 s a new ParticleAnimator is added to the sparkle particles
					// object, with a light animation duration of 1.75.
					if (fsm.StatePassedTime( 6f ) || fsm.StatePassedTime( 8f ) || fsm.StatePassedTime( 9f ))
					{
						ParticleAnimator pa = sparkleParticles.gameObject.AddComponent<ParticleAnimator>();
						pa.lightAnimationDuration = 1.75f;
					}
					if (fsm.StatePassedTime( 5f ))
					{
						steamParticles.enableEmission = true;
					}

					// At 10 s the state moves to ENGINEBREAK, so this block and the Lerp above
					// stop running and forceMultiplier keeps 20 until the parachute trigger.
					if (fsm.StatePassedTime( 10f ))
					{
						forceMultiplier = 20f;

						fsm.Set("ENGINEBREAK", false);
						NaturalInteraction ni = naturalInteractions[5];
						ni.selectable = true;
						ni.SetLightStates( CommonLightState.LightState.Warning );
						// Triggering interaction 5 sets PARACHUTE, raises drag and starts the
						// endless random torque loop, which is the only reader of forceMultiplier
						// in this class.
						ni.triggerCallback = delegate( NaturalInteraction sender )
						{
							sender.selectable = false;
							sender.SetLightStates( CommonLightState.LightState.Good );
							fsm.Set("PARACHUTE", false);

							GetComponent<Rigidbody>().drag = 0.35f;
							forceMultiplier = 9.65f;

							StartCoroutine( ForceUpdateLoop() );
						};

					}
					break;
				case "ENGINEBREAK":
					if (fsm.StatePassedTime( 1f ) || fsm.StatePassedTime ( 2f ) || fsm.StatePassedTime( 4f ) )
					{
						ParticleAnimator pa = sparkleParticles.gameObject.AddComponent<ParticleAnimator>();
						pa.lightAnimationDuration = 1.75f;
					}
					// Per-frame torque on all three axes ramps from 0 to 5 over the first 3 s of
					// ENGINEBREAK and then holds at 5.
					float val = Mathf.Clamp01( fsm.StateTime() / 3f );
					GetComponent<Rigidbody>().AddTorque( val * 5f * Vector3.one, ForceMode.VelocityChange);

					break;
				case "PARACHUTE":
					// Angular drag climbs from 45 to 50 over 20 s. Over the first 5 s, heat falls
					// from 1 to 0 as (1 - x) squared while sun light rises from 0 to 1. At 2.5 s
					// heat is 0.25 and sun is 0.5.
					GetComponent<Rigidbody>().angularDrag = Mathf.Lerp(45f, 50f, Mathf.Clamp01( fsm.StateTime() / 20f ) );

					float local2 = Mathf.Clamp01( fsm.StateTime() / 5f );
					SetHeat( Mathf.Pow( 1f - local2, 2f ) );
					sunLight.intensity = local2;

					break;

				case "LANDED":
					break;
			}

			yield return null;
			t += Time.deltaTime;
		}
	}

	void SetHeat(float power)
	{
		// The shield renderer is off at zero or negative power, and power becomes the material
		// alpha. Reading material gives this renderer its own material instance.
		heatShield.enabled = power > 0f;
		heatShield.material.color = new Color(1f, 1f, 1f, power);

		SetWindowLights( 0.9f * power * (0.9f + 0.2f * Mathf.Sin( Time.time * 2.23f + Mathf.Sin( Time.time * 1.25f ) ) ) );
	}

	void FixedUpdate()
	{
		// Each physics step turns the pod a fraction (rotationCorrection, 0.005) of the way toward
		// the same heading with no pitch or roll, which keeps it upright. Landing sets the
		// fraction to 0.
		Vector3 rot = transform.eulerAngles;
		rot.x = 0f;
		rot.z = 0f;
		this.transform.rotation = Quaternion.Slerp( transform.rotation, Quaternion.Euler( rot ), rotationCorrection );
	}

	bool CheckTime(float curr, float time)
	{
		return (curr - Time.deltaTime < time && curr >= time);
	}

	IEnumerator ForceUpdateLoop()
	{
		while(true)
		{
			// Plays ForceUpdate bursts back to back, each lasting a random 1 to 6 s.
			yield return StartCoroutine( ForceUpdate( 1f + 5f * Random.value ) );
		}
	}

	void CreateAudioSource()
	{
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.clip = musicClip;
		audioSource.loop = true;
		audioSource.bypassEffects = true;
		audioSource.bypassListenerEffects = true;
		audioSource.bypassReverbZones = true;
	}

	void SetAreaLights(float intensity)
	{
	}

	void SetWindowLights(float intensity)
	{
	}

	IEnumerator ForceUpdate( float duration )
	{
		// Each axis weight is a random value in -1..1, cubed. Cubing keeps the sign but pulls most
		// weights toward zero, so 0.5 becomes 0.125.
		float p1 = Mathf.Pow( -1f + 2f * Random.value, 3f );
		float p2 = Mathf.Pow( -1f + 2f * Random.value, 3f );
		float p3 = Mathf.Pow( -1f + 2f * Random.value, 3f );

		float t = 0f;
		while(t < duration)
		{
			// sinMul rises from 0 to 1 at mid-burst and back toward 0, so torque fades in and out.
			float sinMul = Mathf.Sin( t / duration * Mathf.PI);

			Vector3 force = new Vector3(p1, p2, p3);

			force = sinMul * forceMultiplier * force;

			// forceMultiplier is applied twice, here and in force above, so the scale is its
			// square. With 9.65 and power 1, a weight of 1 gives about 93 at peak per physics
			// step.
			GetComponent<Rigidbody>().AddTorque( power * forceMultiplier * force, ForceMode.VelocityChange );	

			yield return new WaitForFixedUpdate();
			t += Time.fixedDeltaTime;
		}
	}

	/// <summary>
	/// Wires the first stages. Interaction 0 starts LIGHTS and enables 1 after 5 s. Interaction 1
	/// starts the lights ramp and MUSIC, and enables 2 after 5 s. Interaction 2 plays the music and
	/// enables 3, whose trigger re-enables the terrain, sets low drag and starts APPROACH.
	/// </summary>
	void InitNaturalInteractions()
	{
		NaturalInteraction niSmoke = naturalInteractions[0];
		niSmoke.selectable = true;
		niSmoke.SetLightStates( CommonLightState.LightState.Warning );

		NaturalInteraction niLights = naturalInteractions[1];
		niLights.selectable = false;
		niLights.SetLightStates( CommonLightState.LightState.Off );

		NaturalInteraction niMusic = naturalInteractions[2];
		niMusic.selectable = false;
		niMusic.SetLightStates( CommonLightState.LightState.Off );

		niSmoke.triggerCallback = delegate( NaturalInteraction sender )
		{
			ExecuteDelayed(5f, delegate {
				niLights.SetLightStates( CommonLightState.LightState.Warning );
				niLights.selectable = true;
			});

			sender.SetLightStates( CommonLightState.LightState.Good );
			sender.selectable = false;
			fsm.Set("LIGHTS", false);

		};

		niLights.triggerCallback = delegate( NaturalInteraction sender )
		{
			StartCoroutine( StartLights() );
			sender.SetLightStates( CommonLightState.LightState.Good );
			sender.selectable = false;

			ExecuteDelayed(5f, delegate {
				niMusic.SetLightStates( CommonLightState.LightState.Warning );
				niMusic.selectable = true;
			});

			fsm.Set("MUSIC", false);
		};


		niMusic.triggerCallback = delegate( NaturalInteraction sender )
		{
			audioSource.Play();
			sender.SetLightStates( CommonLightState.LightState.Good );
			sender.selectable = false;

			naturalInteractions[3].selectable = true;
			naturalInteractions[3].SetLightStates( CommonLightState.LightState.Warning );
			naturalInteractions[3].triggerCallback = delegate( NaturalInteraction sender2 )
			{
				EnableTerrain( true );
				GetComponent<Rigidbody>().drag = 0.05f;
				sender2.SetLightStates( CommonLightState.LightState.Good );
				sender2.selectable = false;
				fsm.Set("APPROACH", false);
			};

		};


	}

	void ExecuteDelayed(float delay, System.Action action)
	{
		StartCoroutine( ExecuteDelayedCoroutine( delay, action ) );
	}

	IEnumerator ExecuteDelayedCoroutine(float delay, System.Action action)
	{
		// WaitForSeconds uses scaled time, so a changed Time.timeScale stretches these delays.
		yield return new WaitForSeconds ( delay );
		action();
	}

	IEnumerator StartLights()
	{
		// val goes from 0 toward 1 over 3 s with a cubic ease plus a random jitter of -0.1 to
		// +0.1; at 1.5 s the base is 0.125. It ends with an exact 1.
		for(float t = 0f; t < 3f; t+= Time.deltaTime)
		{
			float val = t / 3f;
			SetAreaLights( val * val * val - 0.1f + 0.2f * Random.value );
			yield return null;
		}

		SetAreaLights( 1f );
	}

	void EnableTerrain( bool enable )
	{
		if (terrain != null)
		{
			terrain.enabled = enable;
		}
	}

	void OnCollisionEnter( Collision collision )
	{
		// Only a collider whose object is named Terrain counts. The FX and the stop of upright
		// correction happen on every such contact, but the LANDED check schedules the scene load
		// only once.
		if (collision.gameObject.name == "Terrain")
		{
			GameObject go = Instantiate ( Resources.Load ("FX/Lander Landing") ) as GameObject;
			go.transform.position = transform.position;

			rotationCorrection = 0f;
			if (fsm.Current.id != "LANDED")
			{
				fsm.Set( "LANDED", false );
				ExecuteDelayed(10f, delegate {
					SceneLoader.LoadScene("Base_Demo", 3f, string.Empty, 3f);
				});
			}
		}
	}
}
