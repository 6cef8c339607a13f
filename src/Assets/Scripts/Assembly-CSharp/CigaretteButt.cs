/*
 * Keeps a cigarette butt fixed to a container object until the container tips over, then drops it
 * as a free physics body. Start parents the butt to the container and records its position in the
 * container's local space. Each LateUpdate re-applies that position. Once the container's up axis
 * is within angleLimit degrees of straight down, it adds a Rigidbody with a random spin and
 * re-enables the collider a tenth of a second later.
 */
using System;
using UnityEngine;

public class CigaretteButt : MonoBehaviour
{
	private void Start()
	{
		if (this.container == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this.rb = base.GetComponent<Rigidbody>();
		if (this.rb != null)
		{
			UnityEngine.Object.Destroy(this.rb);
		}
		this.buttCollider = base.GetComponentInChildren<Collider>();
		if (this.buttCollider == null)
		{
			Debug.LogError(Utils.GetFullPathToObject(base.gameObject, ".") + ": no container set for cigarette butt");
			UnityEngine.Object.Destroy(this);
			return;
		}
		this.buttCollider.enabled = false;
		base.transform.parent = this.container.transform;
		// Storing the position in local space makes the butt follow both the container's movement
		// and its rotation.
		this.containersLocalPos = this.container.transform.InverseTransformPoint(base.transform.position);
	}

	private void LateUpdate()
	{
		if (this.attached && this.container != null)
		{
			base.transform.position = this.container.transform.TransformPoint(this.containersLocalPos);
			if (Vector3.Angle(this.container.transform.up, Vector3.down) < this.angleLimit)
			{
				base.Invoke("EnableCollider", 0.1f);
				Rigidbody rigidbody = base.gameObject.AddComponent<Rigidbody>();
				rigidbody.drag = 2f;
				rigidbody.angularVelocity = UnityEngine.Random.insideUnitSphere * 30f;
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularDrag = 6f;
				base.transform.parent = null;
				this.attached = false;
			}
		}
	}

	private void EnableCollider()
	{
		this.buttCollider.enabled = true;
	}

	public GameObject container;

	private Rigidbody rb;

	private Collider buttCollider;

	public float angleLimit = 20f;

	public float containerDepth = 0.1f;

	private Vector3 containersLocalPos = Vector3.zero;

	private bool attached = true;
}
