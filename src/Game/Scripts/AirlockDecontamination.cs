using MFAudio;
using UnityEngine;
using System.Collections;
using Fluidity.Tools;
using Fluidity.Volume;

namespace Sequence
{
	public class AirlockDecontamination : Sequence
	{
		public FluidVolume fluidVolume;
		public Effector[] effectors;
		public Sound[] sounds;

		public DoorInteraction outdoorDoor;
		public GameObject outdoorCollider;
		public Room outdoor;
		public Light[] dimLights;
		private Color[] originalColors;
		public Color dimColor;

		public Renderer[] phaseLights;

		public ReflectionProbe reflectionProbe;

		public float gasEmissionPower = 8;
		public float gasEmissionTime = 5;

		public float lightFadeOfOriginal = 0.01f;

		void OnEnable()
		{
			StartCoroutine(OpeningAnimation());
		}

		void Start()
		{
			originalColors = new Color[dimLights.Length];
			for( int i = 0; i < dimLights.Length; i++ )
				if( dimLights[i] != null )
					originalColors[i] = dimLights[i].color;
		}
		
		IEnumerator OpeningAnimation()
		{
			if( outdoor == null ) // Nothing to do here without a reference to the outside.
				yield break;

			while( fluidVolume == null ) // Make sure the fluid volume is defined.
				yield return null;

			while( fluidVolume.Simulation == null ) // Make sure the fluid volume is simulated (simulation is initialized on Start).
				yield return null;

			// Check to make sure everything is init'd properly.
			if( fluidVolume == null )
			{
				Debug.LogError("fluidVolume is null, unable to trigger.");
				yield break;
			}
			if( fluidVolume.Simulation == null )
			{
				Debug.LogError("fluidVolume.Simulation is null, unable to trigger.");
				yield break;
			}

			// Make the fluid volume emit fluid for a few seconds.
			fluidVolume.Simulation.emitFluid = true;
			yield return new WaitForSeconds(5);
			fluidVolume.Simulation.emitFluid = false;
		}

		IEnumerator CloseOutdoorDoor()
		{
			while( outdoorDoor.animating )
				yield return null;

			if( !outdoorDoor.closed )
				outdoorDoor.PlayerInteraction();
		}
		
		public override IEnumerator Begin(GameObject caller)
		{
			// We need these for the sequence to work.
			if( Player.instance == null || Player.instance.cameraEffects == null )
				yield break;

			reflectionProbe.RenderProbe();

			// Make the suffocation stop for it to be compatible with EndSequence.
			if( Singleton<SuffocationFluidLogic>.instance != null )
				Singleton<SuffocationFluidLogic>.instance.StopSuffocationDamage();
			else
				Debug.LogError("AirlockDecontamination cannot find suffocation effect.");

			// Only play if door is closed.
			// Door won't open anyway with invisible bug door behind.
			DoorInteraction animI = caller.GetComponent<DoorInteraction>();
			if( animI != null && !animI.closed )
				yield break;

			// Config the animation target.
			if( caller.GetComponent<Collider>() != null )
				caller.GetComponent<Collider>().enabled = false;

			outdoorCollider.SetActive(true);
			if( !outdoorDoor.closed )
				StartCoroutine("CloseOutdoorDoor");


			Sound.PlaySound("console_access_granted_bp", caller);

			Sound.PlaySound("emergency_lights_on", 1);
			
			// Fade in the emergency lights i.e. dim some bright lights to dim (emergency mode)
			yield return StartCoroutine(Sequence.Animation(0.5f, (v) => {
				for( int i = 0; i < dimLights.Length; i++ )
					if( dimLights[i] != null )
					dimLights[i].color = Color.Lerp(originalColors[i], dimColor, 1 - Mathf.Pow(1-v, 2));
			}));

			reflectionProbe.RenderProbe();

			Debug.Log("Render probe");

			yield return new WaitForSeconds(8);

			Player.instance.cameraEffects.SetVolumetricRenderers(true);

			// Play fluid sound
			foreach( Sound sound in sounds )
				sound.Play();


			// Start the fluid volume.
			fluidVolume.enabled = true;
			TurnOnPhaseLight(0);

			// Emit fluid
			foreach( Effector e in effectors )
			{
				e.enabled = true;
				e.Power = gasEmissionPower;

				yield return new WaitForSeconds(0.25f);
			}

			// Let the emitters run
			// for a few seconds.
			yield return new WaitForSeconds(gasEmissionTime);

			// Suffocation not handled by EndSequence!
			if( Singleton<SuffocationFluidLogic>.instance != null )
				Singleton<SuffocationFluidLogic>.instance.StopSuffocation();

			// First stage phase light
			TurnOnPhaseLight(1);

			// Stop the emitters.
			foreach( Effector e in effectors )
				e.Power = 0;

			yield return new WaitForSeconds(4);

			TurnOnPhaseLight(2);

			yield return new WaitForSeconds(4);
			
			TurnOnPhaseLight(3);

			// Stop the fluid volume.
			fluidVolume.enabled = false;

			Sound.PlaySound("emergency_lights_on", 1);

			// Bring back the ship lights.
			yield return StartCoroutine(Sequence.Animation(0.5f, (v) => {
				for( int i = 0; i < dimLights.Length; i++ )
					if( dimLights[i] != null )
						dimLights[i].color = Color.Lerp(dimColor, originalColors[i], 1 - Mathf.Pow(1-v, 2));
			}));

			reflectionProbe.RenderProbe();
			Debug.Log("Render probe");


			Player.instance.cameraEffects.SetVolumetricRenderers(false);

			Singleton<Helmet>.instance.SetVisorOn( false, playSound : false );
			BreathingSound.instance.minExcitement = 0;
			BreathingSound.instance.enablePanicSounds = false;

			yield return new WaitForSeconds(0.5f);
		}


		void TurnOnPhaseLight(int i)
		{
			// Turn off light (passed), turn on light (i).
			if( phaseLights != null && phaseLights.Length > i )
			{
				// Turn off any light plus if there were any emission effect etc.
				Light[] lights = null;
				if( i > 0 )
				{
					phaseLights[i-1].material.EnableKeyword("_EMISSION");
					phaseLights[i-1].material.SetColor ("_EmissionColor", Color.black);
					lights = phaseLights[i - 1].GetComponentsInChildren<Light>();
					if( lights != null )
						foreach( Light l in lights )
						l.enabled = false;
				}
				
				// Turn this light on
				phaseLights[i].material.EnableKeyword("_EMISSION");
				phaseLights[i].material.SetColor ("_EmissionColor", Color.white);
				lights = phaseLights[i].GetComponentsInChildren<Light>();
				if( lights != null )
					foreach( Light l in lights )
						l.enabled = true;
			}
		}
	}
}
