/*
 * Carries up to maxObjectCount objects that enter this cup's trigger by storing each one's
 * position and forward direction relative to the cup. While the cup is upright enough, the trigger
 * is on; once it tips too far, the trigger turns off and everything carried is released.
 * FreezeContents switches off gravity and collisions, and LateUpdate then pins objects to their
 * stored pose each frame. Without freezing, the stored pose follows wherever physics moves the
 * objects. Whenever the cup is not under the player, objects that have left the trigger shape are
 * dropped from both carriedObjects and the inherited gameObjects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Cup : AreaTracker
{
	public Vector3 upDir = Vector3.up;
	/// <summary>
	/// This is the angle in degrees between the cup's world up direction and straight down, and
	/// carrying needs more than it; an upright cup measures 180, an inverted one 0.
	/// </summary>
	public float dropAngleThreshold = 80.0f;

	public int maxObjectCount = 2;
	
	Collider triggerCollider;
	BoxCollider triggerBox;
	SphereCollider triggerSphere;

	/// <summary>
	/// Keeps an object's pose in the cup's local space and the layer to restore after
	/// ObjectInHands.
	/// </summary>
	private class CarriedObject
	{
		public GameObject go;
		public Vector3 localPos;
		public Vector3 forward;
		public Rigidbody rb;
		public int originalLayer;

		public CarriedObject(GameObject go, Vector3 localPos, Vector3 localRot)
		{
			this.go = go;
			this.localPos = localPos;
			this.forward = localRot;
			this.rb = go.GetComponent<Rigidbody>();
			this.originalLayer = go.layer;
		}
	}
	List<CarriedObject> carriedObjects = new List<CarriedObject>();

	bool freezeObjects = false;

	void Start()
	{
		upDir.Normalize();

		triggerCollider = GetComponent<Collider>();

		// Only box and sphere triggers are accepted because the cleanup pass tests containment
		// against those shapes; anything else removes this component.
		if (!triggerCollider.isTrigger)
		{
			Debug.LogError(GetType() + ": collider must be a trigger!");
			Destroy(this);
		}
		else if (triggerCollider is BoxCollider)
			triggerBox = (triggerCollider as BoxCollider);
		else if (triggerCollider is SphereCollider)
			triggerSphere = (triggerCollider as SphereCollider);
		else
		{
			Debug.LogError(GetType() + ": unsupported collider type!");
			Destroy(this);
		}
	}

	bool AngledToCarry()
	{
		float angle = Vector3.Angle(transform.TransformDirection(upDir), Vector3.down);
		return angle > dropAngleThreshold;
	}

	void Update()
	{
		// Tipped past the threshold: the disabled trigger admits nothing new, and all contents are
		// let go.
		if (!AngledToCarry())
		{
			triggerCollider.enabled = false;
			ReleaseContents();
		}
		else
			triggerCollider.enabled = true;
	}

	void LateUpdate()
	{
		if (freezeObjects)
		{
			for (int i = 0; i < carriedObjects.Count; i++)
			{
				// While frozen, objects are snapped to their stored local pose with zero velocity
				// so they ride with the cup, and they use ObjectInHands while the cup is under the
				// player.
				carriedObjects[i].go.transform.position = transform.TransformPoint(carriedObjects[i].localPos);
				carriedObjects[i].go.transform.forward = transform.TransformDirection(carriedObjects[i].forward);
				carriedObjects[i].rb.velocity = Vector3.zero;
				carriedObjects[i].rb.angularVelocity = Vector3.zero;

				if (Utils.IsParentInHierarchy(transform, Player.instance.transform))
					carriedObjects[i].go.layer = LayerMask.NameToLayer("ObjectInHands");
				else
					carriedObjects[i].go.layer = carriedObjects[i].originalLayer;
			}
		}
		else
		{
			if (AngledToCarry())
			{
				for (int i = 0; i < carriedObjects.Count; i++)
				{
					// An object the player holds while the cup is not held gets physics back;
					// otherwise its stored local pose is refreshed from where it now is.
					if (Utils.IsParentInHierarchy(carriedObjects[i].go.transform, Player.instance.transform) &&
						!Utils.IsParentInHierarchy(transform, Player.instance.transform))
					{
						UnfreezeObject(carriedObjects[i]);
					}
					else
					{
						// Update transform
						carriedObjects[i].localPos = transform.InverseTransformPoint(carriedObjects[i].go.transform.position);
						carriedObjects[i].forward = transform.InverseTransformDirection(carriedObjects[i].go.transform.forward);
						carriedObjects[i].go.layer = carriedObjects[i].originalLayer;
					}
				}
			}
		}

		// Cleanup cup
		if (!Utils.IsParentInHierarchy(transform, Player.instance.transform))
		{
			// For a box, the local offset from the centre must be under half the size on each
			// axis; for a sphere, the radius is scaled by the largest absolute lossyScale axis,
			// e.g. 0.5 with scale (1, 2, 1) gives 1.0.
			for (int i = 0; i < carriedObjects.Count; i++)
			{
				bool remove = true;

				if (triggerBox != null)
				{
					Vector3 relative = transform.InverseTransformPoint(carriedObjects[i].go.transform.position) - triggerBox.center;

					if (Mathf.Abs(relative.x) < triggerBox.size.x * 0.5f &&
					    Mathf.Abs(relative.y) < triggerBox.size.y * 0.5f &&
					    Mathf.Abs(relative.z) < triggerBox.size.z * 0.5f)
					{
						remove = false;
					}
				}
				else if (triggerSphere != null)
				{
					Vector3 scale = triggerSphere.transform.lossyScale;
					float worldRadius = triggerSphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
					remove = Vector3.Distance(carriedObjects[i].go.transform.position, triggerSphere.transform.TransformPoint(triggerSphere.center)) >= worldRadius;
				}

				if (Utils.IsParentInHierarchy(carriedObjects[i].go.transform, Player.instance.transform))
					remove = false;
					
				if (!remove)
					continue;

				UnfreezeObject(carriedObjects[i]);
				
				gameObjects.Remove(carriedObjects[i].go);
				// The next element shifts into slot i, so i is stepped back to avoid skipping it.
				carriedObjects.RemoveAt(i);
				i--;
			}
		}
	}

	public void FreezeContents()
	{
		freezeObjects = true;

		for (int i = 0; i < carriedObjects.Count; i++)
		{
			// With collisions and gravity off, LateUpdate can place objects without physics
			// pushing back.
			carriedObjects[i].rb.detectCollisions = false;
			carriedObjects[i].rb.useGravity = false;
		}
	}

	public void ReleaseContents()
	{
		for (int i = 0; i < carriedObjects.Count; i++)
		{
			UnfreezeObject(carriedObjects[i]);
		}

		freezeObjects = false;

		// Both lists are cleared together so the tracker and the carried entries stay paired.
		gameObjects.Clear();
		carriedObjects.Clear();
	}

	protected override void OnEnter(GameObject go)
	{
		if (carriedObjects.Count < maxObjectCount &&
		    go != Player.instance.gameObject)
		{
			// The player is never taken as cargo.
			carriedObjects.Add(new CarriedObject(go, transform.InverseTransformPoint(go.transform.position), transform.InverseTransformDirection(go.transform.forward)));
		}
	}

	void UnfreezeObject(CarriedObject co)
	{
		// Collisions stay off while the player holds the object; gravity and layer are restored in
		// every case.
		if (!Utils.IsParentInHierarchy(co.go.transform, Player.instance.transform))
			co.rb.detectCollisions = true;
		co.rb.useGravity = true;
		co.go.layer = co.originalLayer;
	}
}
