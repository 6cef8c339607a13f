/*
 * Collects every DoorSecurityModule under the object three parents above this one, and can unlock
 * or lock both sides of all of them together.
 */
using UnityEngine;

public class DoorSecurityOverride : MonoBehaviour
{
	private DoorSecurityModule[] doorSecurityModeles;

	private void Start()
	{
		doorSecurityModeles = base.transform.parent.parent.parent.GetComponentsInChildren<DoorSecurityModule>();
	}

	private void UnlockAll()
	{
		for (int i = 0; i < doorSecurityModeles.Length; i++)
		{
			doorSecurityModeles[i].UnlockFront();
			doorSecurityModeles[i].UnlockBack();
		}
	}

	private void LockAll()
	{
		for (int i = 0; i < doorSecurityModeles.Length; i++)
		{
			doorSecurityModeles[i].LockFront();
			doorSecurityModeles[i].LockBack();
		}
	}
}
