/*
 * Removes the Rigidbody on demand and rebuilds it later. Disable saves the body's properties and
 * destroys it at once. Enable adds a body at rest, reapplies the saved properties and tells
 * Collectable and RigidbodySleep about the new body. The disabled flag turns repeated calls into
 * no-ops.
 */
using UnityEngine;

public class DisableRigidbody : MonoBehaviour
{
	Rigidbody rb;
	RigidbodyProperties storedProperties;

	bool disabled;
	
	public void Disable()
	{
		if (disabled)
			return;

		rb = GetComponent<Rigidbody>();

		if (rb != null)
		{
			storedProperties = new RigidbodyProperties(rb);

			DestroyImmediate(rb);

			disabled = true;
			rb = null;
		}
	}

	public void Enable()
	{
		if (!disabled)
			return;

		disabled = false;
		rb = gameObject.AddComponent<Rigidbody>();

		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;

		storedProperties.Apply(rb);

		Collectable collectable = GetComponent<Collectable>();
		if (collectable != null)
			collectable.RigidbodyChanged();

		RigidbodySleep rbSleep = GetComponent<RigidbodySleep>();
		if (rbSleep != null)
			rbSleep.RigidbodyChanged();
	}

	public bool IsDisabled()
	{
		return disabled;
	}
	
	public Rigidbody GetRigidbody()
	{
		return rb;
	}
}
