/*
 * Toggles groups of lights: on while the component is enabled and off when it is disabled, while
 * Animate switches them off and, after 8 seconds, turns the groups on in array order at 0.8-second
 * steps.
 */
using System;
using System.Collections;
using UnityEngine;
using MFAudio;

public class CaveEntrance : MonoBehaviour
{
	/// <summary>
	/// Lets each group of lights be edited as one array entry.
	/// </summary>
	[Serializable]
	public struct LightList
	{
		public Light[] lights;
	}

	public LightList[] lights;

	public void Animate()
	{
		SetAllLights(false);
		StartCoroutine(Sequence());
	}

	void OnDisable()
	{
		SetAllLights(false);
	}

	void OnEnable()
	{
		SetAllLights(true);
	}

	IEnumerator Sequence()
	{
		SetAllLights(false);
		yield return new WaitForSeconds(8);

		// Enable each light pair
		for( int i = 0; i < lights.Length; i++ )
		{
			for( int j = 0; j < lights[i].lights.Length; j++ )
			{
				Light light = lights[i].lights[j];
				if( light != null )
					light.enabled = true;
			}

			yield return new WaitForSeconds(0.8f);
		}
	}

	void SetAllLights( bool enabled )
	{
		for( int i = 0; i < lights.Length; i++ )
		{
			for( int j = 0; j < lights[i].lights.Length; j++ )
			{
				Light light = lights[i].lights[j];
				if( light != null )
					light.enabled = enabled;
			}
		}
	}
}
