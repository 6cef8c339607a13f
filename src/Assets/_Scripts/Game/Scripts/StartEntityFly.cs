/*
 * Activates the fly trigger and disables the flower rift effect.
 */
using UnityEngine;

public class StartEntityFly : MonoBehaviour
{
	public GameObject flyTrigger;
	public RiftItem flowerRiftEffect;
	
	void StartFly()
	{
		flyTrigger.SetActive(true);
		flowerRiftEffect.enabled = false;
	}
}
