/*
 * Plays a closing logo sequence. It closes the door, deactivates the listed objects, limits every
 * camera to the "Solo Render" layer and turns off VolumeFog. The game logo then fades in and its
 * fog and distortion build up. Its fog mix drains before the logo is hidden. The studio logo then
 * fades in, and its depth moves out to 9 and back to 0.01. Each stage is a frame loop over t
 * seconds that writes material properties.
 */
using Sequence;
using System.Collections;
using UnityEngine;

public class DemoEndSequence : MonoBehaviour
{
	public GameObject gameLogo;
	public GameObject mfLogo;
	public GameObject[] disableGameObjects;
	public AirlockDoor door;

	void Start()
	{
		if( gameLogo != null )
			gameLogo.SetActive(false);

		if( mfLogo != null )
			mfLogo.SetActive(false);
	}

	void StartSequence()
	{
		StartCoroutine( Animator() );
	}

	IEnumerator Animator()
	{
		gameLogo.SetActive(true);
		if( door != null )
			door.Close();

		if( disableGameObjects != null )
		foreach( GameObject go in disableGameObjects )
			go.SetActive(false);

		Camera[] cameras = FindObjectsOfType<Camera>();
		if( cameras != null )
		{
			foreach( Camera cam in cameras )
			{
				// A single-bit mask, so each camera draws only that layer.
				cam.cullingMask = 1 << LayerMask.NameToLayer("Solo Render");

				VolumeFog fog = cam.GetComponent<VolumeFog>();
				if( fog != null )
					fog.enabled = false;
			}
		}

		// Fade in the game logo
		float t = 0;
		Color initialColor = gameLogo.GetComponent<Renderer>().material.color;
		while( t < 5 )
		{
			initialColor.a = t / 5;
			gameLogo.GetComponent<Renderer>().material.color = initialColor;

			yield return null;
			t += Time.deltaTime;
		}

		t = 0;
		while( t < 3 )
		{
			gameLogo.GetComponent<Renderer>().material.SetFloat("_Fog", Mathf.Clamp01(t / 3));
			// This divides by 5 while the loop stops at 3, so _Distort peaks near 2*(0.6)^2 =
			// 0.72, under the cap of 2.
			gameLogo.GetComponent<Renderer>().material.SetFloat("_Distort", Mathf.Min(2 * Mathf.Pow(t/5, 2), 2));

			yield return null;
			t += Time.deltaTime;
		}


		t = 0;
		// Takes the current value so the next loop drains it linearly to 0 over 3 seconds.
		float fogMix = gameLogo.GetComponent<Renderer>().material.GetFloat("_FogMix");
		while( t < 3 )
		{
			gameLogo.GetComponent<Renderer>().material.SetFloat("_FogMix", fogMix - fogMix*(t/3));

			yield return null;
			t += Time.deltaTime;
		}

		// Fog goes undercover
		gameLogo.SetActive(false);

		// Studio logo appears
		mfLogo.SetActive(true);

		t = 0;
		while( t < 3 )
		{
			mfLogo.GetComponent<Renderer>().material.SetFloat("_Distort", 5 - 5 * (t / 3));
			mfLogo.GetComponent<Renderer>().material.SetFloat("_FogMix", 5 * Mathf.Pow(t/3, 3));
			mfLogo.GetComponent<Renderer>().material.color = new Color(1,1,1, t/3);

			yield return null;
			t += Time.deltaTime;
		}

		// Camera moves in
		t = 0;
		float depth = mfLogo.GetComponent<Renderer>().material.GetFloat("_Depth");
		while( t < 3 )
		{
			mfLogo.GetComponent<Renderer>().material.SetFloat("_Depth", Mathf.Lerp(depth, 9, t/3));
			mfLogo.GetComponent<Renderer>().material.SetFloat("_Fog", 1 - (t / 3));

			yield return null;
			t += Time.deltaTime;
		}

		// And back, toward the logo
		t = 0;
		depth = mfLogo.GetComponent<Renderer>().material.GetFloat("_Depth");
		while( t < 3 )
		{
			mfLogo.GetComponent<Renderer>().material.SetFloat("_Depth", Mathf.Lerp(depth, 0.01f, t/3));
			mfLogo.GetComponent<Renderer>().material.SetFloat("_Fog", (t / 3));
			// Ease-out cubic: at t=1.5 the factor is 1-0.5^3 = 0.875, so _FogMix is already down
			// to 2.5 of its 20.
			mfLogo.GetComponent<Renderer>().material.SetFloat("_FogMix", Mathf.Lerp(20, 0, 1 - Mathf.Pow(1 - t / 3, 3)));


			yield return null;
			t += Time.deltaTime;
		}

		yield return null;
	}


}
