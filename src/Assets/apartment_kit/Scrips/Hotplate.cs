/*
 * When both the heat and stir knobs are past 5 percent, fades the plate's emission toward its
 * start colour scaled by the heat knob. It also attaches a one-shot steam effect to each tracked
 * object that lacks one and removes at most one finished effect per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hotplate : MonoBehaviour 
{

	public AreaTracker contentsTracker;
	public WheelInteraction heatKnob;
	public WheelInteraction stirKnob;
	public MeshRenderer heatEmission;
	
	private Color heatColor;
	private Color currentColor;
	private bool isHeating = false;
	List<ParticleSystem> steamEffects = new List<ParticleSystem>();
	
	void Start()
	{
		heatColor = heatEmission.material.GetColor("_EmissionColor");
		currentColor = Color.clear;
		SetHeatEmission(0.0f);
	}
	
	void SetHeatEmission(float v)
	{
		// Lerping by 2 times deltaTime eases toward the target each frame instead of setting it.
		currentColor = Color.Lerp(currentColor, heatColor * v, 2.0f * Time.deltaTime);
		heatEmission.material.SetColor("_EmissionColor", currentColor);
	}
	
	// Update is called once per frame
	void Update () 
	{
		float state = heatKnob.GetCompletionPercentage();
		if (stirKnob.GetCompletionPercentage() > 0.05f && state > 0.05f)
		{
			//Turn on
			SetHeatEmission(heatKnob.GetCompletionPercentage());
			if (!isHeating) 
			{
				isHeating = true;
			}
			
			foreach (GameObject go in contentsTracker.gameObjects)
			{
				// Instantiate names the copy with "(Clone)", so this check gives each object only
				// one steam effect at a time.
				if (go != null && go.transform.FindChild("Microwave Steam(Clone)") == null)
				{
					GameObject inst = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/Microwave Steam"));
					ParticleSystem steam = inst.GetComponent<ParticleSystem>();
					steam.loop = false;
					Utils.SetParent(inst, go, true, true, true);
					steamEffects.Add(steam);
				}
			}
			
			for (int i = 0; i < steamEffects.Count; i++)
			{
				if (!steamEffects[i].isPlaying)
				{
					GameObject destroyMe = steamEffects[i].gameObject;
					steamEffects.RemoveAt(i);
					GameObject.Destroy(destroyMe);
					break;
				}
			}
		}
		else if (isHeating) 
		{
			// The frame heating stops only clears the flag, and fading to zero begins on the next
			// frame.
			isHeating = false;
		}
		else
		{
			SetHeatEmission(0.0f);
		}
	}
}
