/*
 * Runs the in-world inventory, which holds picked-up quest items in groups, hides them while
 * stashed and lays them out on a slot grid when opened. StashItem starts either an item's own
 * InventoryStashAnimation or the built-in flip, wait and move timeline, and Update drives it frame
 * by frame until the item is deactivated. Show and Hide toggle the grid, and Update closes it when
 * the player turns away. UseItem and ItemNeeded take items back out. InventoryTapeMark shows a
 * marker on a tape's slot until that tape is used. Both classes save through SaveManager as
 * IPersistent objects keyed by GetUniqueID.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public abstract class InventoryStashAnimation : MonoBehaviour
{
	/// <summary>
	/// When this returns false, only an item's first stash uses the component; later stashes fall
	/// back to Inventory's built-in timeline.
	/// </summary>
	public abstract bool IsPlayedEveryTime ();
	public abstract void StartAnimation (Vector3 startPos, Vector3 endPos);
	public abstract bool IsDone ();
	public abstract void UpdateAnimation (float delta);
}

[RequireComponent (typeof (InventorySlot))]
public class InventoryTapeMark : MonoBehaviour, IPersistent
{
	/// <summary>
	/// Every initialised mark registers here and nothing in this file removes it, so the list spans
	/// every tape slot created so far.
	/// </summary>
	public static List <InventoryTapeMark> marks = new List <InventoryTapeMark> ();
	QuestItem.ID tapeID;
	GameObject mark;
	bool isListened;
	bool isInInventory;
	/// <summary>
	/// Local offset from the slot, applied after parenting so the marker sits at the same spot
	/// whatever the slot's world transform.
	/// </summary>
	Vector3 offSet = new Vector3 (0.08f, 0.022f, -0.12f);

	public QuestItem.ID GetID ()
	{
		return tapeID;
	}

	/// <summary>
	/// Needs the sibling InventorySlot (required by the attribute) to already carry its questItem,
	/// because that becomes the tape ID matched in SetMark callers.
	/// </summary>
	public void InitPersistent ()
	{
		tapeID = GetComponent <InventorySlot> ().questItem;
		mark = GameObject.Instantiate (Resources.Load ("Prefabs/UIMark"), transform.position, transform.rotation) as GameObject;
		mark.transform.parent = transform;
		mark.transform.localPosition = offSet;
		marks.Add (this);
		UpdateState ();
		if (SaveManager.instance != null) {
			SaveManager.instance.AddPersistentObject (this);
		}
	}

	public void SetMark (QuestItem qi)
	{
		isInInventory = true;
		isListened = qi.used;
		UpdateState ();
	}

	public void RemoveFromInventory ()
	{
		isInInventory = false;
		UpdateState ();
	}

	/// <summary>
	/// The marker is visible only while the tape is in the inventory and not yet used; a tape
	/// removed from the inventory always hides it.
	/// </summary>
	void UpdateState ()
	{
		if (mark != null) {
			if (isInInventory) {
				mark.SetActive (!isListened);
			} else {
				mark.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Built from the object's name, so two tape slots with the same name would share one save
	/// entry.
	/// </summary>
	public string GetUniqueID ()
	{
		return "TapeMark" + transform.name;
	}

	public Dictionary <string, string> GetSaveData ()
	{
		Dictionary <string, string> data = new Dictionary <string, string> ();
		SaveManager.SavePersistentBool (isListened, "isListened", ref data);
		SaveManager.SavePersistentBool (isInInventory, "isInInventory", ref data);
		return data;
	}

	public void Load (Dictionary <string, string> data)
	{
		isListened = SaveManager.LoadPersistentBool ("isListened", ref data);
		isInInventory = SaveManager.LoadPersistentBool ("isInInventory", ref data);
		UpdateState ();
	}


	public MonoBehaviour GetMonoBehaviour ()
	{
		return this;
	}
}

public class Inventory : Singleton <Inventory>, IPersistent
{
	public class InventoryGroup
	{
		public QuestItem.InventoryGroupId id;
		public List <QuestItem> items;

		public InventoryGroup (QuestItem.InventoryGroupId id)
		{
			this.id = id;
			this.items = new List <QuestItem> ();
		}
	}

	bool showing;
	bool usingItem;
	bool stashing = false;
	InventoryStashAnimation stashAnimator;
	QuestItem stashedItem;
	float stashTimer = 0f;
	const float STASH_FLIP_TIME = 0.3f;
	const float STASH_WAIT_TIME = 0.4f;
	const float STASH_MOVE_TIME = 0.35f;
	Vector3 stashStartPos = Vector3.zero;

	public Text coinAmount;

	/// <summary>
	/// Player's facing when the inventory opened; Update hides the inventory once the player turns
	/// more than 90 degrees from it.
	/// </summary>
	Vector3 inventoryForward = Vector3.one;

	InventorySlot [] slots;
	List <InventoryTapeMark> tapeMarks;
	public QuestItem.ID [] coinIDs; 

	public PlayerInteraction menuButton;

	public List <InventoryGroup> groups = new List <InventoryGroup> ();
	public GameObject rootObject;
	public GameObject grid;
	public GameObject resetRiftButton;
	public GameObject pauseButton;

	public bool inventoryEnabled = true;

	public bool showTutorial = true;
	bool tutorialShown = false;
	

	/// <summary>
	/// Only registers with SaveManager when one exists; OnDestroy unregisters through the static
	/// call regardless.
	/// </summary>
	public void InitPersistent ()
	{
		if (SaveManager.instance != null) {
			SaveManager.instance.AddPersistentObject (this);
		}
	}

	/// <summary>
	/// Slots are gathered once here, so slots added to the grid later are never filled by Show.
	/// </summary>
	void Start ()
	{
		if (rootObject == null) {
			Debug.LogError ("Inventory root object not defined! Inventory disabled.");
			Destroy (this);
		}

		slots = grid.GetComponentsInChildren <InventorySlot> ();
		grid.SetActive (false);
		tutorialShown = !showTutorial;

		tapeMarks = new List <InventoryTapeMark> ();
		tapeMarks = Utils.GetAllComponentsFromHierarchy <InventoryTapeMark> (transform);

		// Wires the first callback of the menu button to the main menu object, when both are
		// present.
		if (MainMenu.instance != null && menuButton != null) {
			menuButton.callbacks [0] = MainMenu.instance.gameObject;
		}
	}

	void OnDestroy ()
	{
		SaveManager.RemovePersistentObject (this);
	}

	/// <summary>
	/// Opens only in the "Main" scene and never during a stash or rift transition; a carried object
	/// is dropped first, or opening aborts if anything held cannot be thrown.
	/// </summary>
	public void Show ()
	{
		// only show the UI if the player is moving around in the "Main" scene
		if (!stashing && !Player.instance.IsRiftTransitioning ()) {
			Scene scene = SceneManager.GetActiveScene ();
			if (scene.name != "Main") {
				return;
			}
		} else {
			return;
		}


		if (Player.instance.IsCarryingObject ()) {
			Collectable[] collectables;
			int i;

			if ((Player.instance.GetHandControlMode () == FirstPersonCharacter.HandControlMode.none)) {
				if (Player.instance.GetCarriedCollectable ().throwable == false) { // don't throw unthrowables
					return;
				}
			} else {
				// for each collectable in each hand that's being held...
				collectables = Player.instance.GetCarriedCollectables ();
				for (i = 0; i < collectables.Length; i++) {
					if (collectables [i] != null && collectables [i].throwable == false) {
						return;
					}
				}
			}
			Player.instance.DropObject (0);
		}

		showing = true;
		Player.instance.SetMovement (false);
		rootObject.transform.localRotation = Quaternion.identity;
		// Example: standing with the screen camera gives (0, 0.5, 0.4); crouching with another
		// camera mode gives (0, -0.05, 0.4).
		Vector3 position = Vector3.up * (!Player.instance.IsCrouching () ? 0.5f : 0.25f) + Vector3.forward * 0.4f;
		if (Player.instance.GetCameraMode () != Player.CameraMode.SCREEN_CAMERA) {
			position += Vector3.down * 0.3f;
		}

		grid.SetActive (true);
		// Pushes the grid 0.07 further forward than the item position, e.g. z 0.47 for the example
		// above.
		grid.transform.localPosition = position + Vector3.forward * 0.5f * 0.14f;
		grid.transform.localEulerAngles = Vector3.up * 180f;

		// Detaches the inventory from the player so it stays put in the world while open; Hide
		// re-parents it.
		Utils.SetParent (transform, null, false, false, false);
		resetRiftButton.SetActive (Player.instance.GetCameraMode () == Player.CameraMode.OCULUS_RIFT);
		pauseButton.SetActive (Player.instance.GetHandControlMode () != FirstPersonCharacter.HandControlMode.none);

		int numCoins = 0;
		int slotIdx;
		for (int groupIdx = 0; groupIdx < groups.Count; groupIdx += 1) {
			for (int itemIdx = 0; itemIdx < groups [groupIdx].items.Count; itemIdx += 1) {
				QuestItem qi = groups [groupIdx].items [itemIdx];
				
				qi.gameObject.SetActive (true);
				qi.GetRigidBody ().detectCollisions = true;
				qi.EnableColliders (true);
				if (qi.localPosAnim != null) {
					qi.localPosAnim.StopAnimating ();
				}
				if (qi.localPosAnim != null) {
					qi.localPosAnim.enabled = false;
				}
				if (qi.stashAnimaion != null) {
					qi.stashAnimaion.enabled = false;
				}

				for (slotIdx = 0; slotIdx < slots.Length; slotIdx += 1) {
					if (slots [slotIdx].questItem == qi.questItemID) {
						slots [slotIdx].SetChild (qi);
						break;
					}

					qi.transform.localPosition = position;
					qi.transform.parent = rootObject.transform;
				
				}
				int coinIndex;
				// Every coin counts toward the label, but only the first coin stays visible; with
				// three coins, two are deactivated and the label reads "x3".
				for (coinIndex = 0; coinIndex < coinIDs.Length; coinIndex ++) {
					if (qi.questItemID == coinIDs [coinIndex]) {
						numCoins ++;
						if (numCoins > 1) {
							Debug.Log ("Coin at " + coinIndex + " making the coin inactive.", qi.gameObject);
							qi.gameObject.SetActive (false);
						}
					}
				}
				if (qi.gameObject.activeSelf) {
					AnimateLocalPosition animator = qi.localPosAnim;
					if (animator != null) {
						animator.from = qi.transform.localPosition;
						// A slow random bob: 5 to 7 mm downward, over a 4 to 4.5 second cycle,
						// starting at a random phase so items don't move in unison.
						animator.to = qi.transform.localPosition + Vector3.down * (0.005f + 0.002f * Random.value);
						animator.duration = 4f + Random.value * 0.5f;
						animator.StartAnimating ();
						animator.SetPhase (Random.value);
					}
				}
			}
		}
		coinAmount.text = numCoins <= 0 ? string.Empty : "x" + numCoins;
		inventoryForward = transform.forward;

		// In screen mode the body and head are turned to face the grid directly.
		if (Player.instance.GetCameraMode () == Player.CameraMode.SCREEN_CAMERA) {
			Player.instance.SetBodyDirection (-grid.transform.forward);
			Player.instance.SetHeadDirection (-grid.transform.forward);
		}
	}

	public bool IsShowing ()
	{
		return showing;
	}
	public bool IsStashing ()
	{
		return stashing;
	}

	public void PlayOpenInventorySound () {
	}
	public void PlayCloseInventorySound () {
	}
	
	/// <summary>
	/// Every stored item except the one in the player's hand is deactivated and returned to the
	/// root; the carried one only loses its bobbing animator so it follows the hand.
	/// </summary>
	public void Hide ()
	{
		Utils.SetParent (transform, Player.instance.transform, true, true, false);
		Player.instance.SetMovement (true);

		foreach (InventoryGroup ig in groups) {
			foreach (QuestItem qi in ig.items) {
				if (qi != Player.instance.GetCarriedQuestItem ()) {
					qi.transform.parent = rootObject.transform;
					qi.transform.localPosition = Vector3.zero;
					qi.gameObject.SetActive (false);
				} else {
					AnimateLocalPosition animator = qi.GetComponent <AnimateLocalPosition> ();
					if (animator != null) {
						Destroy (animator);
					}
				}
			}
		}
		

		grid.SetActive (false);
		showing = false;
	}

	/// <summary>
	/// Ignored while UseItem is running. The item is made kinematic and non-colliding so physics
	/// cannot disturb it during the animation.
	/// </summary>
	public void StashItem (QuestItem qi)
	{
		if (usingItem) {
			return;
		}
		stashing = true;

		qi.GetRigidBody ().detectCollisions = false;
		qi.GetRigidBody ().isKinematic = true;
		qi.EnableColliders (false);

		stashedItem = qi;		
		stashAnimator = qi.stashAnimaion;
		if (stashAnimator != null) {
			qi.stashAnimaion.enabled = true;
		}
		if (qi.localPosAnim != null) {
			qi.localPosAnim.enabled = true;
		}
		
		// The built-in timeline is used when there is no custom animation, or when the item was
		// stashed before and its animation plays only once. A first stash starts the timer at 0,
		// which includes the flip; later stashes start at 0.7 s and go straight to the move.
		if (stashAnimator == null || (!qi.notYetStashed && !stashAnimator.IsPlayedEveryTime ())) {
			stashAnimator = null;
			stashTimer = qi.notYetStashed ? 0 : STASH_FLIP_TIME + STASH_WAIT_TIME;
		}
		Debug.Log ("QI Parent: " + qi.transform.parent.name);
		qi.transform.parent = rootObject.transform;

		stashStartPos = qi.transform.localPosition;
		Debug.Log ("New Parent: " + qi.transform.parent.name);

		Debug.Log ("Stash anim: " + stashStartPos + " -> " + (Vector3.zero - Vector3.right * 0.05f));

		if (stashAnimator != null) {
			stashAnimator.StartAnimation (qi.transform.localPosition, Vector3.zero - Vector3.right * 0.05f);
		}
		Player.instance.PlayClothActionSound ();

		for (int i = 0; i < tapeMarks.Count; i ++) {
			if (tapeMarks [i].GetID () == qi.questItemID) {
				tapeMarks [i].SetMark (qi);
			}
		}

		// Raises the render queue to 3200 so the item draws after the default transparent queue,
		// keeping it visible in front while stashed.
		SetInventoryRenderQueue (qi.transform, 3200);
	}

	/// <summary>
	/// With hand controls the inventory is just opened for the player to choose. Otherwise the
	/// first stored item that matches any valid ID is reactivated, its render queue reset, and
	/// placed in the player's hand.
	/// </summary>
	public void ItemNeeded (QuestItem.ID[] validIDs)
	{
		if (groups.Count <= 0) {
			return;
		}
		if (Player.instance.GetHandControlMode () != FirstPersonCharacter.HandControlMode.none) {
			Show ();
			return;
		}
		foreach (InventoryGroup ig in groups) {
			foreach (QuestItem qi in ig.items) {
				foreach (QuestItem.ID id in validIDs) {
					if (qi.questItemID == id) {
						qi.gameObject.SetActive (true);
						// -1 makes each material use its shader's own render queue again.
						SetInventoryRenderQueue (qi.transform, -1);
						Player.instance.Pickup (qi);
						return;
					}
				}
			}
		}
	}

	public void AddItem (QuestItem questItem, bool fromLoad = false)
	{
		questItem.ClearParentRoom ();

		questItem.transform.parent = rootObject.transform;
		// Items tagged NO_GROUP skip the search and each get their own new group; grouped items
		// join the first group with the same ID.
		InventoryGroup newGroup = default (InventoryGroup);
		if (questItem.inventoryGroup != QuestItem.InventoryGroupId.NO_GROUP) {
			for (int i = 0; i < groups.Count; i ++) {
				if (groups [i].id == questItem.inventoryGroup) {
					newGroup = groups [i];
					break;
				}
			}
		}

		if (newGroup == null) {
			newGroup = new InventoryGroup (questItem.inventoryGroup);
			groups.Add (newGroup);
		}
		newGroup.items.Add (questItem);

		// Loading passes fromLoad so restoring a save never triggers another autosave.
		if (questItem.saveGameOnPickup && !fromLoad) {
			SaveManager.instance.AutoSave ();
		}
	}

	public bool HasItem (QuestItem.ID id)
	{
		// With the inventory disabled, the only item the player can have is the one currently
		// carried.
		if (!inventoryEnabled) {
			return Player.instance.IsCarryingQuestItem () && Player.instance.GetCarriedQuestItem ().questItemID == id; 
		}
		for (int g = 0; g < groups.Count; g ++) {
			InventoryGroup group = groups [g];
			for (int i = 0; i < group.items.Count; i ++) {
				QuestItem item = group.items [i];
				if (item.questItemID == id) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the size of the group that holds the first item with this ID, or 0 when no stored
	/// item has it.
	/// </summary>
	public int GetGroupSize (QuestItem.ID id)
	{
		foreach (InventoryGroup ig in groups) {
			foreach (QuestItem qi in ig.items) {
				if (qi.questItemID == id) {
					return ig.items.Count;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Takes the item out of play: it is dropped if carried, removed from its group, made
	/// kinematic, detached and moved to the InteractiveObject layer. A group left empty is removed
	/// so GetSaveData and Show skip it.
	/// </summary>
	public bool UseItem (QuestItem.ID id)
	{
		if (!inventoryEnabled) {
			if (HasItem (id)) {
				QuestItem qii = Player.instance.GetCarriedQuestItem ();
				Player.instance.DropObject (0);
				qii.GetComponent <Rigidbody> ().isKinematic = true;
				qii.gameObject.transform.parent = null;
				qii.enabled = false;
				qii.EnableColliders (false);
				qii.gameObject.SetActive (false);

				return true;
			}
			return false;
		}
		QuestItem qi = null;
		InventoryGroup igg = null;
		// A carried item is used only when no stored item has the ID; otherwise the search keeps
		// the last match across all groups.
		if (!HasItem (id) && Player.instance.IsCarryingQuestItem () && Player.instance.GetCarriedQuestItem (id) != null) {
			qi = Player.instance.GetCarriedQuestItem (id);
		} else {
			foreach (InventoryGroup ig in groups) {
				foreach (QuestItem itm in ig.items) {
					if (itm.questItemID == id) {
						igg = ig;
						qi = itm;
					}
				}
			}
		}
		if (qi != null) {
			for (int i = 0; i < tapeMarks.Count; i ++) {
				if (tapeMarks [i].GetID () == qi.questItemID) {
					tapeMarks [i].RemoveFromInventory ();
				}
			}
			// Set for the rest of this call so a StashItem triggered by the drop below is ignored.
			usingItem = true;
			if (qi == Player.instance.GetCarriedQuestItem ()) {
				Player.instance.DropObject (0);
			}
			if (igg != null) {
				igg.items.Remove (qi);
				if (igg.items.Count == 0) {
					groups.Remove (igg);
				}
			}
			qi.GetComponent <Rigidbody> ().isKinematic = true;
			qi.gameObject.transform.parent = null;
			qi.enabled = false;
			qi.EnableColliders (false);
			Utils.ChangeLayerForObjectAndChildren (qi.gameObject, "InteractiveObject");
			Debug.Log ("Used " + id);
			usingItem = false;
			return true;
		} else {
			Debug.Log ("Tried to use " + id + ", but player doesn't have the item.");
		}
		return false;
	}

	public bool IsUsingItem ()
	{
		return usingItem;
	}

	/// <summary>
	/// Built-in timeline: 0 to 0.3 s spins the item one full turn, 0.3 to 0.7 s waits and plays the
	/// cloth sound on the frame that crosses 0.7 s, 0.7 to 1.05 s moves it into the pocket, and the
	/// next frame finishes. A custom animator replaces all of this with its own update and IsDone
	/// check.
	/// </summary>
	void Update ()
	{
		if (stashing) {
			if (stashAnimator == null) {
				float animtime = STASH_FLIP_TIME + STASH_WAIT_TIME;

				if (stashTimer < STASH_FLIP_TIME) {
					// Each frame turns by its share of 360 degrees, so the turns add up to about
					// one full spin over 0.3 s.
					stashedItem.transform.Rotate (Vector3.up, Time.deltaTime / STASH_FLIP_TIME * 360f);
				} else if (stashTimer >= STASH_FLIP_TIME && stashTimer < animtime) {
					if (stashTimer + Time.deltaTime >= animtime) {
						Player.instance.PlayClothActionSound ();
					}
				} else if (stashTimer >= animtime && stashTimer < animtime + STASH_MOVE_TIME) {
					float t = (stashTimer - animtime) / STASH_MOVE_TIME;
					// The cubed t gives a slow start and fast finish, with a sideways offset that
					// grows to 0.05 on the local x axis; e.g. at 0.875 s, t is 0.5, so the item
					// has covered an eighth of the way and is 0.0125 to the side.
					stashedItem.transform.localPosition = Vector3.Lerp (stashStartPos, Vector3.zero, t * t * t) - Vector3.right * 0.05f * t * t;
				} else {
					// re-parent in case we grabbed it off a stash
					stashedItem.transform.parent = rootObject.transform;
					// Finish up stash animation
					stashedItem.transform.localPosition = Vector3.zero;
					stashedItem.gameObject.SetActive (false);
					stashedItem.notYetStashed = false;
					stashing = false;
					stashTimer = 0;
				}
				// The timer restarts at 0 on the finishing frame and is not advanced afterwards.
				if (stashing) {
					stashTimer += Time.deltaTime;
				}
			} else {
				
				stashAnimator.UpdateAnimation (Time.deltaTime);
				if (stashAnimator.IsDone ()) {
					stashing = false;
					// re-parent in case we grabbed it off a stash
					stashedItem.transform.parent = rootObject.transform;
					// Finish up stash animation
					stashedItem.transform.localPosition = Vector3.zero;
					stashedItem.gameObject.SetActive (false);
					stashedItem.notYetStashed = false;
				}
			}
		} else if (showing) {
			Vector3 toShow = Player.instance.transform.forward;
			if (Vector3.Angle (toShow, inventoryForward) > 90f) {
				Hide ();
			}
		}
	}

	public string GetUniqueID ()
	{
		return "Inventory";
	}

	/// <summary>
	/// Saves the stored items as a comma-separated list of numeric IDs, e.g. "3,7,12", plus the
	/// tutorial flag as "1" or "0".
	/// </summary>
	public Dictionary <string, string> GetSaveData ()
	{
		Dictionary <string, string> data = new Dictionary <string, string> ();
		string items = string.Empty;
		foreach (InventoryGroup group in groups) {
			foreach (QuestItem item in group.items) {
				if (items.Length > 0) {
					items += ",";
				}
				items += (int)item.questItemID;
			}
		}
		data ["items"] = items;
		data ["tutorial_shown"] = (tutorialShown) ? "1" : "0";
		return data;
	}

	/// <summary>
	/// Rebuilds the groups by matching every known QuestItem against the saved IDs. Matching items
	/// are stored hidden, marked as already stashed, and drawn on the inventory queue. An entry
	/// that does not parse is logged and skipped.
	/// </summary>
	public void Load (Dictionary <string, string> data)
	{
		groups.Clear ();
		if (data.ContainsKey ("items")) {
			string[] dataItems = data ["items"].Split (',');
			foreach (QuestItem qi in QuestItem.items) {
				foreach(string di in dataItems) {
					if (di.Length > 0) {
						try {
							QuestItem.ID id = (QuestItem.ID)int.Parse (di);
							if (qi.questItemID == id) {
								AddItem (qi, true);
								qi.transform.localPosition = Vector3.zero;
								qi.notYetStashed = false;
								qi.enabled = true;
								SetInventoryRenderQueue(qi.transform, 3200);
								qi.EnableRenderers(true);
								qi.gameObject.SetActive(false);
							}
						} catch {
							Debug.LogError ("Failed to parse quest item: '" + di + "'");
						}
					}
				}
			}
		}			

		tutorialShown = data.ContainsKey ("tutorial_shown") && data ["tutorial_shown"].Equals ("1");
	}

	/// <summary>
	/// Puts the hierarchy back on queue 2000, Unity's default opaque geometry queue.
	/// </summary>
	public void ResetRenderQueue(Transform t) {
		SetInventoryRenderQueue(t, 2000);
	}

	/// <summary>
	/// Applies the queue to every material of each MeshRenderer in the hierarchy; reading materials
	/// gives each renderer its own material instances.
	/// </summary>
	void SetInventoryRenderQueue(Transform t, int queue = 3200) {
		Utils.TraverseHierarchy(t, delegate(Transform v) {
			MeshRenderer mr = v.GetComponent<MeshRenderer>();
			if (mr != null && mr.material != null) {
				for (int i = 0; i < mr.materials.Length; i ++) {
					if (mr.materials[i] != null) {
						mr.materials[i].renderQueue = queue;
					}
				}
			}
		});
	}

	public MonoBehaviour GetMonoBehaviour() {
		return this;
	}
}
