/*
 * Plays a five-second explosion on request. The entity loses its collider and jitters around its
 * start point with growing swings, while its cube shrinks and a light brightens. It then returns
 * to that point, turns the light off, breaks the lab puzzle and deactivates itself.
 */
using UnityEngine;
using System.Collections;

public class LabEntityPuzzle : Singleton<LabEntityPuzzle>
{
	public AnimateLocalScale animateScale;
	public LabPuzzle labPuzzle;
	public BoxCollider entityCollider;
	public GameObject cubeRoot;
	
	public Light fanLight;
	
	Vector3 explodePos;

	void Start()
	{
		fanLight.intensity = 0.0f;
		fanLight.enabled = false;
	}
	
	public void Explode()
	{
		StartCoroutine(ExplodeEffect());
	}
	
	IEnumerator ExplodeEffect()
	{
		cubeRoot.transform.localScale = Vector3.one;
		explodePos = transform.position;
		fanLight.intensity = 0.0f;
		fanLight.enabled = true;
		
		entityCollider.enabled = false;
		
		Sound.PlaySound("rift_explosion_2D_01", 1.0f, 1.5f);
		Sound.PlaySound("rift_explosion_2D_02", 1.0f, 1.5f);
		
		float timer = 0.0f;
		while (timer < 5.0f)
		{
			float t = (timer / 5.0f);
			Vector3 pos = explodePos;
			// Each offset is scaled by t, so at t=0.5 this sideways swing is at most 0.1 units.
			pos += Vector3.right * Mathf.Sin(1 + t * 400) * 0.2f * t;
			pos += Vector3.forward * Mathf.Sin(3 + t * 413) * 0.21f * t;
			pos += Vector3.forward * Mathf.Sin(13 + t * 1000) * 0.1f * t;
			
			transform.position = pos;
			fanLight.intensity = t*t*3;
			// Scale falls linearly with t and clamps at 0.01; at t=0.5 it is 0.5.
			cubeRoot.transform.localScale = Vector3.one * Mathf.MoveTowards(1.0f, 0.01f, t);
			timer += Time.deltaTime;
			yield return null;
		}
		
		transform.position = explodePos;
		
		fanLight.intensity = 0.0f;
		fanLight.enabled = false;
		
		labPuzzle.Break();
		
		DisableObject();
	}
	
	void DisableObject()
	{
		cubeRoot.transform.localScale = Vector3.one;
		gameObject.SetActive(false);
	}
	
}
