/*
 * Putting out the fire deactivates its whole game object.
 */
using UnityEngine;

public class Fire : MonoBehaviour
{
	public void Disable()
	{
		this.gameObject.SetActive(false);
	}
}
