/*
 * Makes a scene object something the player can pick up, carry, drop and throw, and keeps its
 * physics, room membership, sounds and stats in step with that. Init runs once and is guarded by a
 * flag. It can be reached from InitAllCollectables, Awake or OnEnable, and it adds any missing
 * Rigidbody, RigidbodySleep and SecondaryUse components and caches renderers, room, dimension and
 * spawn position for later calls. Start then gives the object its ID and layer and applies any
 * start-time snapping or wall attachment. OnPickup and OnDrop switch LOD, textures and messages
 * and record stats. Collisions choose and rate-limit impact sounds and move the object into the
 * room it lands in.
 */
using UnityEngine;
using System.Collections.Generic;

public class Collectable : PlayerInteraction {
	private const string DEFAULT_PICKUP_SOUND = "plastic_pickup";
	private const string DEFAULT_COLLISION_SOUND = "plastic_collision";
	private const string DEFAULT_DROP_SOUND = "plastic_drop";
	private const string DEFAULT_THROW_SOUND = "throw_medium";
	public string pickupSound;
	public string collisionSound;
	public string heavyCollisionSound;
	public string dropSound;
	public string throwSound;
	public string extraThrowSound;
	public string putDownSound;
	public float heavyCollisionVelocityLimit = 1.0f;
	public float collisionSoundVelocityLimit = 0.5f;
	public float dropSoundVelocityLimit = 2.6f;
	public float collisionSoundVelocityToVolume = 0.15f;
	public float throwAngularVelocityMultiplier = 1.0f;
	/// <summary>
	/// Pairs one specific GameObject with the sound played when this collectable hits it. With
	/// addon set, the normal velocity-based sound still plays as well; without it, the pair's sound
	/// replaces it.
	/// </summary>
	[System.Serializable]
	public class ObjectSpecificCollisionSound {
		public GameObject gameobject;
		public string sound;
		public bool addon;
	}
	public ObjectSpecificCollisionSound[] objectSpecificCollisionSounds;
	/// <summary>
	/// Real-time stamp of the last impact sound. OnCollisionEnter stays silent until
	/// MIN_COLLISION_SOUND_INTERVAL seconds have passed since it.
	/// </summary>
	private float lastCollisionSoundTime;
	private const float MIN_COLLISION_SOUND_INTERVAL = 0.2f;
	public float carryDistance;
	
	public CollectableSnapPosition snapPosition;
	public CollectableSnapPosition startSnappedTo = null;
	public bool rotateOnPickup = true;
	public Vector3 pickupRotation = Vector3.zero;
	public Vector3 putDownRotation = Vector3.zero;
	public float pickupRotationRandomAmount = 0;
	public bool disablePutDownRotation;

	/// <summary>
	/// Set at the end of OnPickup and cleared at the start of OnDrop.
	/// </summary>
	private bool isPickedUp;
	public Hand inHand;

	/// <summary>
	/// Captured at the end of Init. Update teleports the object back here if it falls below y =
	/// -500.
	/// </summary>
	private Vector3 spawnPos;

	private Room parentRoom;
	private DimensionManager.Dimension parentDimension;
	private MeshRenderer[] renderers;
	private SkinnedMeshRenderer[] skinnedRenderers;

	public bool draggable;
	public GameObject onPickupMessageTarget;
	public string onPickupMessage;
	public GameObject onDropMessageTarget;
	public string onDropMessage;

	/// <summary>
	/// Zero or less means no precomputed value, so Init works it out from the colliders and logs a
	/// warning.
	/// </summary>
	public float boundingRadius = 0;

	/// <summary>
	/// True only when Start had to make up a "d"-prefixed ID at runtime.
	/// </summary>
	private bool dynamic = false;
	public string dynamicName;
	
	/// <summary>
	/// Hooks that let other components add or read their own key/value pairs for this collectable.
	/// </summary>
	public delegate void CustomLoadData(Dictionary<string, string> dict);
	public delegate Dictionary<string, string> CustomSaveData();
	public CustomSaveData CustomSaveDataCallback;
	public CustomLoadData CustomLoadDataCallback;
	
	[SerializeField]
	public string collectableId;

	/// <summary>
	/// Process-wide registry of every initialized collectable. Awake consults it to tell objects
	/// created later at runtime apart from those found by InitAllCollectables, and OnDestroy
	/// removes entries.
	/// </summary>
	static public HashSet<Collectable> allCollectables = new HashSet<Collectable>();

	public float draggableHeight = 0.1f;
	public bool attachesToVerticalSurfaces = false;
	public float verticalSurfaceAttachDistance = 0.01f;
	public Vector3 verticalSurfaceAttachForward = Vector3.forward;
	public float verticalSurfaceAnglesAroundForward = 180;
	public float verticalSurfaceMaxRandomAngles = 0;
	
	public Transform attachToAtStart = null;

	private Material blackBackfaceMaterial;

	private SecondaryUse secondaryUse;
	private Rigidbody rb;

