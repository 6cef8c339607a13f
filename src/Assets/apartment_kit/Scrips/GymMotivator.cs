/*
 * Puts on a timed light show with music. Motivate toggles the show, and the Animator coroutine
 * drives the ceiling lights and the disco lights through beat-timed phases before restoring them.
 * Nothing happens in the dark dimension. Disabling the component outside that dimension stops the
 * music and resets the lights the same way. Ceiling lights are gathered once in Awake from
 * ceilingLightRoot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GymMotivator : MonoBehaviour 
{
	public Transform ceilingLightRoot;
	public List<Light> discoLights;
	
	private List<Light> lights;
	public Sound music;
	
	private const float ORIG_BRIGHTNESS = 1.35f;
	
	void Awake()
	{
		if (ceilingLightRoot != null) lights = Utils.GetAllComponentsFromHierarchy <Light>(ceilingLightRoot);
	}

	void OnDisable()
	{
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			return;
		}
		if (music.IsPlaying()) music.Stop();
		StopAllCoroutines();
		SetCeilingLights(ORIG_BRIGHTNESS);
		for (int i = 0; i < discoLights.Count; i++)
		{
			SetDiscoLight(discoLights[i], 0.01f, Color.black);
		}
	}
	
	void Motivate()
	{
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			return;
		}
		if (music.IsPlaying()) 
		{
			music.Stop();
			StopAllCoroutines();
			SetCeilingLights(ORIG_BRIGHTNESS);
			for (int i = 0; i < discoLights.Count; i++)
			{
				SetDiscoLight(discoLights[i], 0.01f, Color.black);
			}
			return;
		}
		StopAllCoroutines();
		StartCoroutine(Animator());
	}
	
	IEnumerator Animator()
	{
		float t = 0;
		music.Play();
		while(t < 24)
		{
			// At 156 BPM, beat counts bars of four beats, and t of about 6.15 s gives beat 4;
			// phases switch at about 6.2 and 12.3 seconds.
			float beat = (t * (156.0f / 60)) * 0.25f;	// BPM
			float beat4 = beat*4;
			float beatTime = beat * Mathf.PI * 2 * 4;
			for (int i = 0; i < discoLights.Count; i++)
			{
				// Spreads the lights from 0 to 1 by index, so their sweeps are offset from each
				// other.
				float delay = (float)i / (float)discoLights.Count;
				
				if (beat < 4)
				{
					// beatTime makes the ceiling lights pulse once per beat: full on the beat and
					// dark halfway between.
					float brightness = Mathf.Clamp01(0.5f + 0.5f * Mathf.Cos(beatTime));
					SetCeilingLights(brightness * ORIG_BRIGHTNESS);
					SetDiscoLight(discoLights[i], 1.0f, Color.black);
				}
				else if (beat < 8)
				{
					SetCeilingLights(0);
					Color colour = new Color(
						0.5f + 0.5f * Mathf.Sin(beat4),
						0.5f + 0.5f * Mathf.Sin(beat4*2.0f),
						0.5f + 0.5f * Mathf.Sin(beat4*4.0f));

					// Swings each light up to 90 degrees either side of its base angle.
					SetDiscoLight(discoLights[i], 1.0f, colour, 90.0f * Mathf.Sin((delay * Mathf.PI * 4) + (beatTime * 0.5f)));
				}
				else if (beat < 16)
				{
					float brightness = Mathf.Clamp01(0.5f + 0.5f * Mathf.Cos(beatTime));
					SetCeilingLights(brightness * ORIG_BRIGHTNESS);
					Color colour = new Color(
						0.5f + 0.5f * Mathf.Cos(beat4),
						0.5f + 0.5f * Mathf.Cos(beat4*0.5f),
						0.5f + 0.5f * Mathf.Cos(beat4));
						
					SetDiscoLight(discoLights[i], 1.0f, colour, 90.0f * Mathf.Sin((beatTime * 0.5f) + (delay * Mathf.PI*0.5f)));
				}
				else if (beat < 24)
				{		
					float brightness = Mathf.Clamp01(0.5f + 0.5f * Mathf.Cos(beatTime));
					SetCeilingLights(brightness * ORIG_BRIGHTNESS);	
					Color colour = new Color(1-brightness, 1-brightness, 1-brightness);
					SetDiscoLight(discoLights[i], 1.0f, colour, 90.0f * Mathf.Sin((beatTime * 0.5f) + (Mathf.PI*i)));
				}
				
			}
			yield return null;
			
			t += Time.deltaTime;
		}
		
		
		//Reset
		music.Stop();
		SetCeilingLights(ORIG_BRIGHTNESS);
		for (int i = 0; i < discoLights.Count; i++)
		{
			SetDiscoLight(discoLights[i], 0.01f, Color.black);
		}
	}
	
	void SetCeilingLights(float intensity)
	{
		if (lights != null)
			foreach (Light l in lights)
				if (l != null)
					l.intensity = intensity;	
	}
	
	void SetDiscoLight(Light light, float intensity, Color color, float xRot = 0.0f)
	{
		light.intensity = intensity;
		light.color = color;
		// An intensity of 0.01 keeps the light active, since only zero hides it, while the black
		// colour makes it dark.
		light.gameObject.SetActive(intensity > 0.0f);
		
		Quaternion quatA = light.transform.parent.transform.localRotation;
		Quaternion quatB = Quaternion.Euler(new Vector3(270+xRot, 0, 0));
		// Turns at most 180 degrees per second toward the target, so swings ease instead of
		// snapping.
		Quaternion lerp = Quaternion.RotateTowards(quatA, quatB, 180.0f * Time.deltaTime);
		light.transform.parent.transform.localRotation = lerp;
	}
}
