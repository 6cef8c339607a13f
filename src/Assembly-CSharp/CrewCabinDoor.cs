/*
 * Extends GenericDoor so that a linked light follows the lock state, on at intensity 1.5 when
 * unlocked and off when locked, and door sounds play at soundPos.
 */
using UnityEngine;

public class CrewCabinDoor : GenericDoor
{
	public Light connectedLight;
	public Transform soundPos;
	private bool prevWasLocked;
	private bool firstSet = true;

	private void Update()
	{
		// firstSet forces one sync on the first frame; otherwise a door starting unlocked would
		// match prevWasLocked's default false and its light would never be set.
		if (isLocked != prevWasLocked || firstSet)
		{
			if ((bool)connectedLight)
			{
				bool flag = !isLocked;
				connectedLight.gameObject.SetActive(flag);
				connectedLight.enabled = flag;
				connectedLight.intensity = (flag ? 1.5f : 0f);
			}
			prevWasLocked = isLocked;
			firstSet = false;
		}
	}
	
	protected override void PlayOpenSound()
	{
		Sound.PlaySound("door_dormroom_open", soundPos.position);
	}

	protected override void PlayCloseSound()
	{
		Sound.PlaySound("door_dormroom_open", soundPos.position);
	}
}