	/// <summary>
	/// Optional LOD component found on this object or a child. Its maxLod is cached in
	/// progressiveMaxLod so it can be restored after pickup forces it to 0.
	/// </summary>
	private MantisLODEditor.ProgressiveMeshRuntime progressiveMeshRuntime;
	public bool m_storyItem = false;
	[HideInInspector]
	public bool isRiftItem;
	private int progressiveMaxLod;
	public bool throwable = true;
	public bool droppable = true;
	/// <summary>
	/// NONE means the type has not been worked out yet. Init fills it in through GetItemType.
	/// </summary>
	protected ITEMTYPE itemType = ITEMTYPE.NONE;
	public float lastPushTime = 0;
	/// <summary>
	/// One-shot flag: the next collision plays the put-down sound instead of an impact sound, then
	/// clears the flag.
	/// </summary>
	public bool playPutdownOnNextCollision = false;
	public bool isUsedInGame = true;
	public bool renderBackfaces = true;
	/// <summary>
	/// Guards Init so the several entry points that call it run its setup only once.
	/// </summary>
	private bool isInited;
	public COLLECTABLETYPE collectableType;
	public bool ignoreSave;
	public bool isBookToBeBurnt;
	public bool isFlower;

	/// <summary>
	/// The story flag wins over a QuestItem component, so an object that has both reports STORY.
	/// </summary>
	private ITEMTYPE GetItemType() {
		if (m_storyItem) {
			return ITEMTYPE.STORY;
		}
		QuestItem t = GetComponent<QuestItem>();
		if( t != null ) {
			return ITEMTYPE.QUEST;
		}
		return ITEMTYPE.NONE;
	}

	/// <summary>
	/// Initializes every collectable under the RoomManager, inactive ones included, and registers
	/// each in allCollectables. Awake relies on that registry to avoid logging these as new.
	/// </summary>
	public static void InitAllCollectables() {
		Collectable[] collectables = FindObjectOfType<RoomManager>().GetComponentsInChildren<Collectable>(true);
		foreach (Collectable c in collectables) {
			c.Init();
			Collectable.allCollectables.Add(c);
		}
	}

	/// <summary>
	/// Only objects that are not yet in the registry reach Init here; those gathered by
	/// InitAllCollectables are skipped.
	/// </summary>
	override public void Awake() {
		base.Awake();

		if (Application.isPlaying) {
			// For collectables that are dynamically created after the initial init travel
			if (!Collectable.allCollectables.Contains(this)) {
				// In this case the object is initialized and registered straight away instead of
				// waiting for OnEnable.
				Debug.Log("New collectable created: " + transform.name, gameObject);
				Init();
				Collectable.allCollectables.Add(this);
			}
		}
	}

	/// <summary>
	/// Init is still called after the object deactivates itself, so hidden or unused collectables
	/// keep valid cached state.
	/// </summary>
	void OnEnable() {
		// Objects that are children of the room need to be enabled (not in a deactivated state) for the start() method to run.
		// This ensures all collectables are always initialized before being disabledÂ´(like if they are part of an overlay thats hidden in the beginning)
		if( !isUsedInGame ) {
			gameObject.SetActive(false);
		}
		Init();
	}

	/// <summary>
	/// Order matters here. The Rigidbody and SecondaryUse must exist before anything uses rb or
	/// secondaryUse, and spawnPos is read last, from wherever the object sits at first init.
	/// </summary>
	void Init() {
		if (isInited) {
			return;
		}
		isInited = true;
		rb = GetComponent<Rigidbody>();
		if (rb == null) {
			rb = gameObject.AddComponent<Rigidbody>();
		}
		rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		// Highlight helpers are only added in play mode and only for story or quest items. They go
		// on every MeshFilter in the hierarchy, inactive ones included.
		if( Application.isPlaying ) {
			if (itemType == ITEMTYPE.NONE) {
				itemType = GetItemType();
			}
			if (itemType != ITEMTYPE.NONE) {
				MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>(true);
				for (int i = 0; i < meshFilters.Length; ++i) {
					NotifyHighlight nh = meshFilters[i].gameObject.AddComponent<NotifyHighlight>();
					nh.itemType = itemType;
					nh.meshFilter = meshFilters[i];
				}
			}
			
		}
		
		if( GetComponent<RigidbodySleep>() == null) {
			gameObject.AddComponent<RigidbodySleep>();
		}
		parentRoom = Utils.GetParentRoomForObject(gameObject);
		parentDimension = Utils.GetParentDimensionForObject(gameObject);
		
		// Runs after the room lookup and before the renderer caches, using whatever colliders the
		// base class holds.
		UpdateBoundingRadius();
		renderers = transform.GetComponentsInChildren<MeshRenderer>(true);
		skinnedRenderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		// Later calls index renderers and skinnedRenderers directly, so both arrays are kept even
		// when empty.
		if (renderers.Length == 0 && skinnedRenderers.Length == 0) {
			Debug.LogWarning("Collectable " + Utils.GetFullPathToObject(gameObject) + " has no renderers?");
		}
		if( GetComponent<SecondaryUse>() == null ) {
			gameObject.AddComponent<SecondaryUse>();
		}
		secondaryUse = GetComponent<SecondaryUse>();
		
		if (GetComponent<MantisLODEditor.ProgressiveMeshRuntime>() != null) {
			progressiveMeshRuntime = GetComponent<MantisLODEditor.ProgressiveMeshRuntime>();
		}
		else if (GetComponentInChildren<MantisLODEditor.ProgressiveMeshRuntime>() != null) {
			progressiveMeshRuntime = GetComponentInChildren<MantisLODEditor.ProgressiveMeshRuntime>();
		}
		if (progressiveMeshRuntime != null) {
			progressiveMaxLod = progressiveMeshRuntime.maxLod;
		}

		spawnPos = transform.position;
	}

