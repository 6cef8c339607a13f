/*
 * Flashes a light when an interactable collider enters the pit. The light ramps toward 8 for half
 * a second, then fades to zero and switches off.
 */
using UnityEngine;

public class ReactorPit : MonoBehaviour
{
	public Light flashingLight;
	float lightTimer;
	
	void OnTriggerEnter(Collider other)
	{
		if (PlayerInteraction.GetInteractionForCollider(other) != null)
		{
			Sound.PlaySound("gravity_gun_rotation", gameObject);
			lightTimer = 0.5f;
		}
	}
	
	void Update()
	{
		if (lightTimer > 0.0f)
		{
			flashingLight.enabled = true;
			// At 32 per second the light goes from 0 to 8 in 0.25 s.
			flashingLight.intensity = Mathf.MoveTowards(flashingLight.intensity, 8.0f, 32.0f * Time.deltaTime);
			lightTimer -= Time.deltaTime;
		}
		else if (flashingLight.enabled)
		{
			flashingLight.intensity = Mathf.MoveTowards(flashingLight.intensity, 0.0f, 15.0f * Time.deltaTime);
			if (flashingLight.intensity == 0.0f)
			{
				flashingLight.enabled = false;
			}
		}
	}
}
