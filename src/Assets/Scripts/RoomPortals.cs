/*
 * Joins a front and a back Room. An open portal activates both rooms, while a closed one
 * deactivates whichever side the tracked transform (the player by default) is not on, judged by a
 * side test or a collider raycast. The open state is mirrored to an OcclusionPortal and forwarded
 * to linked portals. The portal's own GameObject stays active only while at least one of its rooms
 * is. Under ExecuteInEditMode it starts open in the editor and closed in play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class RoomPortal : MonoBehaviour {

	[System.Serializable]
	public class DetectionMethod {
		public Collider collider;
		public bool inverse = false;
		public bool sideCheck = true; //ignores collider at will
	}
	
	public static Transform targetTransform;
	
	public List<RoomPortal> linkedRoomPortals;
	private List<string> linkedRoomPortalRooms = new List<string>();
	
	public Room front;
	public Room back;
	
	public DetectionMethod frontDetection = new DetectionMethod();
	public DetectionMethod backDetection = new DetectionMethod();
	
	public bool alwaysOpen = false;
	
	public BoxCollider boxCollider;

	private OcclusionPortal ocPortal;

	private bool _open = true;
	public bool open {
		get {
			return _open;
		}
	}

	/// <summary>
	/// Makes sure a BoxCollider exists, but keeps it as a disabled trigger.
	/// </summary>
	void Awake() {
		if (boxCollider == null)
		{
			boxCollider = gameObject.GetComponent<BoxCollider>();
			if (boxCollider == null) {
				boxCollider = gameObject.AddComponent<BoxCollider>();
			}
		}
		
		boxCollider.isTrigger = true;
		boxCollider.enabled = false;
	}

	IEnumerator Start () {
		if (Application.isPlaying) {
			if (front != null)
				front.ConnectPortal(this);
			if (back != null)
				back.ConnectPortal(this);
		}
		
		if (Application.isPlaying) {
			SetOpen(false);
		} else {
			SetOpen(true);
		}
		
		// Looked up after the first SetOpen, so that call leaves the occlusion portal alone; it is
		// then closed here explicitly.
		ocPortal = GetComponent<OcclusionPortal>();
		if (ocPortal != null) {
			ocPortal.open = false;
		}
		
		yield return null;

		// Waits a frame so the rooms have settled, then hides the portal if neither side is
		// active.
		bool active = (front != null) && front.IsActive() || (back != null) && back.IsActive();
		gameObject.SetActive(active);
	}
	
	void OnDestroy() {
		if (Application.isPlaying) {
			if (front != null)
				front.RemovePortal(this);
			if (back != null)
				back.RemovePortal(this);
		}
	}

	public bool IsOpen() {
		return open || alwaysOpen;
	}
	
	public void PrepareForOpening() {
		if (front != null && !front.IsActive())
			front.PrepareForActivation();
		if (back != null && !back.IsActive())
			back.PrepareForActivation();
	}

	public bool IsReady() {
		return (front == null || front.IsReady()) && (back == null || back.IsReady());
	}

	public void SetOpen(bool open = true) {
		_open = open;
		
		// The player's transform is picked up lazily and kept in a static field shared by all
		// portals.
		if (targetTransform == null && Player.instance != null) {
			targetTransform = Player.instance.transform;
		}
		
		if (IsOpen()) {
			if (back != null)
				back.Activate(true);
			if (front != null)
				front.Activate(true);
		} else if (targetTransform != null) {
			bool backActive = DetectRoomActivation(back, backDetection, targetTransform, false);
			bool frontActive = DetectRoomActivation(front, frontDetection, targetTransform, true);
			
			if (!backActive && back != null)
				back.Activate(false);
			if (!frontActive && front != null)
				front.Activate(false);
		}
		
		if (ocPortal != null) {
			// Follows the requested state, not alwaysOpen.
			ocPortal.open = open;
		}

		// linkedRoomPortals and linkedRoomPortalRooms are parallel lists filled by LinkRooms. When
		// closing, a linked portal is skipped if its recorded room is the player's current room.
		for (int i = 0 ; i < linkedRoomPortals.Count ; i++) {
			if(!open && Player.instance.GetCurrentRoom().name == linkedRoomPortalRooms[i]) {
				continue;
			}
			
			linkedRoomPortals[i].SetOpen(open);
		}
	}
	
	public void AnimateLights(bool opening, float duration = 0.5f) {
		if (targetTransform != null) {
			bool backActive = DetectRoomActivation(back, backDetection, targetTransform, false);
			bool frontActive = DetectRoomActivation(front, frontDetection, targetTransform, true);
			
			// The coroutines run on this portal, so they stop if its GameObject is deactivated.
			if (back != null && !backActive)
				StartCoroutine(back.AnimateLights(opening, duration));
			if (front != null  && !frontActive)
				StartCoroutine(front.AnimateLights(opening, duration));
		}
	}
	
	private bool DetectRoomActivation(Room room, DetectionMethod detection, Transform targetTransform, bool isFront) {
		bool result = false;
		
		// Side check: true when the target is in front of the portal, flipped for the back room.
		if (detection.sideCheck) {
			result = Utils.IsInFront(transform, targetTransform);
			
			if (!isFront) {
				result = !result;
			}
		} else if (detection.collider != null) {
			RaycastHit hit;
			// True when the ray from the target toward the collider's origin misses that collider,
			// as when the target is already inside it. With no side check and no collider, the
			// result stays false until inverse is applied.
			result = !detection.collider.Raycast(new Ray(targetTransform.position, (detection.collider.transform.position - targetTransform.position).normalized), out hit, Vector3.Distance(detection.collider.transform.position, targetTransform.position));
		}
		
		if (detection.inverse) {
			result = !result;
		}
		
		return result;
	}

	public void NotifyRoomStatusChange(Room room) {
		bool active = room.IsActive();
		
		// The portal stays active while either neighbor is active, whichever side reported the
		// change.
		if (room == front && back != null) {
			active |= back.IsActive();
		} else if (front != null) {
			active |= front.IsActive();
		}
		
		gameObject.SetActive(active);
	}
	
	public void LinkRooms(RoomPortal portal, string parentRoomName) {
		this.linkedRoomPortals.Add(portal);
		this.linkedRoomPortalRooms.Add(parentRoomName);
	}
}
