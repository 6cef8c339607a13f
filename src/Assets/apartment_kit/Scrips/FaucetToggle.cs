/*
 * Runs a timed tap flow. ToggleWater starts WaterAnim only while the flow object is inactive. The
 * coroutine turns on the flow and a tap sound, fades a sink ripple in, waits flowTime seconds,
 * stops the flow and sound, and then fades the ripple out. Calls made during the fade-in and the
 * wait are ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FaucetToggle : MonoBehaviour 
{
	public GameObject waterFlow;
	public MeshRenderer waterQuadRenderer;
	public float flowTime = 3;
	
	void Start()
	{
		if (waterQuadRenderer != null)
			waterQuadRenderer.gameObject.SetActive(false);
		
		if (waterFlow != null)
			waterFlow.SetActive(false);
	}
	
	public void ToggleWater()
	{
		if (waterFlow == null)
		{
			Debug.LogWarning("FaucetToggle.ToggleWater() failed because waterFlow==null " + this);
			return;
		}
		
		if (!waterFlow.activeSelf)
		{
			StartCoroutine("WaterAnim");	
		}
	}
	
	IEnumerator WaterAnim()
	{
		// Turn on Flow
		if (waterFlow != null) waterFlow.SetActive(true);
		
		// Play Sound
		Sound.SoundRef sound = Sound.PlaySound("toilet_tap_running", waterFlow.transform.position);
		
		// Sink Ripple
		float fadeInSpeed = 2f;
		float transition = 0;
		if (waterQuadRenderer != null)
		{
			waterQuadRenderer.gameObject.SetActive(true);
			while(transition < 1.0f)
			{
				waterQuadRenderer.material.SetColor("_SpecColor", Color.Lerp(Color.black, new Color(0.8f,0.8f,0.8f, 0), transition));
				waterQuadRenderer.material.SetFloat("_Distortion", Mathf.Lerp(0, 10, transition));
				// At fadeInSpeed 2 the ripple takes about half a second, and transition ends at or
				// just over 1. The fade-out counts that same value back down.
				transition += Time.deltaTime * fadeInSpeed;
				yield return null;
			}
		}

		// Wait
		yield return new WaitForSeconds(flowTime);
		
		// Turn off Flow
		if (waterFlow) waterFlow.SetActive(false);
		sound.Stop();
						
						
		// Sink Fade Out
		if (waterQuadRenderer != null)
		{
			while(transition > 0f)
			{
				waterQuadRenderer.material.SetColor("_SpecColor", Color.Lerp(Color.black, new Color(0.8f,0.8f,0.8f, 0), transition));
				waterQuadRenderer.material.SetFloat("_Distortion", Mathf.Lerp(0, 10, transition));
				transition -= Time.deltaTime * fadeInSpeed;
				yield return null;
			}
			waterQuadRenderer.gameObject.SetActive(false);
		}
	}
}