	public bool IsDynamic() {
		return dynamic;
	}

	/// <summary>
	/// Unless the inspector sets override icons, the crosshair shows an open hand on target and a
	/// closed hand while in use.
	/// </summary>
	public override void InitializeIcons() {
		if (overrideTargetIcon != Crosshair.HandIconType.none) {
			targetIcon = overrideTargetIcon;
		} else {
			targetIcon = Crosshair.HandIconType.handOpen;
		}

		if (overrideUseIcon != Crosshair.HandIconType.none) {
			useIcon = overrideUseIcon;
		} else {
			useIcon = Crosshair.HandIconType.handClosed;
		}
	}

	protected override void Start() {
		base.Start();
		
		// In the editor an empty ID becomes the "NO_ID" marker so it can be spotted. At runtime
		// that marker only triggers a warning in the main scene.
		if (!Application.isPlaying) {
			if (collectableId == null || collectableId.Length == 0) {
				collectableId = "NO_ID";
			}
		}
		
		// An empty ID at runtime marks the object as spawned dynamically. It gets "d" plus the
		// static counter, so the first such object becomes "d1" and the next "d2".
		if (Application.isPlaying && collectableId != null && collectableId.Equals("NO_ID") && Utils.IsMainScene() ) {
			Debug.LogWarning("Collectable " + Utils.GetFullPathToObject(gameObject) + " is missing its ID. Run 'Update Collectable IDs' for the scene.");
			dynamic = false;
		}
		else if( (collectableId == null || collectableId.Length == 0) && Application.isPlaying ) {
			// First time collectable is used in the world
			collectableId = "d" + nextDynamicObjectId;
			++nextDynamicObjectId;
			dynamic = true;
		}
		else {
			dynamic = false;
		}
		
		// Wall attachment and start snapping need the Rigidbody and colliders from Init, which is
		// why they wait until Start.
		if( Application.isPlaying ) {
			if( attachesToVerticalSurfaces && attachToAtStart != null ) {
				AttachToVerticalSurface(attachToAtStart);
			}
			
			if( startSnappedTo != null ) {
				startSnappedTo.SnapObject(this, false);
			}
			
			// Objects on the "Default (No Sun)" layer keep their layer. Every other object,
			// together with each collider's GameObject, moves to "Collectable".
			if( gameObject.layer != LayerMask.NameToLayer("Default (No Sun)") ) {
				gameObject.layer = LayerMask.NameToLayer("Collectable");
				foreach(var collider in colliders) {
					collider.gameObject.layer = LayerMask.NameToLayer("Collectable");
				}
			}
		}
	}
	
	/// <summary>
	/// Removing the entry stops the static registry from holding destroyed objects.
	/// </summary>
	override protected void OnDestroy() {
		base.OnDestroy();
		Collectable.allCollectables.Remove(this);
	}

	public Rigidbody GetRigidBody() {
		return rb;
	}

