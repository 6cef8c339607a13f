/*
 * Makes a broken panel flicker and spark while enabled. One endless coroutine toggles the hand,
 * the lights and the screen color together through Set, and another switches the particle emission
 * with a spark sound. The screen color is saved on enable so that Set can restore it, and on
 * disable the coroutines stop and the parts are left on.
 */
using System.Collections;
using UnityEngine;
using MFAudio;

public class BrokenHandPanel : MonoBehaviour
{
	public Animation animationTarget;
	public MeshRenderer hand;
	public MeshRenderer screen;
	public Light[] lights;
	public ParticleSystem sparkles;
	Color origScreenColor;

	void OnEnable()
	{
		if( screen != null && screen.material != null )
			origScreenColor = screen.material.color;
		StartCoroutine(Animator());
		StartCoroutine(SparklesAnimator());
		if( animationTarget != null )
			animationTarget.Stop();
	}

	void OnDisable()
	{
		StopAllCoroutines();
		Set(true);
	}

	IEnumerator Animator()
	{
		while( true )
		{
			Set(false);
			yield return new WaitForSeconds(1 + Mathf.Pow(Random.value, 2) * 5);

			bool enabled = true;

			// Random.Range with ints excludes 2, so i starts at 2 or 4 and the loop runs 3 or 5
			// times, ending with the parts on; the sound plays on even i.
			for( int i = Random.Range(1, 3) * 2; i >= 0; i-- )
			{
				if( i % 2 == 0 )
					Sound.PlaySound("console_broken", gameObject, 0.5f);
				Set(enabled);
				yield return new WaitForSeconds(0.35f * Mathf.Pow(Random.value, 2));
				enabled = !enabled;
			}
		}
	}

	void Set(bool enabled)
	{
		if( hand != null ) hand.enabled = enabled;
		if( lights != null )
		foreach( Light light in lights )
			light.enabled = enabled;
		if( screen != null )
			screen.material.color = enabled ? origScreenColor : Color.black;
	}

	IEnumerator SparklesAnimator()
	{
		while( true )
		{
			if( sparkles != null ) sparkles.enableEmission = false;
			yield return new WaitForSeconds(3 + 10 * Random.value);
			if( sparkles != null )
			{
				sparkles.enableEmission = true;

				// The sound chosen depends on whether the helmet visor is on.
				if( Singleton<Helmet>.instance.visorOn )
					Sound.PlaySound( "electric_sparks_bp", gameObject );
				else
					Sound.PlaySound( "electric_sparks", gameObject );
			}
			yield return new WaitForSeconds(1 + 3 * Random.value);
		}
	}
}
