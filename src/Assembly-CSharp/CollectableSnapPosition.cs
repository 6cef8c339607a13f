/*
 * Holds one accepted collectable at this object's transform and saves which one it holds.
 * InitPersistent builds the final acceptedObjects array and registers with SaveManager. Update
 * then watches the collectable the player carries. It either marks this position as the player's
 * target or calls SnapObject when the item comes within 0.33 units. SnapObject drops the item,
 * freezes it and parents it here, and later Update frames ease it into place, optionally handing
 * it to interactionToEnableOnSnap. ReleaseObject unfreezes it and starts a cooldown, and
 * GetSaveData/Load store and restore the held object by collectableId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectableSnapPosition : MonoBehaviour, IPersistent
{
	[Serializable]
	public class SnapSettings
	{
		/// <summary>
		/// When set, InitPersistent also accepts every collectable whose name equals the name of an
		/// entry in acceptedObjects.
		/// </summary>
		public bool acceptAllWithSameName = false;

		/// <summary>
		/// InitPersistent replaces zero or below with 2. The value also scales the ease-in speed in
		/// Update.
		/// </summary>
		public float maxSnapDistance = 0f;
	}
	[Serializable]
	public class SnapMessage
	{
		public GameObject target;
		public string message;
		/// <summary>
		/// These two flags choose whether SendMessages delivers this entry on release, on snap, or
		/// both.
		/// </summary>
		public bool sendOnRelease = false;
		public bool sendOnSnap = true;
	}

	private const float SNAP_ROTATION_SPEED = 1099.5575f;
	/// <summary>
	/// This is multiplied by maxSnapDistance, so with the default of 2 the object eases in at 5
	/// units per second.
	/// </summary>
	private const float SNAP_MOVE_SPEED = 2.5f;
	/// <summary>
	/// Seconds after ReleaseObject during which Update returns early, so a just-released object is
	/// not picked up again at once.
	/// </summary>
	private const float SNAP_DEACTIVE_TIME = 1.2f;
	private const float SNAP_VELOCITY_LIMIT = 0.5f;
	public SnapSettings snapSettings;
	public Collectable[] acceptedObjects;
	public List<string> acceptedObjectNames;
	public GeneralInteraction interactionToEnableOnSnap;
	public Vector3 interactionTargetPositionOffset = default(Vector3);
	public Vector3 interactionTargetRotationOffset = default(Vector3);
	/// <summary>
	/// The collectable held here, or null when empty. While snapping is true it is still moving
	/// into place.
	/// </summary>
	private Collectable snappedObject;
	private bool snapping;
	private float deactiveTimer;
	public SnapMessage[] messages;
	private float releaseTime;
	/// <summary>
	/// Added to releaseTime; proximity snapping in Update waits this long after the last release.
	/// </summary>
	private float reattachDelay = 1f;
	
	public void InitPersistent()
	{
		// Without settings the component disables itself and never registers with SaveManager.
		if (snapSettings == null)
		{
			Debug.LogError("No snap settings for " + base.gameObject.name, base.gameObject);
			base.enabled = false;
		}
		else
		{
			if (snapSettings.maxSnapDistance <= 0f)
			{
				snapSettings.maxSnapDistance = 2f;
			}
			// Starts from the inspector entries and only adds to them, so the final array keeps
			// every original entry plus any matches.
			List<Collectable> list = new List<Collectable>();
			list.AddRange(acceptedObjects);
			bool acceptedNames = acceptedObjectNames != null && acceptedObjectNames.Count > 0;
			if (snapSettings.acceptAllWithSameName || acceptedNames)
			{
				// Takes a snapshot array of Collectable.allCollectables before iterating.
				Collectable[] array = new List<Collectable>(Collectable.allCollectables).ToArray();
				foreach (Collectable collectable in array)
				{
					if (!(collectable == null) && !list.Contains(collectable))
					{
						if (snapSettings.acceptAllWithSameName)
						{
							foreach (Collectable collectable2 in acceptedObjects)
							{
								if (!(collectable2 == null) && collectable2.name.Equals(collectable.name))
								{
									list.Add(collectable);
								}
							}
						}
						if (acceptedNames && acceptedObjectNames.Contains(collectable.name))
						{
							list.Add(collectable);
						}
					}
				}
			}
			// Replaces the inspector array, so Update, SnapObject and Load all see the expanded
			// set.
			this.acceptedObjects = list.ToArray();
			// Registration comes after acceptedObjects is final; Load searches that array for the
			// saved id.
			Singleton<SaveManager>.instance.AddPersistentObject(this);
		}
	}

	/// <summary>
	/// Zeroes the held object's velocities every physics step so it does not drift while held or
	/// while easing in.
	/// </summary>
	private void FixedUpdate()
	{
		if (snappedObject != null)
		{
			Rigidbody component = snappedObject.GetComponent<Rigidbody>();
			if ((bool)component)
			{
				component.velocity = Vector3.zero;
				component.angularVelocity = Vector3.zero;
			}
		}
	}

	private void Update()
	{
		// During the post-release cooldown the whole update is skipped. The timer is clamped to
		// exactly 0 so the deactiveTimer == 0f check below can pass.
		if (deactiveTimer > 0f)
		{
			deactiveTimer -= Time.deltaTime;
			if (deactiveTimer > 0f)
			{
				return;
			}
			deactiveTimer = 0f;
		}
		if (snapping)
		{
			if (snappedObject == null)
			{
				snapping = false;
				return;
			}
			// Eases the object toward this transform each frame. For example, at 60 fps with
			// maxSnapDistance 2 it moves about 0.083 units per frame.
			snappedObject.transform.rotation = Quaternion.RotateTowards(snappedObject.transform.rotation, base.transform.rotation, SNAP_ROTATION_SPEED * Time.deltaTime);
			snappedObject.transform.position = Vector3.MoveTowards(snappedObject.transform.position, base.transform.position, SNAP_MOVE_SPEED * snapSettings.maxSnapDistance * Time.deltaTime);
			// The snap finishes once the forward vectors nearly match and the object is within
			// 0.03 units; then the pose is set exactly.
			if (Vector3.Dot(snappedObject.transform.forward, base.transform.forward) > 0.99f && Vector3.Distance(snappedObject.transform.position, base.transform.position) < 0.03f)
			{
				snappedObject.transform.position = base.transform.position;
				snappedObject.transform.rotation = base.transform.rotation;
				Rigidbody component = snappedObject.GetComponent<Rigidbody>();
				if (component != null)
				{
					component.isKinematic = true;
					component.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
					component.detectCollisions = true;
				}
				snapping = false;
				// With an interaction configured, the collectable is disabled and its rigidbody
				// destroyed. The interaction's start and target poses are taken from the object's
				// local pose, plus the two offsets for the target.
				if (interactionToEnableOnSnap != null)
				{
					snappedObject.enabled = false;
					interactionToEnableOnSnap.enabled = true;
					interactionToEnableOnSnap.origTransform.position = snappedObject.transform.localPosition;
					interactionToEnableOnSnap.origTransform.rotation = snappedObject.transform.localRotation;
					interactionToEnableOnSnap.targetTransform.position = snappedObject.transform.localPosition + interactionTargetPositionOffset;
					interactionToEnableOnSnap.targetTransform.rotation = Quaternion.Euler(snappedObject.transform.localEulerAngles + interactionTargetRotationOffset);
					UnityEngine.Object.Destroy(snappedObject.GetComponent<Rigidbody>());
				}
			}
		}
		else if (Player.instance.HasCarriedCollectable() && snappedObject == null && deactiveTimer == 0f)
		{
			foreach (Collectable collectable in acceptedObjects)
			{
				if (collectable == null)
				{
					continue;
				}
				// Skips the entry unless HasCarriedCollectable(collectable) returns that same
				// collectable.
				if (Player.instance.HasCarriedCollectable(collectable) != collectable)
				{
					continue;
				}
				// With no hand control, the carried object must move slower than 0.5 and lie
				// within maxSnapDistance. The player is then targeted here only if facing this
				// position (dot below -0.85 against the direction from here to the player). Either
				// way the loop stops at that collectable.
				if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
				{
					Rigidbody rb = collectable.GetComponent<Rigidbody>();
					if (!(rb != null))
					{
						continue;
					}
					Vector3 velocity = rb.velocity;
					if (velocity.magnitude < SNAP_VELOCITY_LIMIT && Vector3.Distance(collectable.transform.position, base.transform.position) < snapSettings.maxSnapDistance)
					{
						Vector3 toPlayer = (Player.instance.transform.position - base.transform.position).normalized;
						if (Vector3.Dot(toPlayer, Player.instance.transform.forward) < -0.85f)
						{
							Player.instance.targetedSnapPosition = this;
						}
						break;
					}
				}
				else if (Vector3.Distance(base.transform.position, collectable.transform.position) < 0.33f && Time.time > releaseTime + reattachDelay)
				{
					SnapObject();
				}
			}
		}
	}

	/// <summary>
	/// Snaps whichever accepted collectable the player carries. It drops the item, freezes it,
	/// parents it here and sets snapping so Update eases it in, then sends the snap messages.
	/// </summary>
	public void SnapObject()
	{
		if (!Player.instance.HasCarriedCollectable())
		{
			return;
		}
		foreach (Collectable collectable in acceptedObjects)
		{
			if (!(Player.instance.HasCarriedCollectable(collectable) != collectable))
			{
				Player.instance.DropObject(0f, true);
				collectable.Snapped(this);
				FreezeRB(collectable.GetComponent<Rigidbody>());
				snappedObject = collectable;
				snapping = true;
				collectable.PlayPickupSound();
				// Parenting makes the local pose that Update hands to the interaction relative to
				// this transform.
				collectable.transform.parent = base.transform;
				SendMessages(true);
				Debug.Log("Snapped: " + collectable.transform.transform.name);
				break;
			}
		}
	}

	/// <summary>
	/// Places c immediately with no easing, as Load uses it. Unlike the other overload, it does not
	/// drop c from the player or reparent it, and it sends messages only when asked.
	/// </summary>
	public void SnapObject(Collectable c, bool sendSnapMessage = false)
	{
		c.Snapped(this);
		FreezeRB(c.GetComponent<Rigidbody>());
		snappedObject = c;
		snapping = false;
		snappedObject.transform.position = base.transform.position;
		snappedObject.transform.rotation = base.transform.rotation;
		if (sendSnapMessage)
		{
			SendMessages(true);
		}
	}

	/// <summary>
	/// Makes the body kinematic with position and rotation frozen and gravity off, while collisions
	/// stay enabled.
	/// </summary>
	private void FreezeRB(Rigidbody rb)
	{
		if ((bool)rb)
		{
			rb.useGravity = false;
			rb.isKinematic = true;
			rb.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
			rb.detectCollisions = true;
		}
	}

	/// <summary>
	/// Does nothing when empty. Otherwise it unfreezes the object, clears the slot, starts the
	/// SNAP_DEACTIVE_TIME cooldown and sends the release messages.
	/// </summary>
	public void ReleaseObject(bool allowGravity = true)
	{
		if (snappedObject != null)
		{
			releaseTime = Time.time;
			Rigidbody component = snappedObject.GetComponent<Rigidbody>();
			component.constraints = RigidbodyConstraints.None;
			component.useGravity = allowGravity;
			component.detectCollisions = true;
			Debug.Log("Released: " + snappedObject.transform.transform.name);
			snappedObject = null;
			deactiveTimer = SNAP_DEACTIVE_TIME;
			SendMessages(false);
		}
	}

	/// <summary>
	/// Each entry is sent on snap, on release or both, according to its flags. Nothing happens when
	/// messages is null.
	/// </summary>
	private void SendMessages(bool isOnSnap)
	{
		if (messages == null)
		{
			return;
		}
		for (int i = 0; i < messages.Length; i++)
		{
			if (isOnSnap && messages[i].sendOnSnap)
			{
				messages[i].target.transform.SendMessage(messages[i].message);
			}
			if (!isOnSnap && messages[i].sendOnRelease)
			{
				messages[i].target.transform.SendMessage(messages[i].message);
			}
		}
	}

	public Collectable GetSnappedbject()
	{
		return snappedObject;
	}

	public string GetUniqueID()
	{
		return "CollectableSnapPosition_" + SaveManager.CreateIDForStaticGameObject(base.gameObject);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// Only whether something is held and, if so, its collectableId are saved; on load the pose
		// comes from this transform.
		bool flag = snappedObject != null;
		SaveManager.SavePersistentBool(flag, "isSnapped", ref dictionary);
		if (flag)
		{
			SaveManager.SavePersistentString("snappedObjectId", snappedObject.collectableId, ref dictionary);
		}
		return dictionary;
	}

	public void Load(Dictionary<string, string> data)
	{
		// Nothing is restored when the saved flag is false. Otherwise the first accepted
		// collectable with the saved id is placed here without messages.
		if (!SaveManager.LoadPersistentBool("isSnapped", ref data))
		{
			return;
		}
		string text = SaveManager.LoadPersistentString("snappedObjectId", ref data);
		for (int i = 0; i < acceptedObjects.Length; i++)
		{
			if (!(text != acceptedObjects[i].collectableId))
			{
				SnapObject(acceptedObjects[i]);
				break;
			}
		}
	}
}
