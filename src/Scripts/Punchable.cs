/*
 * Turns a rigidbody into something the player can punch or kick: it is targeted and acted on like
 * any interaction, then pushed and spun. An object above the player's pivot is punched along the
 * look direction, and one below is kicked along the player's forward. It also tracks the room and
 * dimension it belongs to, re-parenting itself when it lands on a room and saving the room name
 * for persistence. InitPersistent must run before Action or the room methods, since it caches the
 * rigidbody, renderers, room and dimension.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(PersistentRigidbody))]
public class Punchable : PlayerInteraction, IPersistent
{
	private Rigidbody rb;
	public float forceMultiplier;
	public float minTorque = -100f, maxTorque = 100f;

	/// <summary>
	/// Static, so the 0.5 s cooldown is shared by every Punchable: one punch anywhere blocks all of
	/// them until it expires.
	/// </summary>
	private static float punchTimer = 0f;
	private static float punchRate = 0.5f;

	private Room parentRoom;
	private DimensionManager.Dimension parentDimension;
	private Renderer[] renderers;

	/// <summary>
	/// Built in InitPersistent as the transform name followed by the PersistentRigidbody id.
	/// </summary>
	private string saveId; //saveId is id + instanceid of object
	private PersistentRigidbody persistentRb;

	public string GetUniqueID()
	{
		return saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> r = new Dictionary<string, string>();

		// Only the room name is saved; an object with no room saves an empty name.
		SaveManager.SavePersistentString("room", GetParentRoomName(), ref r);
		return r;
	}

	public void Load(Dictionary<string, string> data)
	{
		string roomName = SaveManager.LoadPersistentString("room", ref data);
		// A name that matches no room is ignored by SetParentRoom, which returns early on null.
		SetParentRoom(RoomManager.instance.GetRoomByName(roomName));
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		persistentRb = this.GetComponent<PersistentRigidbody>();
			
		if(persistentRb == null)
		{
			Debug.LogError("No persistent rb in " + gameObject.name, gameObject);
			// Without a PersistentRigidbody the component disables itself and never registers with
			// the SaveManager.
			this.enabled = false;
			return;
		}

		saveId = transform.name + persistentRb.id.ToString();
		
		renderers = transform.GetComponentsInChildren<MeshRenderer>(true);
		parentRoom = Utils.GetParentRoomForObject(gameObject);
		parentDimension = Utils.GetParentDimensionForObject(gameObject);
		rb = GetComponent<Rigidbody>();

		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	public override void Awake ()
	{
		base.Awake();
	}

	protected override void Update()
	{
		base.Update();

		if(!Application.isPlaying)
			return;

		// Swaps both icons each frame, because whether this counts as a punch or a kick depends on
		// height relative to the player.
		if(Player.instance != null && IsPlayerTargeting())
		{
			if(transform.position.y > Player.instance.transform.position.y)
			{
				targetIcon = Crosshair.HandIconType.punch;
				useIcon = Crosshair.HandIconType.punch;
			}
			else
			{
				targetIcon = Crosshair.HandIconType.kick;
				useIcon = Crosshair.HandIconType.kick;
			}
		}
	}

	public override void Action ()
	{
		//get punched lolol
		if(Time.time < punchTimer)
			return;

		punchTimer = Time.time + punchRate;

		RaycastHit hit;

        // Casts 10 units from the camera along the look direction, ignoring player layers, to find
        // the point the force is applied at. With no hit, only the base sound and callbacks run.
        if (Physics.Raycast(Player.instance.GetCameraPos(), Player.instance.GetLookDir(), out hit, 10f, Player.GetNonPlayerLayerMask()))
        {
			if(transform.position.y > Player.instance.transform.position.y)
			{
				Vector3 moveTo = Player.instance.GetLookDir();
				moveTo = moveTo * forceMultiplier;
				rb.AddForceAtPosition(moveTo, hit.point);

				//add some upward force
				rb.AddForce(Vector3.up * forceMultiplier * 0.2f);
			}
			else
			{
				Vector3 moveTo = Player.instance.transform.forward;
				moveTo = moveTo * forceMultiplier;
				rb.AddForceAtPosition(moveTo, hit.point);

				//kick higher than a punch
				rb.AddForce(Vector3.up * forceMultiplier * 0.4f);
			}

			Vector3 torque = new Vector3(RandomTorque(), RandomTorque(), RandomTorque()); //little bit of torque
			rb.AddTorque(torque);
		}

		// Callbacks still fire after a push, but not while the cooldown blocks the punch.
		base.Action();
	}

	private float RandomTorque()
	{
		return Random.Range(minTorque, maxTorque);
	}

	void OnCollisionEnter(Collision collision)
	{
		//check for exiting room first
		if(Utils.GetComponentFromParent<RoomPortal>(collision.transform) != null)
			return;

		Room newRoom = Utils.GetComponentFromParent<Room>(collision.transform);

        //if we collide with another room/object in the room, update visibilities
		if(newRoom != null)
		{
			SetParentRoom(newRoom);
		}
	}

	/// <summary>
	/// also
	/// - makes object a child of room automatically
	/// </summary>
	public void SetParentRoom(Room room, bool makeParentChildConnection = true)
	{
		if(room == null)
		{
			return;
		}

		// Parents under the room's root item for this object's dimension, falling back to the room
		// itself when there is none.
		if(makeParentChildConnection)
		{
			if(parentDimension == DimensionManager.Dimension.UNDEFINED)
			{
				transform.parent = room.transform;
			}
			else
			{
				DimensionItem dItem = room.GetRootDimensionItem(parentDimension);
				
				if(dItem != null)
				{
					transform.parent = dItem.transform;
				}
				else
				{
					transform.parent = room.transform;
				}
			}
		}

		// Connects to the new room only when the room changes, so repeated collisions don't
		// reconnect.
		if(parentRoom != room)
			OverrideParentRoom(room);

		UpdateRenderers();
	}

	public void UpdateRenderers()
	{
		// Only renderers[0] is checked: if it is off, all of them are enabled while the room is
		// active.
		if(parentRoom != null && parentRoom.IsActive() && renderers.Length > 0 && !renderers[0].enabled)
		{
			for(int i = 0; i < renderers.Length; ++i)
			{
				renderers[i].enabled = true;
			}
		} //don't bother with disabling the meshrenders at the moment - as they should always be enabled to prevent snapping.
	}
	
	public void ClearParentRoom()
	{
		if(parentRoom != null)
		{
			// Tells the old room to drop this object before the reference is cleared.
			parentRoom.DisconnectObject(gameObject, this);
		}
		parentRoom = null;
	}
	
	private void OverrideParentRoom(Room newRoom)
	{
		ClearParentRoom();
		parentRoom = newRoom;
		
		if(parentRoom != null)
		{
			parentRoom.ConnectObject(gameObject, this);
		}
	}

	public Room GetParentRoom()
	{
		return parentRoom;
	}

	public string GetParentRoomName()
	{
		return (parentRoom != null ? parentRoom.name : string.Empty);
	}

	public void SetDimension(DimensionManager.Dimension dimension)
	{
		parentDimension = dimension;

		if(dimension == DimensionManager.Dimension.UNDEFINED)
		{
			if(parentRoom != null)
				transform.parent = parentRoom.transform;
		}
		else
		{
			if(parentRoom != null)
			{
				// Includes inactive children, and takes the first DimensionItem whose existsIn
				// matches.
				DimensionItem[] dimItems = parentRoom.GetComponentsInChildren<DimensionItem>(true);

				foreach(DimensionItem di in dimItems)
				{
					if(di.existsIn == parentDimension)
					{
						transform.parent = di.transform;
						return;
					}
				}

				transform.parent = parentRoom.transform;
			}
		}
	}
	
	public DimensionManager.Dimension GetDimension()
	{
		return parentDimension;
	}

	public void FindParentRoom()
	{
		parentRoom = Utils.GetParentRoomForObject(gameObject);
	}

	public void FindParentDimension()
	{
		parentDimension = Utils.GetParentDimensionForObject(gameObject);
	}

	public bool CollidersEnabled()
	{
		// True when any collider is enabled; false when the array is null or empty.
		bool collidersOn = false;
		
		if(colliders != null)
		{
			foreach(Collider c in colliders)
				collidersOn = collidersOn || c.enabled;
		}
		return collidersOn;
	}

	public void EnableColliders(bool enabled)
	{
		if(colliders != null)
		{
			foreach(Collider c in colliders)
				c.enabled = enabled;
		}
	}
}
