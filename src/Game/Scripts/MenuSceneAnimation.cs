/*
 * Releases rigidbodies one by one. Each entry waits minimum plus a random share of random seconds
 * after the previous one, then turns off kinematic mode and gives a tiny upward push.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuSceneAnimation : MonoBehaviour
{
	[Serializable]
	public class KineticRigidbodyTimeout
	{
		public float minimum;
		public float random;
		public Rigidbody rigidbody;
	}

	public KineticRigidbodyTimeout[] rigidbodies;

	void Start()
	{
		StartCoroutine( Animate() );
	}

	IEnumerator Animate()
	{
		foreach( KineticRigidbodyTimeout rb in rigidbodies )
		{
			yield return new WaitForSeconds(rb.minimum + rb.random * UnityEngine.Random.value);

			if( rb != null && rb.rigidbody != null )
			{
				rb.rigidbody.isKinematic = false;
				rb.rigidbody.AddForce(0.001f * Vector3.up);
			}
		}
	}

}
