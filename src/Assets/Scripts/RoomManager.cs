/*
 * Keeps the scene-wide registry of Room components, teleports the player between them, and toggles
 * shared scenery from per-frame flags. Rooms report their needs through AddFlags, which ORs them
 * into frameFlags. Update compares that value with the previous frame's, switches the skylight,
 * terrain and volume fog only for bits that changed, then clears frameFlags so the next frame
 * starts from None. Debug Alt+number keys call TeleportToRoom by room GameObject name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomManager : MonoBehaviour {
	public static RoomManager instance;

	private List<Room> roomList = new List<Room>();
	
	private Room.StateFlags prevFlags;
	public Room.StateFlags frameFlags;

	public GameObject skylight;
	public GameObject terrain;
	
	bool inited;

	public int GetRoomCount() {
		return roomList.Count;
	}

	void Awake () {
		// A second RoomManager logs an error and leaves the first one as the instance.
		if (instance != null) {
			Debug.LogError("Multiple instances of RoomManager");
			return;
		}

		instance = this;
		prevFlags = Room.StateFlags.None;
	}
	
	IEnumerator Start() {
		DebugInputManager.RequestKeyCode(KeyCode.Alpha1, this, KeyCode.LeftAlt, "Warp to Outdoor");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha2, this, KeyCode.LeftAlt, "Warp to Airlock Dressing Room");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha3, this, KeyCode.LeftAlt, "Warp to Hub/Hydroponics");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha4, this, KeyCode.LeftAlt, "Warp to Living Space");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha5, this, KeyCode.LeftAlt, "Warp to Lab");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha6, this, KeyCode.LeftAlt, "Warp to Storage");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha7, this, KeyCode.LeftAlt, "Warp to Elevator Shaft");
		DebugInputManager.RequestKeyCode(KeyCode.Alpha8, this, KeyCode.LeftAlt, "Warp to Reactor");

		RenderAllMaterials();
		
		yield return null; // Wait a frame so all roomportals can be properly initialized

		yield return null;
	}

	/// <summary>
	/// Draws the scene once from high above through an offscreen camera so the materials it sees
	/// are prepared early, and logs the real time this took.
	/// </summary>
	void RenderAllMaterials() {
		float startTime = Time.realtimeSinceStartup;
		
		// A 32x32 target keeps the render cheap. The camera sits 100 units up looking straight
		// down, sees up to 10000 units and skips occlusion culling so nothing in view is left out.
		RenderTexture rt = new RenderTexture(32, 32, 24);
		GameObject go = new GameObject("temp camera");
		go.hideFlags = HideFlags.HideAndDontSave;
		go.transform.position = Vector3.up * 100;
		go.transform.forward = Vector3.down;
		Camera c = go.AddComponent<Camera>();
		c.farClipPlane = 10000;
		c.useOcclusionCulling = false;
		c.targetTexture = rt;
		// Disabled so it draws only on the explicit Render call below, not every frame.
		c.enabled = false;
		c.Render();
		
		float endTime = Time.realtimeSinceStartup;
		
		Debug.Log("Warmed all the materials in " + (endTime-startTime) + " seconds.");
	}
	
	public void ActivateRoomByName(string name) {
		// Activates every room with that name, whereas GetRoomByName returns only the first match.
		for (int i = 0 ; i < roomList.Count ; i++) {
			if (roomList[i].name == name) {
				roomList[i].Activate(true);
			}
		}
	}
	
	public void DeactivaAllRooms() {
		foreach (Room room in roomList) {
			room.Activate(false);
		}
	}

	public void AddRoom(Room room) {
		roomList.Add(room);
	}

	public void RemoveRoom(Room room) {
		roomList.Remove(room);
	}

	public void DeactivateAllOtherRooms(Room room) {
		foreach (Room other in roomList) {
			if (other != room) {
				other.Activate (false);
			}
		}
	}
	
	public void AddFlags(Room.StateFlags flags) {
		frameFlags |= flags;
	}

	public void TeleportToRoom(string room) {
		Room actualRoom = GetRoomByName(room);
		if (actualRoom == null) {
			Debug.LogError("Couldn't teleport to room " + room + ". Room not found.");
			return;
		}
		
		TeleportToRoom(actualRoom);
	}

	public void TeleportToRoom(Room room) {
		Debug.Log("TeleportToRoom(" + room + ")");
		
		// Every room, including the target, is deactivated first, which leaves only the
		// destination active.
		DeactivaAllRooms();
		room.Activate(true);

		Vector3 pos = room.GetSpawnPoint();
		RaycastHit hit;
		// Looks for the floor under the spawn point, starting 0.1 above it so a point lying on the
		// floor still gets a hit.
		if (Physics.Raycast(pos + Vector3.up * 0.1f, Vector3.down, out hit)) {
			// restore is true when the camera rig was already attached; otherwise the rig is
			// attached only for the move and detached again afterwards.
			bool restore = true;
			if (!Player.instance.GetFirstPersonCharacter().rigAttached) {
				Player.instance.GetFirstPersonCharacter().AttachCameraRig(true);
				restore = false;
			}
			
			// The player is placed 1 unit above the floor, or 0.5 with the screen camera.
			if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
				Player.instance.transform.position = hit.point + Vector3.up * 1;
			} else {
				Player.instance.transform.position = hit.point + Vector3.up * 0.5f;
			}
			
			if(!restore)
				Player.instance.GetFirstPersonCharacter().DetachCameraRig();
		} else {
			Debug.Log("Room teleport ray didn't hit anything.");
			Player.instance.transform.position = pos;
		}
		
		Player.instance.SetVelocity(Vector3.zero);
		Player.instance.SetCurrentRoom(room);

		// Rooms without Earth atmosphere turn the visor on and switch to Titan gravity.
		Singleton<Helmet>.instance.SetVisorOn(!room.earthAtmosphere, true);
		Gravity.SetMode(room.earthAtmosphere? Gravity.Mode.EARTH : Gravity.Mode.TITAN, false);
	}
	
	void Update() {
		// Because this is an else-if chain, only the first matching key pressed in a frame is
		// handled.
		if (DebugInputManager.GetKeyDown(KeyCode.Alpha1, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Outdoor");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha2, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Airlock Dressing Room");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha3, this, KeyCode.LeftAlt)) {
			TeleportToRoom("HubHydroponics");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha4, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Living Space");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha5, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Lab");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha6, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Storage");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha7, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Elevator Shaft");
		} else if (DebugInputManager.GetKeyDown(KeyCode.Alpha8, this, KeyCode.LeftAlt)) {
			TeleportToRoom("Reactor");
		}
		
		//decide which room objects get activated or deactivated.

		if (prevFlags != frameFlags || !inited) {
			Room.StateFlags f1 = frameFlags;
			Room.StateFlags f2 = prevFlags;
			
			// !inited forces all three items to be applied on the first Update, even when no bit
			// differs from None.
			if (!Same(f1, f2, Room.StateFlags.Skylight) || !inited) {
				if(skylight != null) {
					skylight.SetActive(Flag (f1, Room.StateFlags.Skylight));
				}
			}
			
			if (!Same(f1, f2, Room.StateFlags.Terrain) || !inited) {
				if(terrain != null) {
					bool visited = Flag (f1, Room.StateFlags.Terrain);
					terrain.SetActive(visited);
					// The terrain's collider is switched along with it, so the terrain needs a
					// Collider component.
					terrain.GetComponent<Collider>().enabled = visited;
				}
			}
			
			if (!Same(f1, f2, Room.StateFlags.VolumeFog) || !inited) {
				if(Player.instance != null) {
					List<VolumeFog> volumeFogs = Player.instance.cameraEffects.volumeFog;
					if (volumeFogs != null) {
						for (int i = 0; i < volumeFogs.Count; i++) {
							VolumeFog fog = volumeFogs[i];
							if (fog != null) {
								fog.enabled = Flag (f1, Room.StateFlags.VolumeFog);
							}
						}
					}
				}
			}
			
			prevFlags = frameFlags;
			
			inited = true;
		}

		// Cleared after use, so a flag stays on only while some room adds it again before the next
		// Update.
		frameFlags = Room.StateFlags.None;
	}
	
	bool Same(Room.StateFlags f1, Room.StateFlags f2, Room.StateFlags flag) {
		return (f1 & flag) == (f2 & flag);
	}

	bool Flag(Room.StateFlags f1, Room.StateFlags flag) {
		return (f1 & flag) != 0;
	}

	public Room GetRoomByName(string name) {
		for (int i = 0 ; i < roomList.Count ; i++) {
			if (roomList[i].name.Equals(name)) {
				return roomList[i];
			}
		}
		
		return null;
	}
	
	public Room GetRoomForObject(GameObject go) {
		// Searches the object and its parents, so any child of a room resolves to that room.
		return go.GetComponentInParent<Room>();
	}

	public Room[] GetAllRooms() {
		// Returns a copy; changing the array does not change the registry.
		return roomList.ToArray();
	}
}
