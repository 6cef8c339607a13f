/*
 * Logs a message when a collider whose parent carries a burning LighterUse enters this trigger.
 */
using UnityEngine;

public class BurnTree : MonoBehaviour
{
	private void OnTriggerEnter(Collider c)
	{
		Transform transform = c.transform.parent;
		if (transform != null)
		{
			LighterUse component = transform.GetComponent<LighterUse>();
			if (component != null && component.IsBurning)
			{
				Debug.Log("Burn baby burn");
			}
		}
	}
}
