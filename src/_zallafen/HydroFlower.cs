/*
 * On load, gives each flower a random roll of up to 180 degrees and a scale between minScale and
 * maxScale, then disables itself.
 */
using System;
using UnityEngine;

public class HydroFlower : MonoBehaviour 
{
	public float minScale;
	public float maxScale;

	void Awake()
	{
		transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0.0f, 180.0f), Space.Self);
		transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, UnityEngine.Random.Range(0.0f, 1.0f));
		
		enabled = false;
	}
}
