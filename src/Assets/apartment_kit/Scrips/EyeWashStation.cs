/*
 * Toggles an eye wash particle stream and shuts it off automatically after waterFlowTime seconds.
 */
using UnityEngine;
using System.Collections;


public class EyeWashStation : MonoBehaviour {
	public ParticlePlayground.PlaygroundParticlesC waterParticles;
	public float waterFlowTime = 5;
	
	// Use this for initialization
	void Start () {
		waterParticles.emit = false;
	}
	
	void ToggleWater()
	{
		waterParticles.emit = !waterParticles.emit;
		if (waterParticles.emit)
		{
			waterParticles.shurikenParticleSystem.Clear();
			// Restarting the timer gives each switch-on a full waterFlowTime before the shut-off.
			StopAllCoroutines();
			StartCoroutine(StopWater());
		}
	}
	
	IEnumerator StopWater()
	{
		yield return new WaitForSeconds(waterFlowTime);
		waterParticles.emit = false;
	}
}