	/// <summary>
	/// Call this after swapping or re-adding the Rigidbody so rb points at the current component.
	/// </summary>
	public void RigidbodyChanged() {
		rb = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// A null room is ignored. With a defined dimension the object goes under the room's root item
	/// for that dimension if the room has one, and under the room itself otherwise.
	/// </summary>
	public virtual void SetParentRoom(Room room, bool makeParentChildConnection = true) {
		if (room == null) {
			return;
		}
		if( makeParentChildConnection ) {
			if( parentDimension != DimensionManager.Dimension.UNDEFINED ) {
				DimensionItem di = room.GetRootDimensionItem(parentDimension);
				if( di != null ) {
					transform.parent = di.transform;
				}
				else {
					transform.parent = room.transform;
				}
			}
			else {
				transform.parent = room.transform;
			}
		}
		
		room.AddRoomCallback(this);
		 
		// Only a real change of room disconnects the old room and connects the new one. Renderers
		// are refreshed either way.
		if (parentRoom != room) {
			// Case where Awake or Start was not called.
			// Switching active room manually will also call this
			// and we need to mark the old collectable.
			OverrideParentRoom(room);
		}

		UpdateRenderers();
	}

	/// <summary>
	/// The old room is told to drop this object before the reference is cleared, so it does not
	/// keep a stale entry.
	/// </summary>
	public void ClearParentRoom() {
		if( parentRoom != null ) {
			parentRoom.DisconnectObject(gameObject, this);
		}
		parentRoom = null;
	}
	
	void OverrideParentRoom(Room newRoom) {
		ClearParentRoom();
		parentRoom = newRoom;
		if (parentRoom != null) {
			parentRoom.ConnectObject(gameObject, this);
		}
	}

	public Room GetParentRoom() {
		return parentRoom;
	}

	public string GetParentRoomName() {
		return ( parentRoom != null ) ? parentRoom.name : "";
	}
	
	/// <summary>
	/// UNDEFINED parents the object straight to the room. Otherwise it goes under the first
	/// DimensionItem in the room whose existsIn matches, falling back to the room. Without a room
	/// nothing is reparented, but the dimension is still stored.
	/// </summary>
	public void SetDimension(DimensionManager.Dimension dimension) {
		parentDimension = dimension;
		
		if( dimension == DimensionManager.Dimension.UNDEFINED ) {
			if( parentRoom != null ) {
				transform.parent = parentRoom.transform;
			}
		}
		else {
			if( parentRoom != null ) {
				DimensionItem[] dis = parentRoom.GetComponentsInChildren<DimensionItem>(true);
				foreach(DimensionItem di in dis) {
					if( di.existsIn == parentDimension ) {
						transform.parent = di.transform;
						return;
					}
				}
				transform.parent = parentRoom.transform;
			}
		}
	}

	public DimensionManager.Dimension GetDimension() {
		return parentDimension;
	}

	public void FindParentRoom() {
		parentRoom = Utils.GetParentRoomForObject(gameObject);
	}
	
	public void FindParentDimension() {
		parentDimension = Utils.GetParentDimensionForObject(gameObject);
	}

	/// <summary>
	/// Returns true if at least one collider is enabled, and false when there are none.
	/// </summary>
	public bool CollidersEnabled() {
		bool enabled = false;
		if (colliders != null) {
			foreach (var col in colliders) {
				enabled = enabled || col.enabled;
			}
		}
		return enabled;
	}

	public void EnableColliders(bool enabled) {
		if (colliders != null) {
			foreach (var col in colliders) {
				col.enabled = enabled;
			}
		}
	}

	void UpdateBoundingRadius() {
		if( boundingRadius <= 0 ) {
			CalculateBoundingRadius();
			Debug.LogWarning("Bounding radius wasn't precalculated for: " + gameObject.name, gameObject);
		}
	}

	/// <summary>
	/// For each primitive collider the radius is its offset from this transform, plus its center
	/// offset, plus half its extent. A unit BoxCollider on the root with a zero center gives
	/// sqrt(3) * 0.5, about 0.866. The largest value over all colliders wins, and collider types
	/// not handled here add nothing.
	/// </summary>
	public void CalculateBoundingRadius() {
		float centerDistance = 0;
		foreach(var col in colliders) {
			
			float boundRad = (transform.position - col.transform.position).magnitude;
			
			if( col is SphereCollider ) {
				SphereCollider sc = col as SphereCollider;

				boundRad += sc.center.magnitude;
				centerDistance = Mathf.Max(centerDistance, sc.radius + boundRad);
			}
			else if( col is BoxCollider ) {
				BoxCollider bc = col as BoxCollider;
				
				boundRad += bc.center.magnitude;
				centerDistance = Mathf.Max(centerDistance, bc.size.magnitude * 0.5f + boundRad);
			}
			else if( col is CapsuleCollider ) {
				CapsuleCollider cc = col as CapsuleCollider;
				
				boundRad += cc.center.magnitude;
				centerDistance = Mathf.Max(centerDistance, cc.height * 0.5f + cc.radius + boundRad);
			}
			else if( col is MeshCollider ) {
				MeshCollider mc = col as MeshCollider;
				Mesh m = mc.sharedMesh;
				if( m == null ) {
					// Happens when source mesh is set to none
					Debug.LogError("Null mesh in MeshCollider, unable to calculate bounds! Collider=" + col);
				}
				else {
					// Mesh colliders use only the vertex furthest from the mesh origin. Squared
					// lengths are compared so that only the winning vertex needs a square root.
					float longestVec = 0;
					int longestIndex = -1;
					for(int i = 0; i < m.vertices.Length; ++i) {
						if( m.vertices[i].sqrMagnitude > longestVec ) {
							longestIndex = i;
							longestVec = m.vertices[i].sqrMagnitude;
						}
					}
					centerDistance = Mathf.Max(centerDistance, m.vertices[longestIndex].magnitude);
				}
			}
		}
		boundingRadius = centerDistance;

		Debug.Log("Calculated bounding radious to " + gameObject.name + ": " + boundingRadius, gameObject);
	}

	public float GetBoundingRadius() {
		return boundingRadius;
	}

#region Collectable Actions
	/// <summary>
	/// Forces the finest LOD while the object is held. OnDrop restores the cached maxLod.
	/// </summary>
	public virtual void OnPickup() {
		if( progressiveMeshRuntime != null ) {
			progressiveMeshRuntime.maxLod = 0;
		}

		PlayPickupSound();

		// Taking the object out of a snap slot frees that slot and forgets it.
		if( snapPosition != null ) {
			snapPosition.ReleaseObject();
			snapPosition = null;
		}

		if (onPickupMessageTarget != null && onPickupMessage != null && onPickupMessage.Length > 0) {
			onPickupMessageTarget.SendMessage(onPickupMessage);
		}

		Cup cup = GetComponentInChildren<Cup>();
		if(cup != null) {
			cup.FreezeContents();
		}


		// Magazines and medical reports are identified by their localization key. Each matching
		// key sets its own stats flag, and keys that don't match change nothing.
		if(collectableType == COLLECTABLETYPE.MAGAZINE)
		{
			LocalizeObject lo = GetComponent<LocalizeObject>();
			if (lo != null)
			{
				if (lo.key == "Magazine_TimeAndSpace") {
					StatsTracker.magazine_Magazine_TimeAndSpace = true;
				}
				if (lo.key == "PROP_magazine_freetime_partyspace") {
					StatsTracker.magazine_PROP_magazine_freetime_partyspace = true;
				}
				if (lo.key == "PROP_magazine_games") {
					StatsTracker.magazine_PROP_magazine_games = true;
				}
				if (lo.key == "PROP_magazine_journal_of_melittology") {
					StatsTracker.magazine_PROP_magazine_journal_of_melittology = true;
				}
				if (lo.key == "TimeAndSpace_Wallstreet") {
					StatsTracker.magazine_TimeAndSpace_Wallstreet = true;
				}
				if (lo.key == "PROP_bertil_comic") {
					StatsTracker.magazine_PROP_bertil_comic = true;
				}
				if (lo.key == "TimeAndSpace_UNSA") {
					StatsTracker.magazine_TimeAndSpace_UNSA = true;
				}
				if (lo.key == "TimeAndSpace_HomeComputers") {
					StatsTracker.magazine_TimeAndSpace_HomeComputers = true;
				}

			}
		}

		// Progress is snapshotted first. Each figurine type adds one only the first time its flag
		// is set, so picking up the same figurine again neither increments progress nor reports
		// it.
		uint curPro = StatsTracker.bertil_progress;
		if (collectableType == COLLECTABLETYPE.BERTIL) {
			if(!StatsTracker.bertil)
				StatsTracker.bertil_progress++;
			
			StatsTracker.bertil = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_ASTRONAUT) {
			if(!StatsTracker.bertil_astronaut)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_astronaut = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_BURGLAR) {
			if(!StatsTracker.bertil_burglar)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_burglar = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_DRACULA) {
			if(!StatsTracker.bertil_dracula)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_dracula = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_OFFICE) {
			if(!StatsTracker.bertil_office)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_office = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_PIRATE) {
			if(!StatsTracker.bertil_pirate)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_pirate = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_SOILDER) {
			if(!StatsTracker.bertil_soilder)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_soilder = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_SUPERHERO) {
			if(!StatsTracker.bertil_superhero)
				StatsTracker.bertil_progress++;

			StatsTracker.bertil_superhero = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_WIZARD) {
			if(!StatsTracker.bertil_wizard)
				StatsTracker.bertil_progress++;
			StatsTracker.bertil_wizard = true;
		}
		if (collectableType == COLLECTABLETYPE.BERTIL_WORKER) {
			if(!StatsTracker.bertil_worker)
				StatsTracker.bertil_progress++;
			StatsTracker.bertil_worker = true;
		}

		// Only a real increase is reported to Steam, as the new count out of 10, and only once the
		// achievement manager has initialized.
		if (curPro < StatsTracker.bertil_progress) {
			if (AchievementSystem.Managers.AchievementManager.m_inited) {
				Steamworks.SteamUserStats.IndicateAchievementProgress ("DASMODEL", StatsTracker.bertil_progress, 10);
			}
		}

		// Flowers set the hurry flag when total play time is at most 60 * 30 = 1800 in the
		// tracker's units.
		if (isFlower) {
			if (StatsTracker.totalPlayTime <= (60*30)) {
				StatsTracker.wereInHurry = true;
			}
		}

		if(collectableType == COLLECTABLETYPE.MEDICALREPORT)
		{
			LocalizeObject lo = GetComponent<LocalizeObject>();
			if (lo != null)
			{
				if (lo.key == "PROP_clipboard_medical_records_amanda") {
					StatsTracker.med_amanda = true;
				}
				if (lo.key == "PROP_clipboard_medical_records_cat (1)") {
					StatsTracker.med_cat = true;
				}
				if (lo.key == "PROP_clipboard_medical_records_ion") {
					StatsTracker.med_ion = true;
				}
				if (lo.key == "PROP_clipboard_medical_records_karen") {
					StatsTracker.med_karen = true;
				}
				if (lo.key == "PROP_clipboard_medical_records_philip") {
					StatsTracker.med_philip = true;
				}
				if (lo.key == "PROP_clipboard_medical_records_vasili") {
					StatsTracker.med_vasili = true;
				}
				
			}
		}

		// A book generator builds its full texture while the book is held, and OnDrop swaps it
		// back to the low-res one.
		BookGenerator bookGenerator = GetComponent<BookGenerator>();
		if (bookGenerator != null) {
			bookGenerator.CreateTexture(true);
		}

		isPickedUp = true;
	}

	/// <summary>
	/// secondaryUse is assigned in Init, so Init must have run before any drop.
	/// </summary>
	public virtual void OnDrop() {
		isPickedUp = false;
		
		if( progressiveMeshRuntime != null ) {
			progressiveMeshRuntime.maxLod = progressiveMaxLod;
		}

		secondaryUse.OnDrop();

		if (onDropMessageTarget != null && onDropMessage != null && onDropMessage.Length > 0) {
			onDropMessageTarget.SendMessage(onDropMessage);
		}

		BookGenerator bookGenerator = GetComponent<BookGenerator>();
		if( bookGenerator != null ) {
			bookGenerator.SwapToLowresTexture();
		}
	}

	public virtual void OnCollision() {

	}

	virtual public bool UseInventory() {
		return false;
	}

	/// <summary>
	/// An empty or null custom name falls back to the default plastic sound.
	/// </summary>
	public void PlayPickupSound(float volume = 1) {
		if (pickupSound != null && pickupSound.Length > 0) {
			Sound.PlaySound(pickupSound, gameObject, volume);
		} else {
			Sound.PlaySound(DEFAULT_PICKUP_SOUND, gameObject, volume);
		}
	}
	
	/// <summary>
	/// Every collision sound path ends up stamping lastCollisionSoundTime, which drives the rate
	/// limit in OnCollisionEnter.
	/// </summary>
	public void PlayCollisionSound(float volume = 1) {
		if (collisionSound != null && collisionSound.Length > 0) {
			Sound.PlaySound(collisionSound, gameObject, volume);
		} else {
			Sound.PlaySound(DEFAULT_COLLISION_SOUND, gameObject, volume);
		}
		lastCollisionSoundTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Falls back to the ordinary collision sound at the same volume.
	/// </summary>
	public void PlayHeavyCollisionSound(float volume = 1) {
		if (heavyCollisionSound != null && heavyCollisionSound.Length > 0) {
			Sound.PlaySound(heavyCollisionSound, gameObject, volume);
			lastCollisionSoundTime = Time.realtimeSinceStartup;
		} else {
			PlayCollisionSound(volume);
		}
	}
	
	/// <summary>
	/// The fallback chain runs drop, then heavy, then ordinary collision, then the default.
	/// </summary>
	public void PlayDropSound(float volume = 1) {
		if (dropSound != null && dropSound.Length > 0) {
			Sound.PlaySound(dropSound, gameObject, volume);
			lastCollisionSoundTime = Time.realtimeSinceStartup;
		} else {
			PlayHeavyCollisionSound(volume);
		}
	}
	
	/// <summary>
	/// Without a custom put-down sound, the collision sound plays at a fixed 0.3 volume, whatever
	/// volume was passed in.
	/// </summary>
	public void PlayPutDownSound(float delay = 0, float volume = 1) {
		if (putDownSound != null && putDownSound.Length > 0) {
			Sound.PlaySound(putDownSound, gameObject, volume);
			lastCollisionSoundTime = Time.realtimeSinceStartup;
		} else {
			PlayCollisionSound(0.3f);
		}
	}
	
	/// <summary>
	/// The extra throw sound, if set, plays on top of the main or default throw sound.
	/// </summary>
	public void PlayThrowSound(float volume = 1) {
		if (throwSound != null && throwSound.Length > 0) {
			Sound.PlaySound(throwSound, gameObject, volume);
		} else {
			Sound.PlaySound(DEFAULT_THROW_SOUND, gameObject, volume);
		}
		if (extraThrowSound != null && extraThrowSound.Length > 0) {
			Sound.PlaySound(extraThrowSound, gameObject, volume);
		}
	}

	/// <summary>
	/// Scales impact speed by collisionSoundVelocityToVolume and keeps the result between 0.2 and
	/// 1. With the default 0.15, a speed of 4 gives 0.6, a speed of 1 gives 0.2, and a speed of 10
	/// gives 1.
	/// </summary>
	public float CollisionMagnitudeToVolume(float mag) {
		return Mathf.Clamp(mag * collisionSoundVelocityToVolume, MIN_COLLISION_SOUND_INTERVAL, 1.0f);
	}

	void OnCollisionEnter(Collision collision) {
		OnCollision();
		
		// Unless the player is carrying this object or it touched a RoomPortal hierarchy, the
		// object adopts the room of whatever it hit.
		if (Player.instance.HasCarriedCollectable(this) != this && Utils.GetComponentFromParent<RoomPortal>(collision.transform) == null) {
			var room = Utils.GetComponentFromParent<Room>(collision.transform);
			if (room != null) {
				SetParentRoom(room);
			}
		}

		// The put-down sound takes the place of the normal impact handling for this one collision.
		if (playPutdownOnNextCollision) {
			PlayPutDownSound();
			playPutdownOnNextCollision = false;
			return;
		}

		if( Time.frameCount < 10 ) {
			// Player can hold a collectable on spawn for debugging.
			// Dont play collision sound when it spawns into the scene.
			return;
		}

		Vector3 velocity = collision.relativeVelocity;
		
		// With the 0.2 s limit, collisions closer together than that stay silent.
		if( Time.realtimeSinceStartup - lastCollisionSoundTime > MIN_COLLISION_SOUND_INTERVAL) {
			float mag = velocity.magnitude;
			float volume = CollisionMagnitudeToVolume(mag);

			// Entries are checked in order. A match without addon returns at once, while addon
			// matches fall through to the velocity-based sound.
			if( objectSpecificCollisionSounds != null ) {
				foreach (ObjectSpecificCollisionSound oscs in objectSpecificCollisionSounds ) {
					if( collision.gameObject == oscs.gameobject ) {
						Sound.PlaySound(oscs.sound, gameObject, volume);
						lastCollisionSoundTime = Time.realtimeSinceStartup;
						if( oscs.addon == false ) {
							return;
						}
					}
				}
			}

			// Upward relative speed is checked before total speed. (0, 3, 0) exceeds 2.6 and plays
			// the drop sound at volume 0.45. (0.8, 0, 0) only passes the 0.5 limit and plays the
			// ordinary sound at the 0.2 floor.
			if( velocity.y > dropSoundVelocityLimit ) {
				PlayDropSound(volume);
			}
			else if( mag > heavyCollisionVelocityLimit ) {
				PlayHeavyCollisionSound(volume);
			}
			else if( mag > collisionSoundVelocityLimit ) {
				PlayCollisionSound(volume);
			}
		}
	}

	void FixedUpdate() {
		UpdateCollisionDetectionMode();
	}
#endregion

	override protected void Update () {
		base.Update();

		// Objects that fall far out of the world are put back at their spawn position with all
		// motion cleared.
		if( transform.position.y < -500 ) {
			if( rb != null ) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
			transform.position = spawnPos;
		}
	}

	override protected void LateUpdate () {
		base.LateUpdate();
	}

	void RenderBackface(Renderer r) {
		// The backface material is created the first time it is needed. If the shader can't be
		// found, an error is logged and nothing is drawn.
		if (blackBackfaceMaterial == null) {
			Shader shader = Shader.Find("Hidden/Custom/Black Backface");
			if (shader == null) {
				Debug.LogError("Failed to find Hidden/Custom/Black Backface shader. Unable to show collectable backfaces.");
				return;
			}
			blackBackfaceMaterial = new Material(shader);
		}
		if (blackBackfaceMaterial == null) {
			return;
		}

		if (r != null && r.enabled) {
			// Check if transparent..
			Material mat = r.sharedMaterial;
			// Transparent and cutout materials get no black backface.
			if (mat != null) {
				string renderType = mat.GetTag("RenderType", true);
				if (!renderType.Equals(string.Empty)) {
					if (renderType.Equals("TransparentCutout") || renderType.Equals("Transparent")) {
						return;
					}
				}
			}

			Mesh meshToRender = null;
			MeshFilter mf = r.GetComponent<MeshFilter>();
			if (mf != null) {
				meshToRender = mf.sharedMesh;
			}
			else if (r is SkinnedMeshRenderer) {
				((SkinnedMeshRenderer)r).BakeMesh(meshToRender);
			}
			// The mesh is drawn for this frame only, on the renderer's layer with its world
			// matrix.
			if (meshToRender != null) {
				Graphics.DrawMesh(meshToRender, r.localToWorldMatrix, blackBackfaceMaterial, r.gameObject.layer);
			}	
		}
	}

	public void SecondaryUse() {
		secondaryUse.Use();
	}
	
	public bool IsInSecondaryUse() {
		return secondaryUse.isUsing;
	}
	
	public void SecondaryUseUpdate() {
		secondaryUse.UpdateOnCarry();
	}
	
	public bool IsDefaultSecondaryUse() {
		return secondaryUse.isDefault;
	}

	/// <summary>
	/// Shaking only happens while the player is actually carrying this object.
	/// </summary>
	public void ShakeInHands() {
		if (Player.instance.HasCarriedCollectable(this) == this) {
			secondaryUse.ShakeObject();
		}
	}

	/// <summary>
	/// Only acts when the object's room is active. A carried object that became inactive is
	/// reactivated, and the first renderer of each array decides whether that whole array needs
	/// enabling.
	/// </summary>
	public void UpdateRenderers() {
		if (parentRoom != null && parentRoom.IsActive()) {
			// Not dealing with disabled renderers here, there's a separate Collider script that disables everything if the player isnt in the same room as this item(Room.cs)
			if (!this.gameObject.activeInHierarchy && Player.instance.HasCarriedCollectable(this) == this) {
				this.gameObject.SetActive(true);
			}
			if (renderers.Length > 0 && !renderers[0].enabled) {
				for (int i = 0; i < renderers.Length; ++i) {
					renderers[i].enabled = true;
				}
			}
			if (skinnedRenderers.Length > 0 && !skinnedRenderers[0].enabled) {
				for (int i = 0; i < skinnedRenderers.Length; ++i) {
					skinnedRenderers[i].enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Relies on Init having filled both arrays. They may be empty but are not null.
	/// </summary>
	public void EnableRenderers(bool enable) {
		if (renderers.Length > 0) {
			for (int i = 0; i < renderers.Length; ++i) {
				renderers[i].enabled = enable;
			}
		}
		if (skinnedRenderers.Length > 0) {
			for (int i = 0; i < skinnedRenderers.Length; ++i) {
				skinnedRenderers[i].enabled = enable;
			}
		}
	}

	/// <summary>
	/// Sleeping bodies are left alone. A speed under 0.001 switches to Discrete with no
	/// interpolation, and any faster speed switches to ContinuousDynamic with interpolation.
	/// </summary>
	private void UpdateCollisionDetectionMode() {
		if (rb == null || rb.IsSleeping()) {
			return;
		}

		CollisionDetectionMode newMode;
		if (rb.velocity.sqrMagnitude < (0.001f * 0.001f)) {
			// Stationary
			newMode = CollisionDetectionMode.Discrete;
		} else {
			// Moving
			newMode = CollisionDetectionMode.ContinuousDynamic;
		}

		// The Rigidbody settings are only written when the mode actually changes.
		if (rb.collisionDetectionMode != newMode) {
			rb.collisionDetectionMode = newMode;
			rb.interpolation = newMode != CollisionDetectionMode.Discrete ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;
		}
	}

	/// <summary>
	/// Records the snap slot holding this object so that OnPickup can release it.
	/// </summary>
	public void Snapped(CollectableSnapPosition csp) {
		snapPosition = csp;
	}
	
	/// <summary>
	/// Shared counter for runtime IDs, starting at 1 and advanced each time Start generates an ID.
	/// </summary>
	static int nextDynamicObjectId = 1;
			
	/// <summary>
	/// Gives the object a DimensionItem if it lacks one, taking the dimension from its hierarchy or
	/// from newDimension and registering it with the DimensionManager.
	/// </summary>
	public void AttachToVerticalSurface(Transform newParent = null, float delay = 0, DimensionManager.Dimension newDimension = DimensionManager.Dimension.UNDEFINED) {
	
		if( GetComponent<DimensionItem>() == null ) {
			if( newDimension == DimensionManager.Dimension.UNDEFINED ) {
				FindParentDimension();
			} else {
				SetDimension(newDimension);
			}
			
			DimensionItem di = gameObject.AddComponent<DimensionItem>();
			di.existsIn = parentDimension;
			Singleton<DimensionManager>.instance.AddDimensionItem(di);
			if( di.existsIn == DimensionManager.Dimension.UNDEFINED ) {
				Debug.LogError("Couldn't attach " + gameObject.name + " to any dimension.", gameObject);
			}
		}
		
		// Gravity is turned off and the body made kinematic at once. The full freeze of position
		// and rotation, along with zeroed velocities, is applied later by
		// ApplyRigidbodySettingsDelayed after the given delay.
		rb.useGravity = false;
		rb.isKinematic = true;
		ApplyRigidbodySettingsDelayed appliedSettings = gameObject.AddComponent<ApplyRigidbodySettingsDelayed>();
		appliedSettings.gravity = false;
		appliedSettings.detectCollisions = true;
		appliedSettings.zeroVelocity = true;
		appliedSettings.zeroAngularVelocity = true;
		appliedSettings.constraints = RigidbodyConstraints.FreezePositionX
										  |RigidbodyConstraints.FreezePositionY
										  |RigidbodyConstraints.FreezePositionZ
										  |RigidbodyConstraints.FreezeRotationX
										  |RigidbodyConstraints.FreezeRotationY
										  |RigidbodyConstraints.FreezeRotationZ;
		appliedSettings.freezeLocalRotation = true;
		appliedSettings.delay = delay;
		
		if( newParent != null ) {
			transform.parent = newParent;
		}
	}
}
