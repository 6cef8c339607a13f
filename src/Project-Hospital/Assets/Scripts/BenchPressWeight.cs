/*
 * Makes a lifted weight shake and vibrate more the further the lift has progressed, and animates
 * it falling back when it is released. UpdateRelease chooses the drop height, and DropAnimation
 * lowers the interaction value to zero unless the player grabs the weight again.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(GeneralInteraction))]
public class BenchPressWeight : MonoBehaviour 
{
	GeneralInteraction interaction;
	Vector3 originalLocalEulers;
	const float dropSpeed = 8f;
	Sound.SoundRef putdownSound;

	// Use this for initialization
	void Start () 
	{
		interaction = GetComponent<GeneralInteraction>();
		originalLocalEulers = transform.localEulerAngles;
	}

	void LateUpdate()
	{
		if(interaction.IsInteracting())
		{
			interaction.SetSmoothCameraDisable(true);
			// Tarina jonkinlainen tarve fiilistellä random tärinällä.
			if(!Vibration.instance.IsVibrating())
			{
				// Each motor strength is random up to the completion value, so a barely lifted
				// weight hardly vibrates.
				float rand = Random.Range(0f, interaction.GetCompletionPercentage());
				float rand1 = Random.Range(0f, interaction.GetCompletionPercentage());
				Vibration.instance.Vibrate(rand, rand1, 0.2f, 0);
			}
			// The wobble amplitude is p² degrees: ±0.25 at p = 0.5 and ±1 at p = 1.
			transform.localEulerAngles = originalLocalEulers
				+ Vector3.forward*Mathf.Sin(Time.time*Mathf.PI*6f)*Mathf.Pow(interaction.GetCompletionPercentage(), 2f)
				+ Vector3.right*Mathf.Sin(Time.time*Mathf.PI*5f)*Mathf.Pow(interaction.GetCompletionPercentage(), 2f)
				+ Vector3.up*Mathf.Sin(Time.time*Mathf.PI*5f)*Mathf.Pow(interaction.GetCompletionPercentage(), 2f);
		}
	}

	void UpdateRelease(NaturalInteraction.Trigger trigger)
	{
		// A normal stop drops the weight from its current height; any other trigger drops it from
		// full height.
		if(trigger == NaturalInteraction.Trigger.StopInteraction)
		{
			DropWeight(interaction.GetCompletionPercentage());
		}
		else
		{
			Singleton<Vibration>.instance.Vibrate(1f, 1f, 0.2f, 1); // Yllättävä
			Player.instance.StopInteraction();
			DropWeight(1f);
		}
	}

	void DropWeight(float dropValue)
	{
		BreathingSound.AddExcitement(dropValue*10f);
		// Started by name, so this stop can end a drop that is still running before a new one
		// begins.
		StopCoroutine("DropAnimation");
		StartCoroutine("DropAnimation", dropValue);
	}

	IEnumerator DropAnimation(float dropValue)
	{
		float dropHeight = dropValue;
		while(dropValue > 0)
		{
			if(interaction.IsInteracting()) break;
			// At 8 per second, a drop from full height lasts about 0.125 s.
			dropValue -= dropSpeed*Time.deltaTime;
			interaction.SetValue(dropValue);
			yield return null;
		}
		if(!interaction.IsInteracting())
		{
			interaction.SetValue(0f);
			if(putdownSound == null || !putdownSound.IsPlaying())
				putdownSound = Sound.PlaySound("big_weight_put_down", gameObject, 0.5f+dropHeight*0.5f);
		}
		yield return null;
	}
}
