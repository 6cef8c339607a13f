/*
 * Drives the first-person player as a scene-wide singleton. It picks and activates one of four
 * camera rigs, turns interact presses into pickups, actions, snaps, drops, throws and place-downs,
 * and plays footstep and cloth foley. Update handles menus and cursor, platform and room tracking,
 * flashlight, inventory, field of view, health and freezing. FixedUpdate moves and rotates the
 * object held on the carry joint, and LateUpdate casts the interaction rays, sets the crosshair
 * and resolves the interact button. State is shared through fields such as carriedObject,
 * targetedInteraction, placeObjectStatus and interactButtonHeldTimer: one phase writes them and a
 * later one reads them, and the hold timer is cleared only at the end of LateUpdate, after the
 * throw logic has read it. Walking and physics go to the FirstPersonCharacter component, and
 * RiftTransition switches the active dimension halfway through a twelve-second effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.VR;
using AchievementSystem;
using AchievementSystem.Managers;
using Tobii.EyeTracking;
using UnityEngine.UI;

/// <summary>
/// Awake stores the newest Player in the static instance, so other scripts and this class's own
/// static helpers reach the current player through Player.instance.
/// </summary>
public class Player : MonoBehaviour {

	/// <summary>
	/// Static, so its value survives scene loads. Start runs LandingPodSounds only while this is
	/// set and the main scene is active, and the coroutine clears it when the sequence ends, so the
	/// sequence plays once for each time it is set.
	/// </summary>
	public static bool playLandingPodSounds = false;

    /// <summary>
    /// When false, ShowTutorial returns at once in the editor, so tutorials can be skipped while
    /// testing.
    /// </summary>
    public bool showTutorialsInEditor = false;

	/// <summary>
	/// Reassigned by every Awake; a Player already registered here is destroyed immediately so that
	/// only one remains.
	/// </summary>
	public static Player instance;

	// ************************
	// SPHERECAST/RIGIDBODY RIG
	// ************************

	public Flashlight flashlight;
	/// <summary>
	/// An empty transform made in Awake at the flashlight's starting position under its original
	/// parent. The flashlight itself is unparented and follows this point.
	/// </summary>
	Transform flashlightPos;
	/// <summary>
	/// Kept in step with the flashlight's enabled state when the flashlight is toggled in Update
	/// and when save data is applied.
	/// </summary>
	public Light bodylight;

    /// <summary>
    /// SetCameraMode deactivates all four rigs and then activates the one that matches cameraMode.
    /// </summary>
    public GameObject screenRig;
    public GameObject vrRig;
    public GameObject osvrRig;
    public GameObject steamVRRig;

    /// <summary>
    /// SetCameraMode uses one of these camera transforms as both cameraPos and cameraRotation, and
    /// its children named "Subtitles" and "Tutorial" in screen mode.
    /// </summary>
    public Transform screenCamera;
	public Transform vrCamera;
	public Transform osvrCamera;
    public Transform steamVRCamera;

	/// <summary>
	/// Camera components cached in Awake; GetActiveCamera returns the one that matches cameraMode.
	/// </summary>
	Camera screenCameraCam;
	Camera vrCameraCam;
	Camera osvrCameraCam;
	Camera steamVRCameraCam;

    public Transform cameraRoot;
	
	/// <summary>
	/// Listeners cached in Awake. The SteamVR listener is searched among all children of the
	/// SteamVR camera's parent rather than on the camera itself.
	/// </summary>
	AudioListener screenAudioListener;
	AudioListener vrAudioListener;
	AudioListener osvrAudioListener;
	AudioListener steamVRAudioListener;

	/// <summary>
	/// Carry target root: UpdateCarriedObject moves it out to the carry distance or back to an
	/// obstacle, and UpdateCarryJointHeight moves it up and down. objectCarryJoint is then placed
	/// on the line from this root toward the camera.
	/// </summary>
	public Transform objectCarryJointRoot;
	/// <summary>
	/// The carried object is parented to this joint and pulled toward it each physics step. Its
	/// collisions are turned off in Awake, so the joint body itself does not push scene objects.
	/// </summary>
	public Rigidbody objectCarryJoint;
	public GameObject leftFootAudioPos;
	public GameObject rightFootAudioPos;
	public GameObject leftClothAudioPos;
	public GameObject rightClothAudioPos;
	public GameObject radioAudioPos;
	
	/// <summary>
	/// Found on the player root in Awake. It holds the body's yaw and receives SetBodyDirection and
	/// AddBodyRotation.
	/// </summary>
	[HideInInspector] public SimpleMouseRotator bodyRotator;
	/// <summary>
	/// Enabled only in SCREEN_CAMERA mode; in the VR modes the headset drives the head.
	/// </summary>
	public SimpleMouseRotator headRotator;

	/// <summary>
	/// The carry root's local position captured in Awake before anything moves it. Drops reset the
	/// root to it, and it is the base for carry distance and carry height.
	/// </summary>
	Vector3 carryJointRootDefaultPos;
	/// <summary>
	/// Carry height used in the VR modes. UpdateCarryJointHeight moves it with look input and
	/// clamps it between CARRY_JOINT_MIN_Y and CARRY_JOINT_MAX_Y, and a drop resets it to the
	/// default height.
	/// </summary>
	float oculusCarriedObjectTargetY;


	/// <summary>
	/// Chosen per mode in SetCameraMode and returned by GetAudioListener.
	/// </summary>
	private AudioListener currentAudioListener;


	/// <summary>
	/// Set per mode in SetCameraMode. If they are still unset, the camera getters fall back to
	/// screenCamera, or to the player transform when that is unassigned.
	/// </summary>
	Transform cameraPos;
	Transform cameraRotation;
	/// <summary>
	/// Every SimpleMouseRotator in the player hierarchy, including the one on the root that
	/// bodyRotator also refers to. SetMouseLook and EnableMouseX switch them all together.
	/// </summary>
	SimpleMouseRotator[] mouseRotators;
	
	public PlayerCameraEffects cameraEffects;
	public PlayerInteraction targetedInteraction;
	
	/// <summary>
	/// Layers left unchanged when a carried object's hierarchy is moved to "ObjectInHands" and
	/// back, so children on the eye layers keep those layers.
	/// </summary>
	List<string> excludeCarryLayers = new List<string>();
	/// <summary>
	/// Debug free-flight toggled with F4. While it is on, Die refuses to kill the player.
	/// </summary>
	bool flyMode;

	/// <summary>
	/// Footsteps less than 0.25 seconds of real time apart are dropped unless the caller passes
	/// ignoreTimeInterval.
	/// </summary>
	const float MIN_FOOTSTEP_INTERVAL = 0.25f;
	/// <summary>
	/// Hold time on the interact button is mapped linearly onto 0..1 between these two limits.
	/// Holding 0.5 s gives (0.5 - 0.2) / (0.8 - 0.2) = 0.5; anything past 0.8 s counts as 1, and a
	/// hold of 0.2 s or less makes a plain drop.
	/// </summary>
	const float THROW_BUTTON_HOLD_MIN_TIME = 0.2f;
	const float THROW_BUTTON_HOLD_MAX_TIME = 0.8f;
	/// <summary>
	/// Velocity change of a full-strength throw under EARTH gravity, so a half-strength throw adds
	/// 5.5. Under any other gravity mode the 2.75 multiplier below is used instead.
	/// </summary>
	const float THROW_FORCE_MULTIPLIER = 11;
	const float THROW_FORCE_MULTIPLIER_OUTSIDE = 2.75f;
	/// <summary>
	/// At full hold strength the carry joint is drawn up to 0.15 toward the camera while the throw
	/// winds up.
	/// </summary>
	const float THROW_PULLBACK_DISTANCE = 0.15f;
	/// <summary>
	/// Base reach for the interaction ray, for the placement ray and for the bounds check on
	/// gaze-picked targets.
	/// </summary>
	public const float OBJECT_INTERACT_DISTANCE = 2f;
	/// <summary>
	/// GetObjectPickupRadius blends between these two radii by view direction. The smaller one is
	/// also the distance under which a fresh pickup turns its collisions on, and the spacing of the
	/// vertical-surface probe rays.
	/// </summary>
	const float OBJECT_PICKUP_SPHERECAST_RADIUS_MIN = 0.05f;
	const float OBJECT_PICKUP_SPHERECAST_RADIUS_MAX = 0.1f;
	/// <summary>
	/// Public for other scripts.
	/// </summary>
	public const float MAX_PUSHABLE_MASS = 8f;
	/// <summary>
	/// Clamp range for the carry root's local height. CARRY_JOINT_MAX_Y (0.9) is also the
	/// dot-product threshold that counts a surface as horizontal in UpdatePlaceObjectStatus.
	/// </summary>
	const float CARRY_JOINT_MIN_Y = -1.05f;
	const float CARRY_JOINT_MAX_Y = 0.9f;

	/// <summary>
	/// The integer value of a mode is stored under "pollen_cameramode". Awake turns stored values
	/// -1, 1, 2 and 3 into headset detection and any other value into SCREEN_CAMERA.
	/// </summary>
	public enum CameraMode { SCREEN_CAMERA, OCULUS_RIFT, OSVR, STEAM_VR }
	/// <summary>
	/// Chosen by GetSoundMaterial from the ground's physic material name or its object name; it
	/// selects the footstep, jump and landing sound.
	/// </summary>
	public enum SoundMaterial { COMPOSITE, METAL, GROUND, PLASTIC_TUBE, CAVE }
	/// <summary>
	/// Foley volume used outside the DARK dimension; in DARK foley plays at full volume.
	/// </summary>
	const float LIGHT_DIMENSION_FOLEY_VOLUME = 0.65f;
	public const float MIN_PICKUP_TIME = 0.5f;

	FirstPersonCharacter fpc;
	
	/// <summary>
	/// Indexed by currentHeadbob, which SetCameraMode sets to 0, 1, 2 or 3 in CameraMode order.
	/// When the array is too short, index 0 is used and an error is logged.
	/// </summary>
	[SerializeField] FirstPersonHeadBob[] headbobs;
	int currentHeadbob = 0;
	
	public bool isHeadInsideWall;

	/// <summary>
	/// When false, the crosshair is hidden and LateUpdate neither picks up, snaps nor starts
	/// actions, and UpdateNaturalInteractions starts no new natural interaction.
	/// </summary>
	public bool enableInteraction = true;
	/// <summary>
	/// Active only in the VR camera modes.
	/// </summary>
	public GameObject roomCenter;
	/// <summary>
	/// Public for other scripts.
	/// </summary>
	public LayerMask teleportLayers;

	/// <summary>
	/// Kept in 0..1 while alive. It regenerates at HEALTH_REGEN_RATE (0.12) per second, so climbing
	/// from 0.4 to 1 takes 5 seconds.
	/// </summary>
	public float health = 1;
	/// <summary>
	/// Time.time of the last death; UpdateHealth respawns once more than 7 seconds have passed
	/// since it.
	/// </summary>
	float deathTime;
	bool alive = true;
	/// <summary>
	/// Changed only by SetControls and reported by HasControls; fly-mode movement also requires it.
	/// </summary>
	bool controlsEnabled = true;
    
	
	/// <summary>
	/// Grows while the player is near the ocean in a room without earth atmosphere and shrinks
	/// elsewhere; above DEADLY_FREEZE_AMOUNT the player dies.
	/// </summary>
	float freezeAmount;
	/// <summary>
	/// Set when the head sinks below the water level; it pins the player at the surface until
	/// Respawn clears it.
	/// </summary>
	bool isDrowning;
	/// <summary>
	/// Freeze rate scales from 0 at FREEZE_DISTANCE above the water to 0.2 per second at the water
	/// line. At 2.5 above, the rate is lerp(0, 0.2, 0.5) = 0.1 per second, so from zero it takes
	/// about 10 s to pass 1. Drowning adds 0.2 * 1.3 = 0.26 per second on top.
	/// </summary>
	const float MAX_FREEZE_RATE = 0.2f;
	const float DROWN_FREEZE_MULTIPLIER = 1.3f;
	const float DEFREEZE_RATE = 0.1f;
	const float FREEZE_DISTANCE = 5;
	const float DEADLY_FREEZE_AMOUNT = 1;
	/// <summary>
	/// The drowning check triggers, and the body is then held, at water level minus this offset.
	/// </summary>
	const float HEAD_OFFSET_IN_WATER = 0.3f;

	/// <summary>
	/// Lerp rates for the screen camera's field of view; while running the slower RUN_FOV_SPEED is
	/// used unless zoom was pressed this frame.
	/// </summary>
	const float ZOOM_SPEED = 5f;
	const float RUN_FOV_SPEED = 1.5f;
	/// <summary>
	/// Saved field of view, raised to at least 60 by SetFov; the zoom and running targets are based
	/// on it.
	/// </summary>
	float defaultFov;
	float targetFov = 60f;
	/// <summary>
	/// Running widens the field of view by 5 degrees only while the walking speed is above this
	/// value.
	/// </summary>
	const float RUNNING_FOV_MIN_MAGNITUDE = 2.3f;

	/// <summary>
	/// The sign holds the inversion and the magnitude the sensitivity. The setters below reapply
	/// the sign after every change.
	/// </summary>
	[HideInInspector] public float mouseXmultiplier = 1f;
	[HideInInspector] public float mouseYmultiplier = 1f;
	bool isInvertMouseX;
	bool isInvertMouseY;

    /// <summary>
    /// Same sign convention as the mouse multipliers.
    /// </summary>
    [HideInInspector] public float gamepadXmultiplier = 1f;
    [HideInInspector] public float gamepadYmultiplier = 1f;
    bool isInvertGamepadX;
	bool isInvertGamepadY;
	public AnimationCurve gamepadStickCurve;


	/// <summary>
	/// Enabled in the VR modes and disabled in SCREEN_CAMERA mode by SetCameraMode.
	/// </summary>
	public OculusCameraCollider cameraCollider;
	
	/// <summary>
	/// After a pickup, or while a carried object is being rotated, the placement crosshair stays
	/// hidden until the camera has turned more than this many degrees from pickUpRotation.
	/// </summary>
	float angleToAllowLanding = 10f;
	/// <summary>
	/// Never assigned in this class, and cleared at the end of every LateUpdate, so a value set
	/// elsewhere is only seen by the LateUpdate that follows it.
	/// </summary>
	public CollectableSnapPosition targetedSnapPosition;
	/// <summary>
	/// Set with pickUpRotation on pickup and while rotating; UpdateCarryObjectCrosshair clears it
	/// once the view has turned far enough.
	/// </summary>
	bool isJustPickedUp = false;
	Quaternion pickUpRotation;



	/// <summary>
	/// State of the single object carried on the carry joint (without hand controls). A single
	/// instance is reused and emptied with Clear, so go being null is what marks "nothing carried".
	/// </summary>
	public class CarriedObject {
		
		public GameObject go;
		public Collectable collectable;
		public int originalLayer;
		public Transform originalParent;
		public Rigidbody rigidbody;
		/// <summary>
		/// Seconds since pickup, advanced each physics step in UpdateCarriedObject. Past 0.5 s
		/// collisions turn on and the auto-drop checks start, and a release only throws or drops
		/// once it is above 0.
		/// </summary>
		public float carryTime;
		public bool rotating;
		/// <summary>
		/// True while the object turns toward autoRotationTarget after a pickup with
		/// rotateOnPickup; manual rotation is blocked until it ends.
		/// </summary>
		public bool initialAutoRotation;
		/// <summary>
		/// True when the carry sphere cast hit something this step. DropObject then refuses a plain
		/// drop of a non-quest item unless a placement surface was found.
		/// </summary>
		public bool colliding;
		public float radius;
		
		public CarriedObject()
		{
			// Starts empty so a new instance means "nothing carried".
			Clear();
		}
		
		public void Clear()
		{
			go = null;
			collectable = null;
			originalLayer = 0;
			originalParent = null;
			rigidbody = null;
			carryTime = 0;
			rotating = false;
			initialAutoRotation = false;
			colliding = false;
			radius = 0;
		}
	}

	/// <summary>
	/// Readonly, so the reference never changes; it is only filled and cleared.
	/// </summary>
	readonly CarriedObject carriedObject = new CarriedObject();
	/// <summary>
	/// Three slots reused by GetCarriedCollectables: the carry-joint item, the left hand, the right
	/// hand.
	/// </summary>
	Collectable[] collectables = new Collectable[3];

	/// <summary>
	/// When false, Die returns at once and damage cannot kill.
	/// </summary>
	public bool isMortal;
	/// <summary>
	/// Chooses between teleporting back to the current room and loading the last save in Respawn.
	/// </summary>
	public bool respawnByTeleport = false;
    
    /// <summary>
    /// Subtitles component of the active rig, looked up in SetCameraMode.
    /// </summary>
    Subtitles currentSubtitles;
    public GameObject subtitlesPrefab;
    /// <summary>
    /// Single subtitles object made in Awake; SetCameraMode moves it under the active rig.
    /// </summary>
    GameObject subtitles;

	public GameObject tutorialPopUpPrefab;
    /// <summary>
    /// Made in Awake, hidden and not activated by distance; only ShowTutorial shows it.
    /// </summary>
    private TutorialPopUp tutorialPopUp;

    public GameObject objectLocalizationPrefab;
    /// <summary>
    /// Popup that shows a carried object's translated text; made in Awake and moved under the
    /// active rig by SetCameraMode.
    /// </summary>
    GameObject objectLocalization;
    Text objectLocalizationText;
    GameObject objectLocalizationBg;
    ObjectLocalizationAnim objectLocalizationAnim;
    /// <summary>
    /// Each tutorial flag is set once its tutorial has been shown or dismissed, and all of them
    /// round-trip through GetSaveData and ApplySaveData.
    /// </summary>
    bool isRotationTutorialShown = false;
    bool isThrowTutorialShown = false;
    bool isSecondaryInteractionTutorialShown = false;
    bool isInventoryTutorialShown = false;
    bool isLocalizeTutorialShown = false;
    bool isRotationReminderShown = false;
    /// <summary>
    /// Counted up by IncreaseRotationReminder; with a limit of 1 the first call shows nothing and
    /// the second and later calls show the rotate reminder.
    /// </summary>
    int rotationReminderCounter = 0;
    int rotationReminderCounterLimit = 1;

    /// <summary>
    /// Set by RiftTransition and saved. While set, IncreaseRotationReminder shows nothing.
    /// </summary>
    bool isPlayerRifted = false;
    public Sprite tutorialPickUpAction;
    public Sprite tutorialRotateAction;
    public RuntimeAnimatorController tutorialRotateAnim;
    public Sprite tutorialThrowAction;
    public RuntimeAnimatorController tutorialThrowAnim;
    public Sprite tutorialSecondaryUseAction;
    public Sprite tutorialInventoryAction;
    public Sprite tutorialLocalizeAction;
    public RuntimeAnimatorController tutorialLocalizeAnim;
    public Material tutorialSpriteUI;
    public Material tutorialSpriteVR;

    /// <summary>
    /// Used when hand controls are active; the carry, quest-item and interaction queries check them
    /// as well as carriedObject.
    /// </summary>
    public Hand leftHand;
    public Hand rightHand;
    /// <summary>
    /// Target local rotation of the pickup auto-rotation, built in Pickup.
    /// </summary>
    Quaternion autoRotationTarget;
    /// <summary>
    /// Natural interaction currently in progress, kept while interact is held and stopped and
    /// cleared once input stops.
    /// </summary>
    NaturalInteraction naturalAction;
    /// <summary>
    /// Set by FindCurrentRoom and by the platform check in Update; carried and dropped objects are
    /// parented to this room.
    /// </summary>
    Room currentRoom;

    /// <summary>
    /// Object under the player as reported by the FirstPersonCharacter, refreshed each frame in
    /// Update.
    /// </summary>
    public GameObject platform;
    GameObject lastPlatform;
    /// <summary>
    /// Platform position last frame; a move of more than 0.01 between frames counts as the platform
    /// moving.
    /// </summary>
    Vector3 lastplatformPos;
    bool isPlatformMoving;

    public bool enableFoleySounds = true;
    
    CameraMode cameraMode;

    /// <summary>
    /// Accumulates while interact is held. After the release frame it is cleared at the end of
    /// LateUpdate, so the throw code in that LateUpdate still reads the full hold time.
    /// </summary>
    float interactButtonHeldTimer;
    bool resetinteractButtonHeldTimer;
    /// <summary>
    /// Set by an interact press while carrying; the drop or throw happens on the next release.
    /// Reported by IsThrowingObject.
    /// </summary>
    bool droppingObject;

	/// <summary>
	/// Sums how much the view turned per frame (1 - dot of old and new look direction) and decays
	/// by 2 per second; above 0.03 a cloth sound may play. Two frames turning 10 degrees each give
	/// about 0.0152 each and trigger it.
	/// </summary>
	float clothFoleyTrigger;
	public bool lastStepSoundWasLeft = true;
	public float lastStepSoundTime;

    /// <summary>
    /// Registered add-on sounds; they change footstep volume and play along with steps, jumps and
    /// landings.
    /// </summary>
    List<FootStepAddOnSound> footStepAddOns = new List<FootStepAddOnSound>();

	public bool autoRotateAtSpawn = true;

	/// <summary>
	/// While set, Update turns every mouse rotator to face this object each frame.
	/// </summary>
	GameObject objectToLookAt;
	/// <summary>
	/// Refreshed at the end of LateUpdate; lastMove is the player's displacement over the frame,
	/// and prevLookDir feeds the cloth foley trigger.
	/// </summary>
	Vector3 prevPos;
	public Vector3 lastMove;
	public Vector3 prevLookDir;
	public Vector3 prevForward;

	/// <summary>
	/// When true, picking up an object with a RiftItem child starts RiftTransition.
	/// </summary>
	public bool triggerRiftTransitionOnPickup = true;
	bool riftTransitioning;
	/// <summary>
	/// Progress of the running transition from 0 to 1; reset to 0 when it ends.
	/// </summary>
	float riftTransitionPhase;

    /// <summary>
    /// Eye tracker on the player object, looked up in Awake; gaze selection and IsCursorInTheMiddle
    /// depend on it.
    /// </summary>
    TobiiInterface m_tobii;

    /// <summary>
    /// Static, so only the first Awake of the process ignores the saved camera mode and detects the
    /// headset.
    /// </summary>
    static bool isFirstBoot = true;


    /// //
    /// Raycast management
    /// //
    #region
        private List<RaycastHit> raycastHits = new List<RaycastHit>();
    #endregion

    /// //
    /// Placing object
    /// //
    #region
        enum PlaceObjectStatus {
            /// <summary>
            /// Result of UpdatePlaceObjectStatus for the ray from the camera; it selects the
            /// placement crosshair icon and how DropObject sets the object down.
            /// </summary>
            CANT_PLACE,
            CAN_PLACE_ON_HORIZONTAL_SURFACE,
            CAN_PLACE_ON_VERTICAL_SURFACE
        }
        /// <summary>
        /// Recomputed each physics step while carrying; set to CANT_PLACE when an interact press
        /// goes to a snap position or an action.
        /// </summary>
        PlaceObjectStatus placeObjectStatus;
        /// <summary>
        /// Hit that made a placement possible, or null. DropObject reads its Value only in the two
        /// placement branches.
        /// </summary>
        RaycastHit? placeObjectRaycastHit;
    #endregion

        /// <summary>
        /// Countdown in seconds during which OnGUI shows whether debug keys are on.
        /// </summary>
        float debugInputEnabledMessageTimer = 0f;
    



	/// //
	/// Basic unity stuff
	/// //

	#region Awake, Start, Update

	void Awake() {
		Debug.Log("Player.Awake() [" + Utils.GetFullPathToObject(this.gameObject) + "] Current scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

		// A player already registered is destroyed immediately before this one takes the static
		// slot.
		if(instance != null)
		{
			Debug.LogError("There was already a Player at: " + Utils.GetFullPathToObject(instance.gameObject));
			DestroyImmediate(instance.gameObject);
		}
		instance = this;

		// Made unparented here and moved under the active rig when SetCameraMode runs below.
		subtitles = Instantiate(subtitlesPrefab) as GameObject;

		// Made hidden and kept from showing itself by distance; moved to the UI layer now, and
		// SetCameraMode later sets its layer by mode.
		tutorialPopUp = (Instantiate(tutorialPopUpPrefab) as GameObject).GetComponent<TutorialPopUp>();
		tutorialPopUp.activateByDistance = false;
		tutorialPopUp.startHidden = true;
		Utils.ChangeLayerForObjectAndChildren(tutorialPopUp.gameObject, LayerMask.NameToLayer("UI"));

		objectLocalization = Instantiate(objectLocalizationPrefab) as GameObject;
		objectLocalizationText = objectLocalization.GetComponentInChildren<Text>();
		// The prefab must contain a "LocalizationPopUp" child holding a "Background" child;
		// FindChild returns null otherwise and reading gameObject throws.
		objectLocalizationBg = objectLocalization.transform.FindChild("LocalizationPopUp").FindChild("Background").gameObject;
		objectLocalizationAnim = objectLocalization.GetComponent<ObjectLocalizationAnim>();
		HideObjectLocalization();

		excludeCarryLayers.Add("LeftEye");
		excludeCarryLayers.Add("RightEye");
		
		// Also collects the rotator on the root, so SetMouseLook covers body and head together.
		mouseRotators = gameObject.GetComponentsInChildren<SimpleMouseRotator>();
		fpc = GetComponent<FirstPersonCharacter>();
		
		// Falls back to a PlayerCameraEffects on the player object when none was assigned.
		if(cameraEffects == null)
		{
			cameraEffects = GetComponent<PlayerCameraEffects>();
		}
		
		// All four camera transforms must be assigned, because GetComponent is called on each of
		// them unconditionally.
		screenCameraCam = screenCamera.GetComponent<Camera>();
		vrCameraCam = vrCamera.GetComponent<Camera>();
		osvrCameraCam = osvrCamera.GetComponent<Camera>();
        steamVRCameraCam = steamVRCamera.GetComponent<Camera>();

		screenAudioListener = screenCamera.GetComponent<AudioListener>();
		vrAudioListener = vrCamera.GetComponent<AudioListener>();
		osvrAudioListener = osvrCamera.GetComponent<AudioListener>();
        steamVRAudioListener = steamVRCamera.parent.GetComponentInChildren<AudioListener>();

		// The flashlight leaves the player hierarchy and follows FlashlightPos, which stays at the
		// original mount point and moves with the player.
		flashlightPos = new GameObject("FlashlightPos").transform;
		flashlightPos.position = flashlight.transform.position;
		flashlightPos.parent = flashlight.transform.parent;
		flashlight.followPos = flashlightPos;
		flashlight.transform.parent = null;

		objectCarryJoint.detectCollisions = false;

		// Read before anything moves the carry root, so later drops reset to the authored
		// position.
		carryJointRootDefaultPos = objectCarryJointRoot.localPosition;
		oculusCarriedObjectTargetY = carryJointRootDefaultPos.y;
		
		bodyRotator = GetComponent<SimpleMouseRotator>();
		
		// Moves the spawn facing from the transform to the body rotator: the root's rotation
		// becomes identity and its former forward goes to bodyRotator.SetLookDir.
		if(autoRotateAtSpawn)
		{
			Vector3 oldLookDir = transform.forward;
			transform.rotation = Quaternion.identity;
			bodyRotator.SetLookDir(oldLookDir);
		}

		// Sets the starting room from whatever lies straight below the player.
		FindCurrentRoom();

        RegisterDebugKeys();

		// Example: a stored 0 (SCREEN_CAMERA) falls to the default case and stays on screen; a
		// stored 1 with a headset whose model contains "Vive" becomes STEAM_VR. No case here
		// selects OSVR.
		int modeInt = Settings.GetIntDefault("pollen_cameramode", -1);
		if(isFirstBoot)
		{
			// The first Awake of the process runs headset detection whatever mode was saved.
			modeInt = -1;
		}
		Debug.Log("VR Headset: " + VRDevice.model + " Loading mode: " + modeInt);

		switch(modeInt)
		{
			case -1:
			case 1:
			case 2:
			case 3:
				// false for changeGraphicsPreset keeps SetCameraMode from calling OptionsMenu
				// during Awake. Headsets whose model names neither Oculus nor Vive also get
				// STEAM_VR.
				if(VRDevice.isPresent)
				{
					if(VRDevice.model.Contains("Oculus"))
					{
						SetCameraMode(CameraMode.OCULUS_RIFT, false);
					}
					else if(VRDevice.model.Contains("Vive"))
					{
						SetCameraMode(CameraMode.STEAM_VR, false);
					}
					else
					{
						SetCameraMode(CameraMode.STEAM_VR, false);
					}
				}
				else
				{
					SetCameraMode(CameraMode.SCREEN_CAMERA, false);
				}
				break;
			default:
				SetCameraMode(CameraMode.SCREEN_CAMERA, false);
				break;
		}
		// Cleared so later scene loads in the same run honour the saved mode.
		isFirstBoot = false;
		/// //
		/// Tobii
		/// //
			m_tobii = GetComponent<TobiiInterface>();
	}
	
	
	/// <summary>
	/// Casts straight down with the non-player mask. A hit inside a RoomPortal is ignored, so the
	/// room does not change over a doorway; otherwise the nearest Room above the hit collider
	/// becomes current. No hit or no Room leaves currentRoom as it was.
	/// </summary>
	public void FindCurrentRoom()
	{
		RaycastHit info = new RaycastHit();
		Room startingRoom = null;
		
		if(Physics.Raycast(transform.position, Vector3.down, out info, Mathf.Infinity, GetNonPlayerLayerMask()))
		{
			if(info.collider.gameObject.GetComponentInParent<RoomPortal>() == null)
			{
				startingRoom = info.collider.gameObject.GetComponentInParent<Room>();
				
				if(startingRoom != null)
				{
					Debug.Log("Player: the current room is " + startingRoom);
					SetCurrentRoom(startingRoom);
				}
			}
		}
		
	}

    /// <summary>
    /// Registers the debug keys this class reads in Update and HandleDebugInput. Some keys are
    /// registered both with and without a modifier: Ctrl+F11 toggles fullscreen, plain F11 takes a
    /// cubemap.
    /// </summary>
    private void RegisterDebugKeys() {
        
        DebugInputManager.RequestKeyCode(KeyCode.PageUp, this, KeyCode.LeftControl, "Increase VR render scale");
        DebugInputManager.RequestKeyCode(KeyCode.PageDown, this, KeyCode.LeftControl, "Decrease VR render scale");
        DebugInputManager.RequestKeyCode(KeyCode.F11, this, KeyCode.LeftControl, "Toggle fullscreen");

        DebugInputManager.RequestKeyCode(KeyCode.F3, this, "Toggle gravity mode");
        DebugInputManager.RequestKeyCode(KeyCode.F5, this, "Toggle framerate counter");
        DebugInputManager.RequestKeyCode(KeyCode.F7, this, "Manual save");
        DebugInputManager.RequestKeyCode(KeyCode.F8, this, "Load latest save");
        DebugInputManager.RequestKeyCode(KeyCode.F11, this, "Cubemap screenshot");
        DebugInputManager.RequestKeyCode(KeyCode.F12, this, "Screenshot (Shift for super)");
        DebugInputManager.RequestKeyCode(KeyCode.F4, this, "Toggle flymode");
        DebugInputManager.RequestKeyCode(KeyCode.F9, this, "Rift transition / switch dimension");
        

        DebugInputManager.RequestKeyCode(KeyCode.Numlock, this, "Print debug input keys in editor");

        DebugInputManager.RequestKeyCode(KeyCode.B, this, KeyCode.LeftShift, "Toggle VR body rotation acceleration.");
        DebugInputManager.RequestKeyCode(KeyCode.H, this, KeyCode.LeftShift, "Toggle Oculus positional tracking body sync.");

        DebugInputManager.RequestKeyCode(KeyCode.Q, this, KeyCode.RightShift, "Teleport all quest items to current location.");

        DebugInputManager.RequestKeyCode(KeyCode.N, this, KeyCode.RightShift, "Reset Achievements.");
    }

    void Start() {
        // Makes sure the scene loader exists before LandingPodSounds reads its fade-in time.
        SceneLoader.CreateSceneLoaderIfNotExists();
        
        // Loads the saved field of view into the screen camera and the FOV targets.
        SetFov();
        
        // Seeds the movement and look history, so the first LateUpdate reports no movement and no
        // head turn.
        prevPos = transform.position;
        lastMove = Vector3.zero;
        prevLookDir = GetLookDir();
        prevForward = transform.forward;
        
        // Applies the current global gravity mode to the character and all head bobs.
        SetGravityMode(Gravity.GetMode());

        if(playLandingPodSounds && Utils.IsMainScene())
        {
            StartCoroutine(LandingPodSounds());
        }

		// In a VR mode and in a scene whose name contains "TheRoom", graphics preset 4 is applied.
		if(GetCameraMode() != CameraMode.SCREEN_CAMERA)
		{
			if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("TheRoom"))
			{
				if(OptionsMenu.instance != null)
				{
					OptionsMenu.instance.UpdatePreset(4);
				}
				else
				{
					Debug.LogError("OptionsMenu instance NULL");
				}
			}
		}
		// UpdateVRSettings runs once more half a second after Start, in addition to the call at
		// the end of SetCameraMode.
		Invoke("UpdateVRSettings", 0.5f);
	}

    /// <summary>
    /// Switches movement, look and head bob together. Enabling also hides and locks the cursor;
    /// disabling leaves the cursor as it is. The player capsule is frozen while controls are off.
    /// </summary>
    public void SetControls(bool isEnabled)
    {
        controlsEnabled = isEnabled;
        fpc.enabled = controlsEnabled;
        SetMouseLook(controlsEnabled);

        // StopHeabob runs in both directions, before the head bob's enabled flag changes.
        GetHeadBob().StopHeabob();
        
        GetHeadBob().enabled = controlsEnabled;
        
        if(isEnabled)
        {
            Utils.LockCursor(true);
            Utils.ShowCursor(false);
        }

        if(fpc.GetPlayerCapsule() != null)
        {
            fpc.GetPlayerCapsule().freeze = !isEnabled;
        }
    }

	/// <summary>
	/// Like SetControls without the look, cursor and controlsEnabled changes, so HasControls is
	/// unaffected.
	/// </summary>
	public void SetMovement(bool isEnabled)
	{
		fpc.enabled = isEnabled;
		GetHeadBob().StopHeabob();
        GetHeadBob().enabled = isEnabled;
		
		if(fpc.GetPlayerCapsule() != null)
		{
			fpc.GetPlayerCapsule().freeze = !isEnabled;
		}
	}

	public bool HasControls()
	{
		return controlsEnabled;
	}

	public void ForceCrouch(bool on)
	{
		fpc.forceCrouch = on;
	}

	public void UseGravity(bool gravity)
	{
		fpc.useGravity = gravity;
	}

	public void SetCrouchMode(bool isToggle)
	{
		fpc.toggleCrouch = isToggle;
	}

    public void SetBodyRotatorIgnoreInput(bool isIgnored)
    {
        bodyRotator.ignoreInput = isIgnored;
    }
	

	
	public bool IsInFlyMode()
	{
		return flyMode;
	}
    

	public CameraMode GetCameraMode()
	{
		return cameraMode;
	}
	

	/// <summary>
	/// Returns the cached camera for the current mode, or null when that camera has no Camera
	/// component.
	/// </summary>
	public Camera GetActiveCamera()
	{
		switch(cameraMode)
		{
			case CameraMode.SCREEN_CAMERA:
				if(screenCameraCam != null)
				{
					return screenCameraCam;
				}
				return null;
			case CameraMode.OCULUS_RIFT:
				if(vrCameraCam != null)
				{
					return vrCameraCam;
				}
				return null;
			case CameraMode.OSVR:
				if(osvrCameraCam != null)
				{
					return osvrCameraCam;
				}
				return null;
            case CameraMode.STEAM_VR:
                if (steamVRCameraCam != null)
                {
                    return steamVRCameraCam;
                }
                return null;
        }
		return null;
	}
	
	/// <summary>
	/// Builds a new list on every call; entries are null where a rig's camera has no Camera
	/// component.
	/// </summary>
	public List<Camera> GetAllCameras()
	{
		return new List<Camera>() { screenCameraCam, vrCameraCam, osvrCameraCam, steamVRCameraCam };
	}
    
	public Subtitles GetCurrentSubtitles() {
        return currentSubtitles;
    }

    public void SetCameraCollider(bool isEnabled) {
        cameraCollider.enabled = isEnabled;
    }

    /// <summary>
    /// Switches VR on or off, hides every rig, saves the resolved mode, then activates the chosen
    /// rig and points the camera, listener, head bob and UI at it. changeGraphicsPreset controls
    /// whether a VR mode applies graphics preset 4.
    /// </summary>
    public void SetCameraMode(CameraMode mode, bool changeGraphicsPreset = true)
    {
        Debug.Log("Setting camera mode to " + mode.ToString());

        // VR rendering is on for OCULUS_RIFT and STEAM_VR and turned off for SCREEN_CAMERA and
        // OSVR.
        if (mode == CameraMode.OCULUS_RIFT || mode == CameraMode.STEAM_VR) {
            if (!VRSettings.enabled) {
                VRSettings.enabled = true;
                Debug.Log("VR Settings: " + VRSettings.enabled);
            }
        } else if (VRSettings.enabled) {
            VRSettings.enabled = false;
        }
        
        Debug.Log("VR Enabled: " + VRSettings.enabled + ", VR Device name: " + VRDevice.model + ", present: " + VRDevice.isPresent);
        
        // Without a headset a VR request becomes SCREEN_CAMERA, and that fallback is what gets
        // saved below.
        if (!VRDevice.isPresent) {
            if (mode == CameraMode.OCULUS_RIFT || mode == CameraMode.STEAM_VR) {
                mode = CameraMode.SCREEN_CAMERA;
                VRSettings.enabled = false;
                Debug.LogWarning("Can't enable VR: No VR device detected.");
            }
        }
        


		// Every rig and camera is deactivated first, so exactly one is active after the switch
		// below.
		screenRig.SetActive(false);
		vrRig.SetActive(false);
		osvrRig.SetActive(false);
        steamVRRig.SetActive(false);

        screenCamera.gameObject.SetActive(false);
        vrCamera.gameObject.SetActive(false);
        osvrCamera.gameObject.SetActive(false);
        steamVRCamera.gameObject.SetActive(false);

		// All head bobs are disabled here; the one for the new mode is re-enabled after the
		// switch.
		for (int i = 0; i < headbobs.Length; i++)
        {
			headbobs[i].enabled = false;
		}
		
		// Persists the resolved mode and flushes at once, so the next Awake sees it.
		Settings.SetInt("pollen_cameramode", (int)mode);
		Settings.Flush();
		
		cameraMode = mode;

        switch (cameraMode) {
            // Screen mode: the head rotator drives look, the camera collider is off, and
            // subtitles, tutorial and localization hang directly under the camera.
            case CameraMode.SCREEN_CAMERA:
                screenRig.SetActive(true);
                screenCamera.gameObject.SetActive(true);
			
                currentAudioListener = screenAudioListener;

                headRotator.enabled = true;
                SetCameraCollider(false);

                cameraPos = screenCamera;
                cameraRotation = screenCamera;
                currentHeadbob = 0;
                SetSubtitlesTo(screenCamera.FindChild("Subtitles"));
                currentSubtitles = screenRig.GetComponentInChildren<Subtitles>();
                SetTutorialPopUpTo(screenCamera.transform.FindChild("Tutorial"));
                SetObjectLocalizationTo(screenCamera.transform.FindChild("Tutorial"));
                SetTeleportMove(true);
                Shader.DisableKeyword("SHADER_VR");
                roomCenter.SetActive(false);

                break;
            // Oculus mode: the headset drives the head, the camera collider is on, and the UI
            // hangs under the rig's "Subtitles" and "Tutorial" children.
            case CameraMode.OCULUS_RIFT:
                vrRig.SetActive(true);
                vrCamera.gameObject.SetActive(true);
			
                currentAudioListener = vrAudioListener;

                headRotator.enabled = false;
                SetCameraCollider(true);

                cameraPos = vrCamera;
                cameraRotation = vrCamera;
                currentHeadbob = 1;
                SetSubtitlesTo(vrRig.transform.FindChild("Subtitles"));
                currentSubtitles = vrRig.GetComponentInChildren<Subtitles>();
                SetTutorialPopUpTo(vrRig.transform.FindChild("Tutorial"));
                SetObjectLocalizationTo(vrRig.transform.FindChild("Tutorial"));
                SetTeleportMove(true);
                Shader.EnableKeyword("SHADER_VR");
                if (changeGraphicsPreset){
                    OptionsMenu.instance.UpdatePreset(4);
                }
                roomCenter.SetActive(true);

                break;
            // The OSVR camera object is active but its Camera component is turned off.
            case CameraMode.OSVR:
                osvrRig.SetActive(true);
                osvrCamera.gameObject.SetActive(true);
                osvrCameraCam.enabled = false;
                currentAudioListener = osvrAudioListener;

                headRotator.enabled = false;
                SetCameraCollider(true);

                cameraPos = osvrCamera;
                cameraRotation = osvrCamera;
                currentHeadbob = 2;
                SetSubtitlesTo(osvrRig.transform.FindChild("Subtitles"));
                currentSubtitles = osvrRig.GetComponentInChildren<Subtitles>();
                SetTutorialPopUpTo(osvrRig.transform.FindChild("Tutorial"));
                SetObjectLocalizationTo(osvrRig.transform.FindChild("Tutorial"));
                SetTeleportMove(true);
                Shader.EnableKeyword("SHADER_VR");
                if (changeGraphicsPreset){
                    OptionsMenu.instance.UpdatePreset(4);
                }
                roomCenter.SetActive(true);
                break;
            // SteamVR mode mirrors the Oculus case with its own rig, camera and listener, and head
            // bob index 3.
            case CameraMode.STEAM_VR:

                steamVRRig.SetActive(true);
                steamVRCamera.gameObject.SetActive(true);

                currentAudioListener = steamVRAudioListener;

                headRotator.enabled = false;
                SetCameraCollider(true);

                cameraPos = steamVRCamera;
                cameraRotation = steamVRCamera;
                currentHeadbob = 3;
                SetSubtitlesTo(steamVRRig.transform.FindChild("Subtitles"));
                currentSubtitles = steamVRRig.GetComponentInChildren<Subtitles>();
                SetTutorialPopUpTo(steamVRRig.transform.FindChild("Tutorial"));
                SetObjectLocalizationTo(steamVRRig.transform.FindChild("Tutorial"));
                SetTeleportMove(true);
                Shader.EnableKeyword("SHADER_VR");
                if (changeGraphicsPreset) {
                    OptionsMenu.instance.UpdatePreset(4);
                }
                roomCenter.SetActive(true);
                break;
        }


        // When the array has no entry for the mode, head bob 0 is used and an error is logged.
        if (headbobs.Length > currentHeadbob) {
            headbobs[currentHeadbob].enabled = true;
        } else {
            currentHeadbob = 0;
            headbobs[currentHeadbob].enabled = true;
            Debug.LogError("No headbob for camera: " + cameraMode + " Defaulting to 0");
        }

        // Lets the character component read the VR settings for the new mode.
        UpdateVRSettings();
    }

    /// <summary>
    /// TeleportMove's enabled state is taken from the "pollen_teleportation" setting; without a
    /// TeleportMove instance nothing happens.
    /// </summary>
    private void SetTeleportMove(bool enabled) {
        if (TeleportMove.instance != null) {
            TeleportMove.instance.enabled = Settings.GetBool("pollen_teleportation");
        }
    }
    
    /// <summary>
    /// The object is snapped to the new parent's pose before parenting, so it ends at the parent's
    /// origin; its sprites then get the layer and material for the current mode.
    /// </summary>
    private void SetSubtitlesTo(Transform newParent)
    {
        subtitles.transform.position = newParent.position;
        subtitles.transform.rotation = newParent.rotation;
        subtitles.transform.SetParent(newParent);
        UpdateTutorialSpriteLayers(subtitles.transform);
    }

    /// <summary>
    /// Same reparenting as SetSubtitlesTo, applied to the tutorial popup.
    /// </summary>
    private void SetTutorialPopUpTo(Transform newParent) {
        tutorialPopUp.transform.position = newParent.position;
        tutorialPopUp.transform.rotation = newParent.rotation;
        tutorialPopUp.transform.SetParent(newParent);
        UpdateTutorialSpriteLayers(tutorialPopUp.transform);
    }

    /// <summary>
    /// Same reparenting as SetSubtitlesTo, applied to the localization popup.
    /// </summary>
    private void SetObjectLocalizationTo(Transform newParent) {
        objectLocalization.transform.position = newParent.position;
        objectLocalization.transform.rotation = newParent.rotation;
        objectLocalization.transform.SetParent(newParent);
        UpdateTutorialSpriteLayers(objectLocalization.transform);
    }

    /// Updates the layer and the sprite material of all the tutorial sprites in the trans'es children.
    private void UpdateTutorialSpriteLayers(Transform trans) {
        // Includes inactive children, so hidden sprites also get the right material before they
        // are shown.
        SpriteRenderer[] sprites = trans.GetComponentsInChildren<SpriteRenderer>(true);

        // Set sprite layers
        if (cameraMode == CameraMode.SCREEN_CAMERA) {
            for (int i = 0; i < sprites.Length; i++) {
                sprites[i].material = tutorialSpriteUI;
            }

            // Screen mode puts the whole hierarchy on the "UI" layer; the VR modes below put it on
            // "Default".
            Utils.ChangeLayerForObjectAndChildren(trans.gameObject, "UI");
        } else {
            for (int i = 0; i < sprites.Length; i++) {
                sprites[i].material = tutorialSpriteVR;
            }

            Utils.ChangeLayerForObjectAndChildren(trans.gameObject, "Default");
        }
    }

    /// <summary>
    /// Fills the popup with both input texts, the action sprite and the button animations, then
    /// shows it. Nothing happens in the editor unless showTutorialsInEditor is set, nor while hand
    /// controls are active.
    /// </summary>
    public void ShowTutorial(string kbmText, string joyText, string buttonActionName, Sprite tutorialActionSprite, bool hideOnPress = true, int[] buttonAnims = null) {

        if ((Application.isEditor && !showTutorialsInEditor) || GetHandControlMode() != FirstPersonCharacter.HandControlMode.none) {
            return;
        }

        tutorialPopUp.currentButtonAnims = buttonAnims;
        tutorialPopUp.tutorialActionSprite = tutorialActionSprite;
        tutorialPopUp.hideOnPress = hideOnPress;
        tutorialPopUp.buttonActionName = buttonActionName;
        tutorialPopUp.SetTexts(kbmText, joyText);
        tutorialPopUp.Show();
    }

    /// <summary>
    /// Hides the popup only when it is showing.
    /// </summary>
    public void HideTutorial() {
        if (tutorialPopUp.showing) {
            tutorialPopUp.Hide();
        }
    }

    /// <summary>
    /// Deactivates the whole popup object; EnableTutorial reactivates it. Both do nothing before
    /// Awake has made the popup.
    /// </summary>
    public void DisableTutorial()
    {
        if (tutorialPopUp != null)
        {
            tutorialPopUp.gameObject.SetActive(false);
        }
    }

    public void EnableTutorial()
    {
        if (tutorialPopUp != null)
        {
            tutorialPopUp.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counts calls. With the limit at 1, the first call shows nothing and the second and later
    /// calls show the rotate tutorial, unless the player has been through a rift. Clearing
    /// isRotationReminderShown lets UpdateCarriedObject hide the reminder again on the next
    /// rotation.
    /// </summary>
    public void IncreaseRotationReminder() {
        rotationReminderCounter++;

        if (rotationReminderCounter > rotationReminderCounterLimit && !isPlayerRifted) {
            isRotationReminderShown = false;
            int[] buttonAnims = new int[] {
            (int)TutorialPopUp.ButtonAnimType.ROTATE_OBJECT,
            (int)TutorialPopUp.ButtonAnimType.MOUSE_MOVEMENT
        };

            ShowTutorial("Rotate: kbmaction", "Rotate: joyaction", "Rotate", tutorialRotateAction, false, buttonAnims);
        }
    }

    /// <summary>
    /// Passes the gravity mode to the character and to every head bob, whichever one is active.
    /// </summary>
    public void SetGravityMode (Gravity.Mode mode) {
        fpc.SetGravityMode(mode);

		foreach(FirstPersonHeadBob headBob in headbobs) {
			headBob.SetGravityMode(mode);
		}
       
    }

    public void SetGravityMultiplier (float mul) {
        fpc.gravityMultiplier = mul;
    }

    public void SetMovementMultiplier (float value) {
        fpc.SetMovementMultiplier(value);
    }

    /// <summary>
    /// Returns the head bob chosen by SetCameraMode.
    /// </summary>
    public FirstPersonHeadBob GetHeadBob () {
        return headbobs[currentHeadbob];
    }
    
    public AudioListener GetAudioListener() {
        return currentAudioListener;
    }

	public FirstPersonCharacter.VRRotation GetVRRotation()
	{
		return fpc.vrRotation;
	}

	/// <summary>
	/// Reports none in SCREEN_CAMERA mode or when the character has hand controls off, so screen
	/// play always uses the carry-joint path.
	/// </summary>
	public FirstPersonCharacter.HandControlMode GetHandControlMode()
	{
		if(!fpc.isHandControls || GetCameraMode() == CameraMode.SCREEN_CAMERA)
		{
			return FirstPersonCharacter.HandControlMode.none;
		}
		return fpc.handControlMode;
	}

	/// <summary>
	/// Snap turning is reported only in OCULUS_RIFT mode.
	/// </summary>
	public bool GetIsSnapTurning()
	{
		return fpc.isSnapTurning && cameraMode == CameraMode.OCULUS_RIFT;
	}

	public float GetSnapTurnAmount()
	{
		return fpc.snapTurnAmount;
	}

    public void UpdateVRSettings () {
        fpc.UpdateVRSettings();
    }

    public Room GetCurrentRoom () {
        return currentRoom;
    }

    /// <summary>
    /// True only while standing on a platform that moved more than 0.01 since the previous frame.
    /// </summary>
    public bool IsPlatformMoving () {
        if(platform != null && isPlatformMoving)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null room is logged and ignored. The global gravity mode is switched only when the new
    /// room's mode differs from the current one.
    /// </summary>
    public void SetCurrentRoom (Room room)
    {
        if(room == null)
        {
            Debug.LogError("Trying to set current room as NULL");
            return;
        }
        currentRoom = room;

        if (currentRoom.gravityMode != Gravity.GetMode())
        {
            Gravity.SetMode(currentRoom.gravityMode, false);
        }
    }

    void Update()
    {
        // Hold 1 and 0 together to toggle the debug keys
        if((Input.GetKeyDown(KeyCode.Alpha1) && Input.GetKey(KeyCode.Alpha0)) || (Input.GetKey(KeyCode.Alpha1) && Input.GetKeyDown(KeyCode.Alpha0)))
        {
            // Flipping the shared flag switches every key registered through DebugInputManager;
            // the timer shows the new state for 2 seconds.
            DebugInputManager.debugInputEnabled = !DebugInputManager.debugInputEnabled;
            debugInputEnabledMessageTimer = 2f;
            Debug.Log("Debug input enabled: " + DebugInputManager.debugInputEnabled);
        }

        // Numlock prints the registered debug keys.
        if(DebugInputManager.GetKeyDown(KeyCode.Numlock, this))
        {
            DebugInputManager.PrintRegisteredDebugKeys();
        }

        // While a menu or confirmation dialog is open, screen mode shows an unlocked cursor and VR
        // keeps it hidden and locked; eye-tracked extended view is paused until the menus close.
        if(MainMenu.instance != null)
        {
            if(MainMenu.instance.IsAnyMenuShowing() || ConfirmationDialog.isConfirmDialogShown)
            {
                Utils.ShowCursor(cameraMode == CameraMode.SCREEN_CAMERA);
                Utils.LockCursor(cameraMode != CameraMode.SCREEN_CAMERA);
                m_useExtendedView = false;
            }
            else
            {
                Utils.ShowCursor(false);
                Utils.LockCursor(true);
                m_useExtendedView = true;
            }
        }

        // Turns every rotator toward the locked target each frame, which overrides mouse look
        // while the lock lasts.
        if(objectToLookAt != null)
        {
            Vector3 lookDir = (objectToLookAt.transform.position - GetCameraPos()).normalized;

            for(int i = 0; i < mouseRotators.Length; i++)
            {
                SimpleMouseRotator rotator = mouseRotators[i];
                if(rotator != null)
                {
                    rotator.SetLookDir(lookDir);
                }
            }
        }

        // Held: the timer grows by the frame time. Released: only a flag is set, and LateUpdate
        // clears the timer at its end, after the throw code has read the hold time.
        if(PlayerInput.instance.GetInteract())
        {
            interactButtonHeldTimer += Time.deltaTime;
        }
        else if(PlayerInput.instance.GetInteractUp())
        {
            resetinteractButtonHeldTimer = true;
        }

        // Refreshes the platform under the player and, when it changes or no room is known yet,
        // takes the room from the platform's parents.
        if(fpc != null)
        {
            platform = fpc.GetPlatform();

            if(platform != null)
            {
                if(platform != lastPlatform || currentRoom == null)
                {
                    // Platforms inside a RoomPortal are skipped, so walking through a doorway
                    // keeps the current room until the next room's floor is reached.
                    if(Utils.GetComponentFromParent<RoomPortal>(platform.transform) == null)
                    {
                        // May be null; SetCurrentRoom then logs an error and keeps the old room.
                        Room platformRoom = platform.GetComponentInParent<Room>();

                        if(platformRoom != currentRoom)
                        {
                            Debug.Log("Setting new current room", platform.gameObject);
                            SetCurrentRoom(platformRoom);
                        }
                    }
                }

                lastPlatform = platform;
                // A move of more than 1 cm since the last frame counts as moving; IsPlatformMoving
                // blocks opening the inventory.
                isPlatformMoving = Vector3.Distance(platform.transform.position, lastplatformPos) > 0.01f;
                lastplatformPos = platform.transform.position;
            }
        }

        // The flashlight toggles only while the main menu exists and no menu is open; the body
        // light follows it.
        if(flashlight != null && PlayerInput.instance.GetFlashlightDown() && MainMenu.instance != null && !MainMenu.instance.IsAnyMenuShowing())
        {
            flashlight.Toggle();
            bodylight.enabled = flashlight.GetEnabled();

            if(flashlight.GetEnabled())
            {
                Sound.PlaySound("flashlight_on", 0.03f);
            }
            else
            {
                Sound.PlaySound("flashlight_off", 0.03f);
            }
        }

        if(Inventory.instance != null)
        {
            // Opens the inventory when it is closed, the platform is still, the player is
            // grounded, on stairs or has the camera rig detached, and no menu is open. A press
            // while it is open closes it. MainMenu.instance must exist here.
            if(PlayerInput.instance.GetInventoryDown() && !Inventory.instance.IsShowing() && !IsPlatformMoving()
                && (fpc.grounded || fpc.IsClimbingStairs() || !fpc.rigAttached) && !MainMenu.instance.IsAnyMenuShowing())
            {
                Inventory.instance.Show();
            }
            else if(PlayerInput.instance.GetInventoryDown() && Inventory.instance.IsShowing())
            {
                Inventory.instance.Hide();
            }
        }

        // Zoom targets 40 degrees. Running faster than RUNNING_FOV_MIN_MAGNITUDE then replaces
        // that with default + 5, even while zooming: with a default of 70 the target becomes 75.
        targetFov = PlayerInput.instance.GetZoom() ? 40f : defaultFov;
        targetFov = (IsRunning() && fpc.GetWalkingVelocity().magnitude > RUNNING_FOV_MIN_MAGNITUDE) ? defaultFov + 5f : targetFov;

        // FOV, health and freeze run every frame after the input checks above.
        UpdateFov();
        UpdateHealth();
        UpdateFreeze();

        if(PlayerInput.instance.GetResetTrackingDown())
        {
            // Recenters headset tracking through InputTracking.Recenter.
            ResetOrientation();
        }

        HandleDebugInput();

        // With hand controls and a detached rig, the body follows the headset
        if(GetCameraMode() == CameraMode.STEAM_VR || GetCameraMode() == CameraMode.OCULUS_RIFT)
        {
            // With hand controls and a detached rig, the player root is kept 0.5 below the camera
            // and turned to the headset's flat yaw.
            if(GetHandControlMode() != FirstPersonCharacter.HandControlMode.none && !fpc.rigAttached)
            {
                transform.position = GetCameraPos() + Vector3.down * 0.5f;

                Vector3 flatLookDir = GetLookDir();
                flatLookDir.y = 0;
                flatLookDir.Normalize();

                // Looking straight up or down gives a zero flat direction; the previous facing is
                // then kept.
                if(flatLookDir.sqrMagnitude > 0)
                {
                    transform.forward = flatLookDir;
                }
            }
        }

        // Falling below y = -400 kills the player as a fall.
        if(transform.position.y < -400f)
        {
            Die(DeathType.FALL);
        }
    }

    public void ResetOrientation()
    {
        InputTracking.Recenter();
    }
    
	#endregion

	
	/// //
	/// CARRIED OBJECTS
	/// //

	#region Carried Objects

	void FixedUpdate()
	{
		// The carry-joint path runs only without hand controls; with hand controls the Hand
		// components carry objects.
		if(GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
		{
			// Position follow first, then rotation, carry height, distance, drops and placement in
			// UpdateCarriedObject.
			UpdateCarriedPos();
			UpdateCarriedObject();
		}
	}

	/// <summary>
	/// Pulls the carried object toward the joint by interpolation instead of forces, clearing its
	/// velocities so physics does not fight the pull.
	/// </summary>
	void UpdateCarriedPos() 
	{
		if (carriedObject.go != null && carriedObject.rigidbody != null) {

			float distance = Vector3.Distance (carriedObject.go.transform.position, objectCarryJoint.transform.position);
            // Collisions turn on only within 0.05 of the joint. UpdateCarriedObject runs right
            // after and turns them on anyway once carryTime passes 0.5 s, so this distance rule
            // governs only the first half second.
            carriedObject.rigidbody.detectCollisions = distance < OBJECT_PICKUP_SPHERECAST_RADIUS_MIN;

			carriedObject.rigidbody.velocity = Vector3.zero;
			carriedObject.rigidbody.angularVelocity = Vector3.zero;

			// Follow speed is twice the gap, clamped to 5..8: a 0.3 gap gives 5, a 4 gap gives 8.
			// At a 0.02 s step and speed 5 the object closes 10% of the gap per step.
			float followSpeed = Mathf.Clamp (distance * 2, 5, 8);

			Vector3 followDir = Vector3.Lerp (carriedObject.go.transform.position, objectCarryJoint.transform.position, followSpeed * Time.deltaTime);
			carriedObject.go.transform.position = followDir;
		}
	}

	/// <summary>
	/// Radius for the interaction sphere cast, chosen from how closely the camera looks along the
	/// world X axis rather than the player's own axes. Looking along X gives rightness 1 and radius
	/// 0.05; along Z gives 0 and 0.1; at 45 degrees rightness is about 0.707 and the radius about
	/// 0.065.
	/// </summary>
	float GetObjectPickupRadius()
	{
		Vector3 camDir = Player.instance.GetActiveCamera().transform.forward;
		float rightness = Vector3.Dot(camDir, Vector3.right);
		rightness = Mathf.Abs(rightness);

		return Mathf.Lerp(OBJECT_PICKUP_SPHERECAST_RADIUS_MAX, OBJECT_PICKUP_SPHERECAST_RADIUS_MIN, rightness);
	}


	/// <summary>
	/// True only while the carry-joint item reports secondary use; LateUpdate then ignores interact
	/// presses.
	/// </summary>
	bool IsInSecondaryUse()
	{
		if(carriedObject != null && carriedObject.collectable != null && carriedObject.collectable.IsInSecondaryUse())
		{
			return true;
		}
		
		return false;
	}

    
	void LateUpdate()
	{
		// Interaction rays, natural interactions, crosshair and interact presses run only without
		// hand controls; otherwise the target is cleared below.
		if(GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
		{
			// Order matters: the ray picks targetedInteraction, which the natural-interaction and
			// press handling below then read in the same frame.
			UpdateInteractionRay();
			UpdateNaturalInteractions();

			UpdateCrosshair();



			// Presses are ignored during secondary use, a rift transition or inventory stashing,
			// or while interaction is disabled. Inventory.instance must exist here.
			if (!IsInSecondaryUse () && !IsRiftTransitioning() && !Inventory.instance.IsStashing() && enableInteraction) {
				
				// A targeted snap position takes priority over any other interaction; it snaps
				// only when nothing is snapped there yet.
				if (PlayerInput.instance.GetInteractDown() && targetedSnapPosition != null) {

                    if (targetedSnapPosition.GetSnappedbject() == null) {
                        placeObjectStatus = PlaceObjectStatus.CANT_PLACE;

                        targetedSnapPosition.SnapObject ();
                    }
						
				} else if (PlayerInput.instance.GetInteractDown () && targetedInteraction != null) {
					
					// Only pickup if nothing is carried or the targeted object is usable when carrying.
					
					bool usableWhenCarrying = !IsCarryingObject () || targetedInteraction.usableWhenCarryingItem;
					
					// Either nothing is carried, the target allows use while carrying, or it uses
					// the native interface.
					if (usableWhenCarrying || targetedInteraction.useNativeInterface) {

						// A collectable is picked up only with empty hands; otherwise an enabled
						// non-native target runs its Action, and a disabled one plays its disabled
						// sound and sends its callback message. An enabled native-interface target
						// gets nothing here.
						if (targetedInteraction is Collectable && !IsCarryingObject()) {

							Pickup (targetedInteraction as Collectable);

						} else if (!targetedInteraction.disabled && !targetedInteraction.useNativeInterface) {
							
							placeObjectStatus = PlaceObjectStatus.CANT_PLACE;
							
							targetedInteraction.Action ();
							
						} else if (targetedInteraction.disabled) {
							
							if (targetedInteraction.disabledSound != null && targetedInteraction.disabledSound.Length > 0) {
								
								Sound.PlaySound (targetedInteraction.disabledSound, targetedInteraction.gameObject);
							}
							
							// The callback is sent only when both a target object and a non-empty
							// message name are set.
							if (targetedInteraction.disabledCallbackTarget != null && targetedInteraction.disabledCallbackMessage != null && targetedInteraction.disabledCallbackMessage.Length > 0) {
								
								targetedInteraction.disabledCallbackTarget.SendMessage (targetedInteraction.disabledCallbackMessage);
							}
						}
					}
					
				} else if ((IsCarryingObject() || droppingObject)&& !IsInteracting() && !IsRiftTransitioning()) {
					
					// Drop
					
					if (PlayerInput.instance.GetInteractDown ()) {
						
						// The press that picked an object up took the branch above, so
						// droppingObject stays false for it and releasing that press does not drop
						// the object.
						droppingObject = true;
					}
					
					// carryTime above 0 means at least one physics step has run since pickup.
					if (droppingObject && carriedObject.carryTime > 0 && PlayerInput.instance.GetInteractUp ()) {
						
						float throwForce = 0;
						
						if (carriedObject.collectable.throwable && interactButtonHeldTimer > THROW_BUTTON_HOLD_MIN_TIME) {
							// Scales the hold into 0..1 between the two limits. A 0.5 s hold gives
							// 0.5, so 5.5 under EARTH gravity and 1.375 elsewhere; a 1 s hold is
							// capped at 1 and gives 11 or 2.75.
							float interactButtonHeldTimerScaled = ((Mathf.Min(interactButtonHeldTimer, THROW_BUTTON_HOLD_MAX_TIME) - THROW_BUTTON_HOLD_MIN_TIME)/(THROW_BUTTON_HOLD_MAX_TIME - THROW_BUTTON_HOLD_MIN_TIME));

							throwForce = interactButtonHeldTimerScaled * ((Gravity.GetMode() != Gravity.Mode.EARTH) ? THROW_FORCE_MULTIPLIER_OUTSIDE : THROW_FORCE_MULTIPLIER);
						}
						
						// If DropObject returns early (not droppable, or pressed against something
						// with no placement), droppingObject stays set and the next release tries
						// again.
						DropObject (throwForce);
					}
				}
			}
		}
		else
		{
			targetedInteraction = null;
		}

		// Head turning builds up toward a cloth rustle; 70% of triggers play it, on a random side,
		// unless one is already playing.
		if(enableFoleySounds)
		{
			clothFoleyTrigger += (2f - (Vector3.Dot(GetLookDir(), prevLookDir) + 1));
			
			if(clothFoleyTrigger > 0.03f)
			{
				clothFoleyTrigger = 0;
				if(UnityEngine.Random.value < 0.7f && !Sound.IsSoundPlaying("cloth_move"))
				{
					Sound.PlaySound("cloth_move", (UnityEngine.Random.value < 0.5f) ? leftClothAudioPos : rightClothAudioPos, GetClothFoleyVolume());
				}
			}
			clothFoleyTrigger -= Time.deltaTime * 2f;
			
			if(clothFoleyTrigger < 0)
			{
				clothFoleyTrigger = 0;
			}
		}

		// Bookkeeping runs after all the logic above, so it describes this frame for the readers
		// of the next frame.
		lastMove = transform.position - prevPos;
		prevPos = transform.position;
        
		prevForward = transform.forward;
		prevLookDir = GetLookDir();

        // Cleared every frame, so a snap position must be targeted again each frame.
        if (targetedSnapPosition != null) {
                targetedSnapPosition = null;
        }

		// The hold timer is cleared only after the release frame has read it above.
		if(resetinteractButtonHeldTimer)
		{
			resetinteractButtonHeldTimer = false;
			interactButtonHeldTimer = 0;
		}
	}

	#endregion

	
	/// //
	/// NATURAL INTERACTIONS
	/// //

	#region NaturalInteractions

	public void StartNaturalInteraction(NaturalInteraction ni)
	{
		// Makes ni current and starts it directly, without the targeting and input checks of
		// UpdateNaturalInteractions.
		naturalAction = ni;
		naturalAction.StartInteraction(null);
	}
	
	/// <summary>
	/// A press on a targeted, selectable, enabled natural interaction starts it when none is
	/// active, or steps it when it is the active one. With no press handled, an active one keeps
	/// stepping while interact is held and DisableWhenOutsideCollider is false; otherwise it is
	/// stopped and cleared.
	/// </summary>
	void UpdateNaturalInteractions()
	{
		bool gotInput = false;
		
		if(enableInteraction)
		{
			if (targetedInteraction != null && targetedInteraction is NaturalInteraction && PlayerInput.instance.GetInteractDown() && targetedInteraction.selectable && !targetedInteraction.disabled)
			{
				if(naturalAction == null)
				{
					naturalAction = (targetedInteraction as NaturalInteraction);
					naturalAction.StartInteraction(null);
					gotInput = true;
				}
				else if(naturalAction == targetedInteraction as NaturalInteraction)
				{
					naturalAction.Interact();
					gotInput = true;
				}
			}
		}
		
		// A press on a different natural interaction while one is active is not handled above; the
		// button is held on that frame, so the current one simply continues.
		if(!gotInput && naturalAction != null)
		{
			if(!naturalAction.DisableWhenOutsideCollider() && PlayerInput.instance.GetInteract())
			{
				naturalAction.Interact();
				gotInput = true;
			}
			else
			{
				naturalAction.StopInteraction();
				naturalAction = null;
			}
		}
	}

	#endregion



	/// //
	/// OCULUS TOGGLE
	/// //

	#region Oculus
	
	public void ToggleOculus()
	{
		// Switches between screen and OCULUS_RIFT; from OSVR or STEAM_VR it goes to screen.
		// Without a headset SetCameraMode falls back to screen anyway.
		if(GetCameraMode() == CameraMode.SCREEN_CAMERA)
		{
			SetCameraMode(CameraMode.OCULUS_RIFT);
		}
		else
		{
			SetCameraMode(CameraMode.SCREEN_CAMERA);
		}
	}

	#endregion

    // MOUSE RAYCASTER

    #region Interaction Update

    public Transform m_flashLightTransform;
    /// <summary>
    /// Public for other scripts.
    /// </summary>
    public ExtendedViewFirstPersonNeck m_tobiiExtendedViewComponent;
    /// <summary>
    /// Shrinks the gaze sphere cast to a tenth of the normal pickup radius.
    /// </summary>
    public bool m_shrinkTobiiSelectionOverride;
    /// <summary>
    /// Set during gaze selection when a target is snapped; cleared at the start of each interaction
    /// update.
    /// </summary>
    public bool m_snapCrosshair;
    bool m_snapCrosshairPrevFrame;
    [HideInInspector] public GameObject m_tobiiDebugObject;
    /// <summary>
    /// Switched off by Update while menus are open; gaze selection and the gaze check in
    /// UpdateCrosshair depend on it.
    /// </summary>
    public bool m_useExtendedView = true;

    void UpdateInteractionRay()
    {

        // The previous frame's value lets gaze selection notice the frame a snapped target is
        // lost.
        m_snapCrosshairPrevFrame = m_snapCrosshair;

        // This is updated by tobii when we grab the object.
        m_snapCrosshair = false;

        // First check if we can interact with something at the center of the screen.
        bool interactableFoundinCenter = true;

        /// //
        /// RAY
        /// //
        if (!IsInteracting())
        {
            // Skipped while interacting, so the current target is kept during a natural or hand
            // interaction.
            Vector3 camPos = GetCameraPos();
            Vector3 camDir = cameraRotation.forward;

            // The target is rebuilt from scratch every frame.
            if (targetedInteraction != null)
            {
                targetedInteraction = null;
            }

            // Stays at the camera unless the direct ray hits, in which case sphere hits are ranked
            // by distance from that hit point.
            Vector3 targetPos = camPos;
            float closestPlayerInteractionDistance = 1000;

            // Reach is 2 forward plus the vertical part of the look, clamped to the capsule's
            // span. With capsule height 1.8, centre at y 0.9 and camera at 1.6, the span is
            // -1.6..0.2: looking straight down gives sqrt(4 + 2.56) = 2.56, looking level gives 2.
            Vector3 planarLookDir = Vector3.Project(GetLookDir() * OBJECT_INTERACT_DISTANCE, Vector3.up);

            // Clamp the vertical reach between the feet and the top of the capsule
            float halfHeight = GetPlayerCapsule().GetHeight() * 0.5f;
            planarLookDir.y = Mathf.Clamp(planarLookDir.y, -(GetCameraPos().y - (transform.position.y - halfHeight)), transform.position.y + halfHeight - GetCameraPos().y);
            Vector3 rayInteractionDir = Vector3.forward * OBJECT_INTERACT_DISTANCE + planarLookDir;
            float interactDistance = rayInteractionDir.magnitude;

            RaycastHit info;
            // Finds the object straight under the crosshair.
            if (Physics.Raycast(camPos, camDir, out info, interactDistance, GetInteractionLayerMask())) {
                targetPos = info.point;
            }

            float sphereCastRadius = GetObjectPickupRadius();

            raycastHits.Clear();
            // The cast length is shortened by the radius, so the sphere's far edge stops at the
            // reach.
            raycastHits.AddRange(Physics.SphereCastAll(camPos, sphereCastRadius, camDir, interactDistance - sphereCastRadius, GetInteractionLayerMask()));

            // if we are showing the inventory then the targeted interaction should be null
            if (Inventory.instance.IsShowing() || !Crosshair.aimAssist) {
                // With the inventory open or aim assist off the sphere results are dropped,
                // leaving only the direct hit.
                raycastHits.Clear();
            }
            
            // If we catch something with the initial raycast, add it to the results list.
            if (info.collider != null) {
                // The direct hit joins the candidates, so a thin object straight under the
                // crosshair can still be chosen.
                raycastHits.Add(info);
            }

            for (int i = 0; i < raycastHits.Count; i++) {
                RaycastHit hit = raycastHits[i];

                PlayerInteraction interaction = PlayerInteraction.GetInteractionForCollider(hit.collider);

                if (interaction != null) {
                    // Ranked by distance to the crosshair hit, so the object under the crosshair
                    // wins over one merely grazed by the sphere.
                    float dist = Vector3.Distance(targetPos, hit.point);

                    if (dist < closestPlayerInteractionDistance) {

                        // Line-of-sight check: the ray stops 1 mm short of the hit point, so only
                        // something in between counts as a blocker.
                        float dist2cam = Vector3.Distance(GetCameraPos(), hit.point) - 0.001f;

                        // Skip hits that are blocked by something between them and the camera
                        Vector3 rayDir = hit.point - (camPos);
                        Vector3 rayDirNorm = rayDir.normalized;

                        if (Physics.Raycast(camPos, rayDirNorm, out info, dist2cam, GetInteractionLayerMask())) {
                            continue;
                        }

                        // While carrying, only targets usable when carrying or with a native
                        // interface remain.
                        if (IsCarryingObject() && !interaction.usableWhenCarryingItem && !interaction.useNativeInterface) {
                            continue;
                        }

						// ignore the already attached ladder if climbing
						if(IsLaddering() && interaction.GetComponentInChildren<Ladder>() != null && interaction.GetComponentInChildren<Ladder>().gameObject == fpc.ladder)
						{
							// The ladder being climbed is not targeted again.
							continue;
						}

                        // With eye selection on, a centre candidate is accepted only while the
                        // gaze is near the screen centre.
                        if (GameplayMenu.useEyeSelect) {
                            if (!IsCursorInTheMiddle()) {
                                continue;
                            }
                        }

                        // The closest accepted hit wins. Selecting it here also keeps the gaze
                        // fallback below from running.
                        closestPlayerInteractionDistance = dist;
                        targetedInteraction = interaction;

                        //Interactable found in center, no need to anything else.
                        interactableFoundinCenter = false;
                    }
                }
            }
        }

        // Tobii eyetracking dimension picking
        if (interactableFoundinCenter && !IsCursorInTheMiddle() && Settings.GetBool("pollen_tobiiselect") && m_useExtendedView) {
            // Runs only when the centre ray selected nothing, the gaze is away from the centre,
            // "pollen_tobiiselect" is on and extended view is active.
            UpdateTobiiEyetrack();
        }

        // A debug object, when assigned, follows the gaze point.
        GameObject debugObj = Player.instance.m_tobiiDebugObject;
        if (debugObj != null && m_tobii != null) {
            Vector3 gazePos = m_tobii.LookAtPosition;
            debugObj.transform.position = gazePos;
        }
    }

    /// <summary>
    /// True when the gaze lies within 0.1 viewport units of the centre or gaze is not being
    /// tracked; e.g. a gaze at (0.55, 0.55) is 0.071 away and counts as centred. Without an eye
    /// tracker it logs and returns false.
    /// </summary>
    private bool IsCursorInTheMiddle() {
        if (m_tobii == null) {
            Debug.LogError("No tobii assigned.");
            return false;
        }

        Vector3 gazeViewportPoint = Player.instance.GetActiveCamera().WorldToViewportPoint(m_tobii.LookAtPosition);
        Vector3 viewportCenter = new Vector3(0.5f, 0.5f, gazeViewportPoint.z);
        float screenDistanceToCenter = (viewportCenter - gazeViewportPoint).magnitude;

        return screenDistanceToCenter < 0.1f || !(EyeTracking.GetGazeTrackingStatus().Status == Tobii.EyeTracking.GazeTrackingStatus.GazeTracked);
    }

    /// <summary>
    /// Picks a target along the gaze ray: sphere cast, line-of-sight check, a 2 m reach test on the
    /// target's bounds, then the hit closest to the camera.
    /// </summary>
    private void UpdateTobiiEyetrack() {
        Ray gazeLookAtRay = Player.instance.GetActiveCamera().ScreenPointToRay(Player.instance.GetActiveCamera().WorldToScreenPoint(m_tobii.LookAtPosition));

        Vector3 tobiiInteractDir = gazeLookAtRay.direction;
        // Gaze reach starts from 7 instead of OBJECT_INTERACT_DISTANCE, with the same vertical
        // clamp to the capsule span.
        float tobiinteractDistance = 7.0f;

        Vector3 planarTobiiDir = Vector3.Project(tobiiInteractDir * tobiinteractDistance, Vector3.up);

        // Clamp the gaze to the height of the player capsule
        float halfHeight = GetPlayerCapsule().GetHeight() * 0.5f;
        planarTobiiDir.y = Mathf.Clamp(planarTobiiDir.y, -(GetCameraPos().y - (transform.position.y - halfHeight)), transform.position.y + halfHeight - GetCameraPos().y);
        Vector3 gazeInteractionDir = Vector3.forward * tobiinteractDistance + planarTobiiDir;
        float interactDistance = gazeInteractionDir.magnitude;

        float sphereCastRadius = GetObjectPickupRadius() * (m_shrinkTobiiSelectionOverride ? 0.1f : 1.0f);
        raycastHits.Clear();
        raycastHits.AddRange(Physics.SphereCastAll(GetCameraPos(), sphereCastRadius, tobiiInteractDir, interactDistance - sphereCastRadius, GetInteractionLayerMask()));

        float closestInteractionDistance = float.MaxValue;
        for (int i = 0; i < raycastHits.Count; i++) {

			RaycastHit tempHit = new RaycastHit();

			float dist2cam = Vector3.Distance(GetCameraPos(), raycastHits[i].point) - 0.001f;

			Vector3 rayDir = (raycastHits[i].point - GetCameraPos()).normalized;

			// Skips hits with something between them and the camera, as in the centre ray.
			if (Physics.Raycast(GetCameraPos(), rayDir, out tempHit, dist2cam, GetInteractionLayerMask())) {
				continue;
			}

			Vector3 closestPointOnTargetCollider = raycastHits[i].collider.ClosestPointOnBounds(GetCameraPos());

			// Compares squared lengths against 2 * 2 = 4, so the target's nearest bounds point
			// must lie within 2 of the camera.
			if((closestPointOnTargetCollider - GetCameraPos()).sqrMagnitude >= OBJECT_INTERACT_DISTANCE * OBJECT_INTERACT_DISTANCE)
			{
				continue;
			}

            float distToCam = Vector3.Distance(raycastHits[i].point, GetCameraPos());
            if (distToCam < closestInteractionDistance) {
                tempHit = raycastHits[i];
                PlayerInteraction interaction = PlayerInteraction.GetInteractionForCollider(tempHit.collider);

                if (interaction != null) {

                    // Gaze picks only with empty hands or while a quest item is carried, and snaps
                    // the crosshair to the pick.
                    if (!IsCarryingObject() || IsCarryingQuestItem()) {
                        // snap crosshair to selected object.
                        m_snapCrosshair = true;

                        closestInteractionDistance = distToCam;
                        targetedInteraction = interaction;
                    }
                }
            }
		}

        // On the frame a snapped gaze target is lost, the crosshair is hidden.
        if (!m_snapCrosshair && m_snapCrosshairPrevFrame) {
            // If we don't see something we want to select, hide the cross-hair
            Crosshair.HideCrosshairThisFrame();
        }
    }

    /// <summary>
    /// Without hand controls an active natural interaction counts; with hand controls either hand
    /// does.
    /// </summary>
    public bool IsInteracting()
    {
        if(GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
        {
            return naturalAction != null;
        }

        return leftHand.IsInteracting() || rightHand.IsInteracting();
    }

    /// <summary>
    /// Shows the dot crosshair when a selectable, active interaction lies within a 0.35 sphere cast
    /// and nothing is held or in use; a targeted snap position shows the inventory icon instead.
    /// With no hits at all it is hidden.
    /// </summary>
    void UpdateCrosshair()
    {
        if(!enableInteraction)
        {
            Crosshair.ShouldShowThisFrame(0);
            return;
        }
        if(targetedSnapPosition != null)
        {
            Crosshair.SetHandIconType(Crosshair.HandIconType.inventoryYes);
            Crosshair.ShouldShowThisFrame(1);
            return;
        }

        Vector3 planarLookDir = Vector3.Project(GetLookDir() * OBJECT_INTERACT_DISTANCE, Vector3.up);
        
        float halfHeight = GetPlayerCapsule().GetHeight() * 0.5f;
        planarLookDir.y = Mathf.Clamp(planarLookDir.y, -(GetCameraPos().y - (transform.position.y - halfHeight)), transform.position.y + halfHeight - GetCameraPos().y);
        Vector3 rayInteractionDir = Vector3.forward * OBJECT_INTERACT_DISTANCE + planarLookDir;
        float interactDistance = rayInteractionDir.magnitude;


        // Uses the non-player mask and a fixed 0.35 radius rather than the interaction mask and
        // pickup radius.
        RaycastHit[] hits = Physics.SphereCastAll(GetCameraPos(), 0.35f, cameraRotation.forward, interactDistance - 0.35f, GetNonPlayerLayerMask());

        if (hits.Length > 0) {
            for (int i = 0; i < hits.Length; i++) {
                RaycastHit hit = hits[i];
                PlayerInteraction interaction = hit.collider.gameObject.GetComponent<PlayerInteraction>();

                if (interaction == null) {
                    interaction = hit.collider.gameObject.GetComponentInParent<PlayerInteraction>();
                }

                if (!(interaction is Collectable) && hit.distance > interactDistance - 0.35f) {
                    continue;
                }

                // With extended view on, the dot appears only while the gaze is near the centre;
                // the first qualifying hit ends the loop.
                if (interaction != null && interaction.gameObject.activeInHierarchy && interaction.selectable && !instance.IsInteracting() && !IsCarryingObject() && !IsCarryingQuestItem()) {
                    if (m_useExtendedView == false || IsCursorInTheMiddle()) {
                        Crosshair.SetHandIconType(Crosshair.HandIconType.dot);
                        Crosshair.ShouldShowThisFrame(1);
                        break;
                    }
                }
            }
        } else {
            Crosshair.ShouldShowThisFrame(0);
        }
    }
    #endregion



    /// //
    /// GET PLAYER COMPONENTS
    /// //


    #region Getters
    
    public Vector3 GetCameraPos() {
        // Lazily falls back to the screen camera, or to the player transform when no screen camera
        // is assigned.
        if(cameraPos == null) {
            cameraPos = screenCamera == null ? transform : screenCamera;
        }
        
        return cameraPos.position;
    }
    
    /// <summary>
    /// Returns the same point as GetCameraPos.
    /// </summary>
    public Vector3 GetHeadPos() {
        if(cameraPos == null) {
            cameraPos = screenCamera == null ? transform : screenCamera;
        }
        
        return cameraPos.position;
    }
    
	
	public Quaternion GetCameraRotation()
	{
        if(cameraRotation == null) {
            cameraRotation = screenCamera == null ? transform : screenCamera;
        }
        
        return cameraRotation.rotation;
	}
    
	public Vector3 GetLookDir()
	{
        if(cameraRotation == null) {
            cameraRotation = screenCamera == null ? transform : screenCamera;
        }

        return cameraRotation.forward;
	}
    
    public Vector3 GetWorldPosition () {
        return transform.position;
    }
    
    public Vector3 GetVelocity () {
        return fpc.GetVelocity();
    }

    public void SetVelocity(Vector3 vel) {
        fpc.SetVelocity(vel);
    }
	
	public Vector3 GetWalkingVelocity()
	{
		return Player.instance.fpc.GetWalkingVelocity();
	}
    
    public Vector3 GetMovementInput () {
        return fpc.GetMovementInput();
    }

    public PlayerCapsule GetPlayerCapsule() {
        return fpc.GetPlayerCapsule();
    }

    public FirstPersonCharacter GetFirstPersonCharacter() {
        return fpc;
    }
    #endregion



    /// //
    /// CONTROL
    /// //


    #region Control Checkers

    public bool IsCarryingQuestItem () {
        // True when the carry-joint item or either hand holds a QuestItem.
        return (carriedObject.collectable is QuestItem) || (leftHand.GetCollectable() is QuestItem) || (rightHand.GetCollectable() is QuestItem);
    }
	
	public bool IsCarryingObject()
	{
		// Counts the carry-joint object and both hands.
		return carriedObject.go != null || leftHand.IsCarrying() || rightHand.IsCarrying();
	}
    
    public GameObject GetCarriedObject () {
        return carriedObject.go;
    }
    
    public float GetObjectCarryTime () {
        return carriedObject.carryTime;
    }
    
    public bool HasCarriedCollectable () {
        return carriedObject.collectable != null || rightHand.GetCollectable() != null || leftHand.GetCollectable() != null;
    }
    
    /// <summary>
    /// Overwrites and returns the same shared array, so a caller holding it sees it change on the
    /// next call.
    /// </summary>
    public Collectable[] GetCarriedCollectables () {
        collectables[0] = carriedObject.collectable;
        collectables[1] = leftHand.GetCollectable();
        collectables[2] = rightHand.GetCollectable();

        return collectables;
    }
    
    /// <summary>
    /// Returns collec when any of the three slots holds it, otherwise null.
    /// </summary>
    public Collectable HasCarriedCollectable(Collectable collec) {
        collectables = GetCarriedCollectables();

        for (int i = 0; i < collectables.Length; i++) {
            if(collectables[i] == collec) {
                return collectables[i];
            }
        }

        return null;
    }
    
	public Collectable GetCarriedCollectable () {
        return carriedObject.collectable;
    }
    
    /// <summary>
    /// Returns only the carry-joint item; a quest item held only in a hand gives null.
    /// </summary>
    public QuestItem GetCarriedQuestItem () {
		if(IsCarryingQuestItem())
		{
        	return carriedObject.collectable as QuestItem;
		}
		return null;
    }

    public QuestItem GetCarriedQuestItem(QuestItem item) {
        collectables = GetCarriedCollectables();

        for(int i=0; i<collectables.Length; i++) {
            if(collectables[i] is QuestItem && (collectables[i] as QuestItem) == item) {
                return collectables[i] as QuestItem;
            }
        }

        return null;
    }

    public QuestItem GetCarriedQuestItem(QuestItem.ID itemID)
    {
        collectables = GetCarriedCollectables();

        for (int i = 0; i < collectables.Length; i++)
        {
            if (collectables[i] is QuestItem && (collectables[i] as QuestItem).questItemID == itemID)
            {
                return collectables[i] as QuestItem;
            }
        }

        return null;
    }
    
	/// <summary>
	/// Hides the object's renderers but leaves it carried.
	/// </summary>
	public void HideCarriedObject()
	{
        if (carriedObject.go != null)
        {
            Renderer[] renderers = carriedObject.go.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
        }
	}
	
	/// <summary>
	/// Destroys the object and empties the carry state without OnDrop or a layer restore.
	/// </summary>
	public void DestroyCarriedObject()
	{
		if(carriedObject.go != null)
		{
			Destroy(carriedObject.go);
            carriedObject.Clear();
            droppingObject = false;
		}
	}
	
	float GetCarryJointDistance()
	{
		// Uses the collectable's carry distance but at least the player's radius + 0.03: distance
		// 0.3 with radius 0.4 gives 0.43. A distance of 0 or less uses the default root depth. A
		// collectable must be carried.
		return carriedObject.collectable.carryDistance > 0 ? Mathf.Max(carriedObject.collectable.carryDistance, GetHorizontalRadius() + 0.03f) : carryJointRootDefaultPos.z;
	}
    #endregion



    /// //
    /// CARRY SCRIPT
    /// //

    #region Carry

    void UpdateCarriedObject () {
        
        // The carried object is frozen in place while any menu is open.
        if((MainMenu.instance != null && MainMenu.instance.IsAnyMenuShowing())) {
            return;
        }

        if (carriedObject.go != null) {
            
            // Non-quest items are reparented to the current room every step.
            if(!(carriedObject.collectable is QuestItem)) {
                carriedObject.collectable.SetParentRoom(currentRoom, false);
            }
            
            carriedObject.carryTime += Time.deltaTime;
            
            // Collisions turn on half a second after pickup.
            if (carriedObject.carryTime > 0.5f) {
                carriedObject.rigidbody.detectCollisions = true;
            }

            if (carriedObject.initialAutoRotation) {
                
                carriedObject.rotating = true;
                // Turns at 1000 degrees per second and ends within 1 degree: a 90-degree turn
                // takes about 0.09 s.
                carriedObject.go.transform.localRotation = Quaternion.RotateTowards(carriedObject.go.transform.localRotation, autoRotationTarget, 1000 * Time.deltaTime);
                
                if (Quaternion.Angle(carriedObject.go.transform.localRotation, autoRotationTarget) < 1) {
                    carriedObject.rotating = false;
                    carriedObject.initialAutoRotation = false;
                }
                
            } else {
                // Manual rotation needs the rotate input, a non-draggable object, no
                // auto-rotation, and no rift transition before its midpoint.
                if (PlayerInput.instance.GetRotate() && !carriedObject.collectable.draggable && !carriedObject.initialAutoRotation && (!riftTransitioning || riftTransitionPhase > 0.5f)) {

                    HideObjectLocalization();

                    if (!isRotationTutorialShown && !(carriedObject.collectable is QuestItem)) {
                        isRotationTutorialShown = true;
                        HideTutorial();
                    }

                    if (!isRotationReminderShown && rotationReminderCounter > rotationReminderCounterLimit) {
                        isRotationReminderShown = true;
                        HideTutorial();
                    }

                    Crosshair.ShouldShowThisFrame(0);
                    // Resets the pickup view, so after rotating the placement crosshair waits for
                    // another 10-degree turn.
                    isJustPickedUp = true;
                    pickUpRotation = GetCameraRotation();

                    // Mouse look is off so the mouse turns the object instead of the view.
                    SetMouseLook(false);
                    
                    carriedObject.rotating = true;
                    // The larger of stick and mouse input wins: a full stick turns 200 degrees per
                    // second, mouse delta times 3 degrees per step. The axis is turned into world
                    // space from the body's frame, so pitch and yaw follow the player's facing.
                    Vector3 axisRotation = new Vector3(cInput.GetAxisRaw("Object Rotation Y") * 2f, -cInput.GetAxisRaw("Object Rotation X") * 2f, 0);
                    
                    Vector3 mouseRotation = new Vector3(Input.GetAxis("Mouse Y") * mouseYmultiplier, -Input.GetAxis("Mouse X") * mouseXmultiplier, 0);
                    Vector3 movement = axisRotation.sqrMagnitude > mouseRotation.sqrMagnitude ? axisRotation * 100 * Time.deltaTime : mouseRotation * 3;
                    Vector3 axis = transform.TransformDirection(movement.normalized);
                    carriedObject.go.transform.Rotate(axis, movement.magnitude, Space.World);
                    
                } else
                {
                    carriedObject.rotating = false;
                    // Look is restored when rotation stops.
                    if(!IsMouseLookEnabled())
                    {
                        SetMouseLook(true);
                    }
                }

            }
            
            UpdateCarryJointHeight();
            
            // Kinematic only while rotating with the player standing still, so contacts cannot
            // push the object during manual rotation.
            if(carriedObject.rotating && fpc.GetVelocity().sqrMagnitude == 0)
            {
                carriedObject.rigidbody.isKinematic = true;
            }
            else
            {
                carriedObject.rigidbody.isKinematic = false;
            }
            

            RaycastHit carryHit = new RaycastHit();

            Vector3 carryStart = GetCameraPos();
            Vector3 carryDir = GetLookDir();

            // In VR the carry ray starts at the neck and aims at a point ahead by the carry
            // distance and up by the VR carry height.
            if (GetCameraMode() != CameraMode.SCREEN_CAMERA)
            {
                // Use neck position for cam height for vr
                carryStart = fpc.crouchJoint.position;

                Vector3 localLookDir = (fpc.crouchJoint.position + transform.forward * GetCarryJointDistance() + Vector3.up * oculusCarriedObjectTargetY) - carryStart;

                carryDir = localLookDir.normalized;
            }
            
            // Sphere cast with the object's bounding radius: a hit pulls the carry root back to
            // the hit distance, clamped in height; a miss sets the root to its default x and
            // default depth plus carry distance.
            if (Physics.SphereCast (carryStart, carriedObject.collectable.GetBoundingRadius (), carryDir, out carryHit, GetCarryJointDistance (), GetCarriedObjectCollisionMask ())) {
				
				objectCarryJointRoot.transform.position = carryStart + carryDir * carryHit.distance;

                Vector3 localObjectCarryJointRootPos = objectCarryJointRoot.transform.localPosition;
                localObjectCarryJointRootPos.y = Mathf.Clamp(localObjectCarryJointRootPos.y, CARRY_JOINT_MIN_Y, CARRY_JOINT_MAX_Y);
                objectCarryJointRoot.transform.localPosition = localObjectCarryJointRootPos;

                carriedObject.colliding = true;
				
			} else {

                Vector3 pos = objectCarryJointRoot.transform.localPosition;
                pos.x = carryJointRootDefaultPos.x;
				pos.z = carryJointRootDefaultPos.z + GetCarryJointDistance();
                objectCarryJointRoot.transform.localPosition = pos;
                carriedObject.colliding = false;
			}
            
            // Places the joint along the root-to-camera line after the root moved.
            UpdateCarriedObjectDistance();
            
            Vector3 playerToCarriedDir = (carriedObject.go.transform.position - transform.position).normalized;

            // After 0.5 s and outside a throw wind-up, the object drops when it lags more than 1 m
            // behind the joint or sits more than about 41 degrees (dot below 0.75) off the body's
            // facing.
            if (carriedObject.carryTime > 0.5f && interactButtonHeldTimer < THROW_BUTTON_HOLD_MIN_TIME) {
                if(Vector3.Distance(carriedObject.go.transform.position, objectCarryJoint.transform.position) > 1f) {
                    DropObject();
                } else {
                    Vector2 v2PlayerToCarriedDir = new Vector2(playerToCarriedDir.x, playerToCarriedDir.z);
                    if(Vector2.Dot(v2PlayerToCarriedDir.normalized, new Vector2(transform.forward.x, transform.forward.z)) < 0.75f) {
                        DropObject();
                    }
                }
            }

            // Checked again because a drop above may have emptied the carry state.
            if(IsCarryingObject())
            {
                // The localize key toggles the translated-text popup for objects with a
                // LocalizeObject; winding up a throw hides it.
                if(PlayerInput.instance.GetLocalizeDown() && !IsThrowingObject()) {
                    if(objectLocalizationAnim.isShowing) {
                        HideObjectLocalization();
                    } else {
                        if (carriedObject.collectable.GetComponent<LocalizeObject>() != null) {
                            isLocalizeTutorialShown = true;
                            HideTutorial();
                            ShowCollectableLocalization(carriedObject.collectable.GetComponent<LocalizeObject>().key);
                        }
                    }
                } else if (IsThrowingObject()) {
                    HideObjectLocalization();
                }

                // Triggers the item's secondary use; the per-frame SecondaryUseUpdate below runs
                // even without the press.
                if(PlayerInput.instance.GetUseDown() && !IsThrowingObject())
				{
                    HideObjectLocalization();

                    if (!isSecondaryInteractionTutorialShown && isRotationTutorialShown && tutorialPopUp.showing && !(carriedObject.collectable is QuestItem)) {
                        isSecondaryInteractionTutorialShown = true;
                        HideTutorial();
                    }
                    
					carriedObject.collectable.SecondaryUse();
				}
				carriedObject.collectable.SecondaryUseUpdate();
            }

            // Placement is evaluated after the carry position settles, then the crosshair shows
            // it.
            UpdatePlaceObjectStatus();
            UpdateCarryObjectCrosshair();
        }
    }

    /// <summary>
    /// Decides from a 2 m camera ray whether the carried object can be set on a horizontal surface
    /// or stuck to a vertical one.
    /// </summary>
    void UpdatePlaceObjectStatus() {
        placeObjectStatus = PlaceObjectStatus.CANT_PLACE;
        placeObjectRaycastHit = null;

        // Ignores the player, held objects, collectables, triggers, player-only collision and
        // teleport blockers.
        LayerMask objectPlacementMask = ~(1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("ObjectInHands") | FirstPersonCharacter.addedMask | 1 << LayerMask.NameToLayer("Collectable") | 1 << LayerMask.NameToLayer("PlayerOnlyCollision") | 1 << LayerMask.NameToLayer("Trigger") | 1 << LayerMask.NameToLayer("TeleportBlocker"));
        
        RaycastHit carryHit = new RaycastHit();
        if(Physics.Raycast(GetCameraPos(), GetLookDir(), out carryHit, OBJECT_INTERACT_DISTANCE, objectPlacementMask))
        {
            // Interactive objects are never placement surfaces.
            if(carryHit.collider.gameObject.layer == LayerMask.NameToLayer("InteractiveObject"))
            {
                return;
            }

            float angleToUp = Vector3.Dot(carryHit.normal, Vector3.up);
            // A normal whose up component exceeds 0.9 (a slope of less than about 26 degrees)
            // counts as horizontal.
            if(angleToUp > CARRY_JOINT_MAX_Y)
            {
                placeObjectStatus = PlaceObjectStatus.CAN_PLACE_ON_HORIZONTAL_SURFACE;
                placeObjectRaycastHit = carryHit;
            }
            else if(carryHit.distance < 1f && angleToUp > -0.02f && angleToUp < 0.02f && carriedObject != null && carriedObject.collectable != null && carriedObject.collectable.attachesToVerticalSurfaces)
            {
                // Vertical placement needs a hit within 1 m, a normal within about 1 degree of
                // horizontal, and an item that attaches to vertical surfaces.
                float carriedObjectRadius = carriedObject.collectable.GetBoundingRadius();
                float sphereCastRadius = OBJECT_PICKUP_SPHERECAST_RADIUS_MIN;

                // Probe rays 0.05 apart cover the object's height: radius 0.1 gives (int)(0.2 /
                // 0.05 + 1) = 5 rays at offsets -0.1 to 0.1 around the hit.
                int numSphereCasts = (int)(((carriedObjectRadius*2f) / sphereCastRadius) + 1);
                bool allClear = true;

                for(int i=0; i<numSphereCasts; i++)
                {
                    Vector3 right = Vector3.Cross(carryHit.normal, Vector3.up);
                    // Each probe starts one radius to the side and the attach distance off the
                    // wall, and casts back across twice the radius; any hit means the spot is
                    // blocked.
                    Vector3 dirStart = carryHit.point + right * carriedObjectRadius + Vector3.up * (i - (numSphereCasts/2f - 0.5f)) * sphereCastRadius + carryHit.normal * carriedObject.collectable.verticalSurfaceAttachDistance;
                    if(Physics.Raycast(dirStart, -right, carriedObjectRadius*2f))
                    {
                        allClear = false;
                        break;
                    }
                }

                if(allClear) {
                    placeObjectStatus = PlaceObjectStatus.CAN_PLACE_ON_VERTICAL_SURFACE;
                    placeObjectRaycastHit = carryHit;
                }
            }
        }
    }

    /// <summary>
    /// Quest items get no placement crosshair here.
    /// </summary>
    void UpdateCarryObjectCrosshair()
    {
        if (!IsCarryingQuestItem()) {
            if (placeObjectStatus != PlaceObjectStatus.CANT_PLACE) {
                // After a pickup or a rotation the icon stays hidden until the view turns more
                // than angleToAllowLanding.
                if (isJustPickedUp) {
                    if (Quaternion.Angle(GetCameraRotation(), pickUpRotation) > angleToAllowLanding)
                        isJustPickedUp = false;

                    Crosshair.ShouldShowThisFrame(0);
                    return;
                }

                if (placeObjectStatus == PlaceObjectStatus.CAN_PLACE_ON_VERTICAL_SURFACE) {
                    Crosshair.SetHandIconType(Crosshair.HandIconType.stick);
                } else {
                    Crosshair.SetHandIconType(Crosshair.HandIconType.place);
                }

                Crosshair.ShouldShowThisFrame(1);
            } else {
                Crosshair.ShouldShowThisFrame(0);
            }
        }
    }

    /// <summary>
    /// Draggable and rotating objects keep their height.
    /// </summary>
    void UpdateCarryJointHeight()
    {
        if(!carriedObject.collectable.draggable && !carriedObject.rotating)
        {

            float min = CARRY_JOINT_MIN_Y;
            float max = CARRY_JOINT_MAX_Y;

            if(GetCameraMode() != CameraMode.SCREEN_CAMERA)
            {
                // VR height follows vertical mouse and right-stick input: a full stick moves the
                // target 2.5 * 0.5 = 1.25 per second, clamped to the carry range.
                float input = Input.GetAxis("Mouse Y") * mouseYmultiplier + PlayerInput.instance.GetRightStickX() * 2.5f;
                oculusCarriedObjectTargetY += input * 0.5f * Time.deltaTime;
                oculusCarriedObjectTargetY = Mathf.Clamp(oculusCarriedObjectTargetY, min, max);
                Vector3 pos = objectCarryJointRoot.localPosition;
                pos.y = oculusCarriedObjectTargetY;
                objectCarryJointRoot.localPosition = pos;
            }
            else
            {
                Vector3 pos = objectCarryJointRoot.localPosition;
                
                // Screen mode follows view pitch: the angle between look and body forward,
                // negative when looking down.
                float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(GetLookDir().normalized, transform.forward), -1, 1));
                if(GetLookDir().y < 0)
                {
                    angle *= -1;
                }
                
                float lookDistance = new Vector2(objectCarryJointRoot.localPosition.x, objectCarryJointRoot.localPosition.z).magnitude;
                // Height is tan(pitch) times the horizontal carry distance plus the neck's height
                // above the root: looking 30 degrees down at 0.6 gives about -0.35 before the
                // offsets. The clamp keeps steep pitches in range.
                pos.y = Mathf.Tan(angle) * lookDistance + (fpc.crouchJoint.position.y - transform.position.y);
                pos.y += (carryJointRootDefaultPos.y + (fpc.crouching ? 0.23f : 0));
                
                pos.y = Mathf.Clamp(pos.y, min, max);

                // Smoothed at 14 per second toward the target height.
                objectCarryJointRoot.localPosition = Vector3.Lerp(objectCarryJointRoot.localPosition, pos, 14 * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Places the joint on the line from the carry root to the camera, shortening the reach to the
    /// carry distance and to the wind-up pull-back.
    /// </summary>
    void UpdateCarriedObjectDistance()
    {
        float carryDistance = GetCarryJointDistance();

        float desiredCarryDistance;
        // Desired reach is the carry distance capped by the root's distance from the player
        // origin.
        desiredCarryDistance = Mathf.Min(carryDistance, objectCarryJointRoot.localPosition.magnitude);

        if(droppingObject && carriedObject.collectable.throwable && !carriedObject.colliding && interactButtonHeldTimer > THROW_BUTTON_HOLD_MIN_TIME && !IsInteracting())
        {
            // Full wind-up removes 0.15: a 0.8 reach becomes 0.65. Throws need a throwable item,
            // no obstacle and a hold past the minimum.
            desiredCarryDistance -= (Mathf.Min(interactButtonHeldTimer, THROW_BUTTON_HOLD_MAX_TIME) - THROW_BUTTON_HOLD_MIN_TIME) / (THROW_BUTTON_HOLD_MAX_TIME - THROW_BUTTON_HOLD_MIN_TIME) * THROW_PULLBACK_DISTANCE;
        }

        Vector3 jointDir = (GetCameraPos() - objectCarryJointRoot.position).normalized;
        
        // The joint moves from the root toward the camera by the root's distance minus the desired
        // reach: root at 0.8 and desired 0.65 puts it 0.15 closer.
        objectCarryJoint.transform.position = objectCarryJointRoot.position + jointDir * (objectCarryJointRoot.localPosition.magnitude - desiredCarryDistance);
    }
    #endregion



    /// //
    /// MOUSE CONTROL
    /// //

    #region Mouse Control
    
    public void SetMouseLook(bool enable) {

        // Sets ignoreInput on every rotator, body and head alike.
        for(int i =0; i<instance.mouseRotators.Length; i++) {
            mouseRotators[i].ignoreInput = !enable;
        }
    }

    /// <summary>
    /// True as soon as any rotator accepts input.
    /// </summary>
    public bool IsMouseLookEnabled() {
        for(int i=0; i<instance.mouseRotators.Length; i++) {
            if(!mouseRotators[i].ignoreInput) {
                return true;
            }
        }

        return false;
    }

    public void EnableMouseX(bool enable) {
        for(int i=0; i<instance.mouseRotators.Length; i++) {
            mouseRotators[i].ignoreX = !enable;
        }
    }

    public void SetInvertMouseX (bool newState) {
        isInvertMouseX = newState;
        // Inversion is stored in the sign: 1.5 inverted becomes -1.5, and turning inversion off
        // restores 1.5.
        mouseXmultiplier = isInvertMouseX ? -Mathf.Abs(mouseXmultiplier) : Mathf.Abs(mouseXmultiplier);
    }

    public void SetInvertMouseY (bool newState) {
        isInvertMouseY = newState;
        mouseYmultiplier = isInvertMouseY ? -Mathf.Abs(mouseYmultiplier) : Mathf.Abs(mouseYmultiplier);
    }

    /// <summary>
    /// The new value's sign is replaced by the current inversion, so 2 while inverted becomes -2.
    /// </summary>
    public void SetMouseXMultipier (float newValue) {
        mouseXmultiplier = newValue;
        SetInvertMouseX(isInvertMouseX);
    }

    public void SetMouseYMultipier (float newValue) {
        mouseYmultiplier = newValue;
        SetInvertMouseY(isInvertMouseY);
    }
    /// With this, you can lock camera rotation to a certain direction you are seeing at
    public void LockCameraToTarget(GameObject go)
    {
        // Passing null releases the lock just like ReleaseCameraLock.
        objectToLookAt = go;
        SetMouseLook(go == null);
    }

    public void SetInvertGamepadX (bool newState) {
        isInvertGamepadX = newState;
        gamepadXmultiplier = isInvertGamepadX ? -Mathf.Abs(gamepadXmultiplier) : Mathf.Abs(gamepadXmultiplier);
    }

    public void SetInvertGamepadY (bool newState) {
        isInvertGamepadY = newState;
        gamepadYmultiplier = isInvertGamepadY ? -Mathf.Abs(gamepadYmultiplier) : Mathf.Abs(gamepadYmultiplier);
    }

    public void SetGamepadXMultipier (float newValue) {
        gamepadXmultiplier = newValue;
        SetInvertGamepadX(isInvertGamepadX);
    }

    public void SetGamepadYMultipier (float newValue) {
        gamepadYmultiplier = newValue;
        SetInvertGamepadY(isInvertGamepadY);
    }

    public void ReleaseCameraLock()
    {
        objectToLookAt = null;
        SetMouseLook(true);
    }
    

    #endregion
    

    /// //
    /// RICOCHETS AND VERTICAL CONTROL
    /// //


    #region Misc

    public void AddBodyRotation(float degrees) {
        // Turns the body around the world up axis.
        bodyRotator.AddRotation(Vector3.up * degrees);
    }

    public void Push (Vector3 velocity) {
        fpc.Push(velocity);
    }
    
    /// <summary>
    /// Layers that belong to the player: the player, held objects and extra layers from the
    /// character. NameToLayer returns -1 for an unknown name, and 1 &lt;&lt; -1 sets bit 31.
    /// </summary>
    public static int GetPlayerLayerMask() {
        return (1 << LayerMask.NameToLayer("Player")) 
            | (1 << LayerMask.NameToLayer("ObjectInHands")) 
                | FirstPersonCharacter.addedMask;
    }
    /// <summary>
    /// Everything except the player, held objects, teleport blockers, collectable-only collision
    /// and the character's extra layers.
    /// </summary>
    public static int GetNonPlayerLayerMask() {
        return ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("ObjectInHands")) 
            | (1 << LayerMask.NameToLayer("TeleportBlocker"))
                | (1 << LayerMask.NameToLayer("OnlyCollectableCollision"))
                    | FirstPersonCharacter.addedMask);
    }
    
    /// <summary>
    /// Non-player layers minus triggers, player-only collision, collectables and teleport blockers;
    /// used by the carry sphere cast.
    /// </summary>
    public static int GetCarriedObjectCollisionMask () {
        return GetNonPlayerLayerMask() & (~((1 << LayerMask.NameToLayer("Trigger"))
            | (1 << LayerMask.NameToLayer("PlayerOnlyCollision"))
                | (1 << LayerMask.NameToLayer("Collectable"))
                    | (1 << LayerMask.NameToLayer("TeleportBlocker"))));
    }

    /// <summary>
    /// Excludes the player, held objects, triggers, player-only collision and teleport blockers,
    /// but keeps collectables.
    /// </summary>
    public static int GetInteractionLayerMask() {
        return ~(
            (1 << LayerMask.NameToLayer("Player"))
                | (1 << LayerMask.NameToLayer("ObjectInHands"))
                    | (1 << LayerMask.NameToLayer("Trigger"))
                        | (1 << LayerMask.NameToLayer("PlayerOnlyCollision"))
                            | (1 << LayerMask.NameToLayer("TeleportBlocker"))
        | FirstPersonCharacter.addedMask);
    }

    /// <summary>
    /// Stops without clearing naturalAction; UpdateNaturalInteractions clears it once input stops.
    /// </summary>
    public void StopInteraction()
    {
        if(naturalAction != null)
        {
            naturalAction.StopInteraction();
        }
        leftHand.StopInteraction();
        rightHand.StopInteraction();
    }

    #endregion


    #region Droping and Pickup Control

    /// <summary>
    /// Both hands drop first, whatever follows. The carry-joint item then drops, is stashed, placed
    /// or thrown. force skips the check that blocks dropping an item pressed into an obstacle.
    /// </summary>
    public void DropObject(float throwForce = 0, bool force = false) {
		rightHand.Drop();
		leftHand.Drop();

        if (carriedObject.collectable == null) {
            return;
        }
        
        if (!carriedObject.collectable.droppable) {
            return;
        }

        Debug.Log("Dropped: " + carriedObject.collectable.name);

        if(!force)
        {
            // A non-quest item pressed into something with no placement surface stays carried.
            if(!(carriedObject.collectable is QuestItem) && placeObjectStatus == PlaceObjectStatus.CANT_PLACE && carriedObject.colliding)
            {
                return;
            }
        }

        Crosshair.ShouldShowThisFrame(0);
        HideTutorial();
        droppingObject = false;
        carriedObject.rigidbody.isKinematic = false;

        HideObjectLocalization();

        // The original parent is restored when active; when it is inactive the item goes under
        // that parent's dimension item, or falls back to the UNDEFINED dimension.
        if (carriedObject.originalParent != null) {
            
            if(carriedObject.originalParent.gameObject.activeSelf) {
                carriedObject.collectable.transform.parent = carriedObject.originalParent;
            } else {

                DimensionItem item = Utils.GetParentDimensionItemForObject(carriedObject.originalParent.gameObject);

                if(item != null) {
                    carriedObject.collectable.transform.parent = item.transform;
                } else {

                    Debug.LogWarning("Collectable has lost it's parent and dimension. Dimension will be UNDEFINED.");
                    carriedObject.collectable.SetDimension(DimensionManager.Dimension.UNDEFINED);
                }
            }
        }



        // Quest items that use the inventory are stashed, showing the inventory tutorial once;
        // while an item is in use the quest item is parented to the current room instead.
        if(Inventory.instance.inventoryEnabled && carriedObject.collectable is QuestItem && carriedObject.collectable.UseInventory())
		{
		
			Inventory.instance.Hide();

			if (!Inventory.instance.IsUsingItem()) {

                if (!isInventoryTutorialShown) {
                    int[] buttonAnims = new int[] {
                        (int)TutorialPopUp.ButtonAnimType.INVENTORY
                    };
                    ShowTutorial("Inventory: KBMACTION", "Inventory: JOYACTION", "Inventory", tutorialInventoryAction, true, buttonAnims);
                    isInventoryTutorialShown = true;
                }

                Inventory.instance.StashItem (carriedObject.collectable as QuestItem);

			} else {
				carriedObject.collectable.SetParentRoom(instance.GetCurrentRoom(), true);
			}
		}
		else
		{
            carriedObject.rigidbody.detectCollisions = true;

            if (currentRoom != null) {
                carriedObject.collectable.SetParentRoom(currentRoom, true);
            } else {
                Debug.LogError("Player is not in any room currently: Thrown objects won't get parented right.");
            }
			
			if(carriedObject.rigidbody != null)
			{

                // An object inside the player's capsule is pushed out horizontally to the two
                // radii + 0.03: radii 0.4 and 0.1 with the object 0.3 away moves it 0.23 outward.
                Vector3 horizontalCarryDiff = carriedObject.go.transform.position - transform.position;
                horizontalCarryDiff.y = 0;
                if (horizontalCarryDiff.magnitude < (GetHorizontalRadius() + carriedObject.collectable.GetBoundingRadius())) {
                    float difference = (GetHorizontalRadius() + carriedObject.collectable.GetBoundingRadius() + 0.03f) - (horizontalCarryDiff.magnitude);
                    carriedObject.go.transform.position += horizontalCarryDiff.normalized * difference;
                }

                carriedObject.rigidbody.useGravity = true;
                carriedObject.rigidbody.constraints = RigidbodyConstraints.None;
				
				// The object inherits 1.5 times the player's velocity as an impulse.
				carriedObject.rigidbody.AddForce(fpc.GetVelocity() * 1.5f, ForceMode.Impulse);
				carriedObject.rigidbody.angularVelocity = Vector3.zero;
				
				Vector3 throwDir = GetLookDir();

                // In VR the throw aims from the camera to the object. An upward aim is bent toward
                // straight up: at 30 degrees, t = 1 - (2/3)^2 = 0.56, about 50 degrees of
                // elevation.
                if (GetCameraMode() != CameraMode.SCREEN_CAMERA) {
                    Vector3 objectDir = carriedObject.go.transform.position - GetCameraPos();
                    throwDir = objectDir.normalized;

                    if (throwDir.y > 0) {
                        float angle = Vector3.Angle(transform.forward, throwDir);
                        if (angle > 0 && angle < 90) {
                            float angleN = angle / 90;
                            throwDir = Vector3.Slerp(transform.forward, Vector3.up, 1f - (1 - angleN) * (1 - angleN));
                        }
                    }
                }

				// A small random wobble keeps throws from being identical.
				throwDir = (throwDir + UnityEngine.Random.insideUnitSphere * 0.05f).normalized;
				
				if(throwForce > 0)
				{
                    // The throw tutorial counts as done after a strong throw: above 5 under EARTH
                    // gravity (a hold past about 0.47 s) or above 1.3 elsewhere, once the rotate
                    // tutorial has been shown.
                    if (throwForce > ((Gravity.GetMode() != Gravity.Mode.EARTH) ? 1.3f : 5) && isRotationTutorialShown && !(carriedObject.collectable is QuestItem)) {
                        isThrowTutorialShown = true;
                    }

					// VelocityChange ignores mass, so every throwable flies at the same speed.
					carriedObject.rigidbody.AddForce(throwDir * throwForce, ForceMode.VelocityChange);
                    
                    // Random spin per axis scales with force: a full EARTH throw spins up to ±60
                    // per axis and a full outside throw ±15, before the item's multiplier.
                    float angularVelocityRange = throwForce / THROW_FORCE_MULTIPLIER * 60f;
                    Vector3 angularVelocity = new Vector3(UnityEngine.Random.value * angularVelocityRange * 2 - angularVelocityRange, UnityEngine.Random.value * 2 * angularVelocityRange - angularVelocityRange, UnityEngine.Random.value * 2 * angularVelocityRange - angularVelocityRange);
                    
					carriedObject.rigidbody.angularVelocity = carriedObject.collectable.throwAngularVelocityMultiplier * angularVelocity;
					carriedObject.collectable.PlayThrowSound ();

					// Excitement rises 0.5 plus a tenth of the throw force.
					BreathingSound.AddExcitement (0.5f + throwForce * 0.1f);

                    Vibration.instance.Vibrate(0.6f, 0.6f, 0.2f);
                }
				else
				{
                    Vibration.instance.Vibrate(0.25f, 0.25f, 0.1f);
                    if (placeObjectStatus == PlaceObjectStatus.CAN_PLACE_ON_HORIZONTAL_SURFACE)
                    {
                        RaycastHit hit = placeObjectRaycastHit.Value;

                        // Animation time grows with distance: a 1.4 m hit gives 0.2 s to move and
                        // 0.1 s to turn; 7 m or more caps at 1 s.
                        float distFromHitObject = Mathf.Min(hit.distance / 7f, 1);
                        
                        // Rests the object one bounding radius plus 1 cm above the hit.
                        Vector3 targetPos = hit.point + Vector3.up * (carriedObject.collectable.GetBoundingRadius() + 0.01f);

                        Quaternion targetRotation = carriedObject.collectable.transform.rotation;
                        // Unless disabled, the object lands with the body's yaw times its put-down
                        // rotation.
                        if (!carriedObject.collectable.disablePutDownRotation) {
                            targetRotation = transform.rotation * Quaternion.Euler(carriedObject.collectable.putDownRotation);
                        }

                        SetupCarriedObjectAnimators(targetPos, targetRotation, distFromHitObject, distFromHitObject * 0.5f);
                        
                        // Gravity stays off during the animation; the delayed component restores
                        // gravity, collisions and zero velocities after the same delay.
                        carriedObject.rigidbody.useGravity = false;
                        
                        ApplyRigidbodySettingsDelayed applyRigidbody = carriedObject.go.AddComponent<ApplyRigidbodySettingsDelayed>();
                        applyRigidbody.gravity = true;
                        applyRigidbody.detectCollisions = true;
                        applyRigidbody.zeroVelocity = true;
                        applyRigidbody.zeroAngularVelocity = true;
                        applyRigidbody.smallUpwardNod = true;
                        applyRigidbody.delay = distFromHitObject;

					} else if (placeObjectStatus == PlaceObjectStatus.CAN_PLACE_ON_VERTICAL_SURFACE) {
                        RaycastHit hit = placeObjectRaycastHit.Value;

						float distFromHitObject = Mathf.Min(hit.distance / 7f, 1);

						Vector3 targetPos = hit.point + hit.normal * carriedObject.collectable.verticalSurfaceAttachDistance;

						// Turns the item's attach-forward axis to the wall normal, then twists it
						// around that axis by its base angle plus half its random range either
						// way.
						Quaternion targetRotation = Quaternion.LookRotation(hit.normal) *
							Quaternion.FromToRotation(Vector3.forward, carriedObject.collectable.verticalSurfaceAttachForward.normalized);
						targetRotation *= Quaternion.AngleAxis(carriedObject.collectable.verticalSurfaceAnglesAroundForward + (UnityEngine.Random.value - 0.5f) * carriedObject.collectable.verticalSurfaceMaxRandomAngles, carriedObject.collectable.verticalSurfaceAttachForward.normalized);

						SetupCarriedObjectAnimators(targetPos, targetRotation, distFromHitObject, distFromHitObject * 0.5f);
                        carriedObject.collectable.AttachToVerticalSurface(hit.collider.gameObject.transform, distFromHitObject, Singleton<DimensionManager>.instance.currentDimension);
					}
					else
					{
						// A plain drop gets a random spin scaled by drag squared (at least 1) and
						// a small random sideways push of up to 0.15.
						float neededDragMax = Mathf.Max(carriedObject.rigidbody.drag * carriedObject.rigidbody.drag, 1);
						
						carriedObject.rigidbody.angularVelocity = UnityEngine.Random.insideUnitSphere * (5 + UnityEngine.Random.value * 3) * neededDragMax;
						carriedObject.rigidbody.AddForce(new Vector3(UnityEngine.Random.value * 0.3f - 0.15f, 0, UnityEngine.Random.value * 0.3f - 0.15f), ForceMode.Impulse);
					}
				}
			}
		}
		
        carriedObject.collectable.OnDrop();
        
		// Returns the hierarchy to its pre-pickup layer, leaving the excluded eye layers alone.
		Utils.ChangeLayerForObjectAndChildren(carriedObject.go, carriedObject.originalLayer, excludeCarryLayers);
		
        // Carry state is emptied last, after everything above has read it.
        carriedObject.Clear();
        
        // The carry joint and root go back to their defaults for the next pickup.
        objectCarryJointRoot.localPosition = carryJointRootDefaultPos;
        oculusCarriedObjectTargetY = carryJointRootDefaultPos.y;

        
		objectCarryJoint.transform.localPosition = Vector3.zero;
        SetMouseLook(true);
    }
    
    /// <summary>
    /// Adds self-destroying animators that move the object sinusoidally to targetPos and turn it to
    /// targetRotation; the rotation takes its own shorter duration.
    /// </summary>
    private void SetupCarriedObjectAnimators (Vector3 targetPos, Quaternion targetRotation, float moveDuration, float rotateDuration) {
        AnimateWorldPosition animatorV3 = carriedObject.go.AddComponent<AnimateWorldPosition>();
        animatorV3.duration = moveDuration;
        animatorV3.from = carriedObject.go.transform.position;
        animatorV3.to = targetPos;
        animatorV3.smooth = true;
        animatorV3.endSmoothMode = SimpleAnimator.SmoothMode.SINUSOIDAL;
        animatorV3.destroyWhenDone = true;
        animatorV3.SetAnimationDoneDelegate(PutDownAnimationDone);
        animatorV3.StartAnimating();

        AnimateWorldRotation animatorQ = carriedObject.go.AddComponent<AnimateWorldRotation>();
        animatorQ.from = carriedObject.go.transform.rotation;
        animatorQ.to = targetRotation;
        animatorQ.duration = rotateDuration;
        animatorQ.destroyWhenDone = true;
        animatorQ.StartAnimating();
        
        // Kept because DropObject empties the carry state before the animation ends and the
        // callback fires.
        placedObject = carriedObject.collectable;
    }

    Collectable placedObject;
    /// <summary>
    /// Called when the move animation finishes: the placed object plays its put-down sound on its
    /// next collision.
    /// </summary>
    public void PutDownAnimationDone(SimpleAnimator anim)
    {
        placedObject.playPutdownOnNextCollision = true;
    }

	public float GetHorizontalRadius()
	{
		return fpc.GetHorizontalRadius();
	}

    /// <summary>
    /// Ignored unless the collectable is enabled and selectable. Non-quest items show the first
    /// tutorial not yet seen: rotate, read (items with a LocalizeObject), throw (non-rift items),
    /// then use (items with a non-default secondary use).
    /// </summary>
    public void Pickup(Collectable collectable) {

        if (collectable.enabled && collectable.selectable) {
            
            if (!(collectable is QuestItem)) {

                if (!isRotationTutorialShown) {
                    int[] buttonAnims = new int[] {
                        (int)TutorialPopUp.ButtonAnimType.ROTATE_OBJECT,
                        (int)TutorialPopUp.ButtonAnimType.MOUSE_MOVEMENT
                    };
                    ShowTutorial("Rotate: kbmaction", "Rotate: joyaction", "Rotate", tutorialRotateAction, false, buttonAnims);
                } else if (!isLocalizeTutorialShown && collectable.GetComponent<LocalizeObject>() != null) {
                    int[] buttonAnims = new int[] {
                        (int)TutorialPopUp.ButtonAnimType.PERSON_READ
                    };
                    ShowTutorial("Read: kbmaction", "Read: joyaction", "Localize", tutorialLocalizeAction, false, buttonAnims);
                } else if (!isThrowTutorialShown && !collectable.isRiftItem) {
                    int[] buttonAnims = new int[] {
                        (int)TutorialPopUp.ButtonAnimType.THROW_OBJECT
                    };
                    ShowTutorial("Hold kbmaction to throw", "Hold joyaction to throw", "Interact", tutorialThrowAction, false, buttonAnims);
                } else if (!isSecondaryInteractionTutorialShown && !collectable.IsDefaultSecondaryUse()) {
                    int[] buttonAnims = new int[] {
                        (int)TutorialPopUp.ButtonAnimType.USE_OBJECT
                    };
                    ShowTutorial("Use: kbmaction", "Use: joyaction", "Use", tutorialSecondaryUseAction, false, buttonAnims);
                }
            }

            // The placement crosshair stays hidden until the view turns away from this pickup
            // rotation.
            isJustPickedUp = true;
            pickUpRotation = GetCameraRotation();
            
            Debug.Log("Pickup " + collectable);
            Sound.PlaySound("cloth_action", gameObject, 0.2f);
            Vibration.instance.Vibrate(0.25f, 0.25f, 0.1f);


            // Quest items that use the inventory are added to it; when an item with that ID is
            // already there, the object is moved to the inventory root instead.
            if(collectable is QuestItem && collectable.UseInventory() && Inventory.instance.inventoryEnabled)
            {
                QuestItem ci = (collectable as QuestItem);
                
                if(!Inventory.instance.HasItem(ci.questItemID))
                {
                    Inventory.instance.AddItem(ci);
                }
                else
                {
                    ci.gameObject.transform.position = Inventory.instance.rootObject.transform.position;
                }
            }
            
            Rigidbody collectableRigidbody = collectable.gameObject.GetComponent<Rigidbody>();
            
            if (collectableRigidbody != null) {
                
				// Bodies within 0.35 above the object are woken and given a random torque of 30 to
				// 50, so stacked items react to the pickup.
				RaycastHit[] springies = collectableRigidbody.SweepTestAll(Vector3.up, 0.35f);

				if(springies != null && springies.Length > 0)
				{
					for(int i=0; i<springies.Length; i++)
					{
						RaycastHit spring = springies[i];
						
						if(spring.rigidbody != null)
						{
							// Wake up sleeping rigidbodys that were pressed down by the picked object.
							RigidbodySleep rs = spring.rigidbody.GetComponent<RigidbodySleep>();
							if(rs != null)
							{
								rs.WakeUp();
							}
							
							spring.rigidbody.AddTorque((30.0f + 20.0f * UnityEngine.Random.value) * UnityEngine.Random.onUnitSphere, ForceMode.Impulse);
						}
					}
				}

                // Rotation is frozen and gravity and collisions are off; the joint follow in
                // FixedUpdate moves it instead.
                collectableRigidbody.velocity = Vector3.zero;
                collectableRigidbody.angularVelocity = Vector3.zero;
                collectableRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
                collectableRigidbody.useGravity = false;
                collectableRigidbody.detectCollisions = false;
                collectableRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                
                carriedObject.go = collectable.gameObject;
                carriedObject.rigidbody = collectableRigidbody;
                carriedObject.collectable = collectable;
                
                // Save original object layer if it's not UI
                if (collectable.gameObject.layer == LayerMask.NameToLayer("UI")) {
                    // An object picked from the UI layer remembers "Collectable", so the drop does
                    // not put it back on the UI layer.
                    carriedObject.originalLayer = LayerMask.NameToLayer("Collectable");
                } else {
                    carriedObject.originalLayer = collectable.gameObject.layer;
                }

                carriedObject.originalParent = collectable.transform.parent;
                
                Utils.ChangeLayerForObjectAndChildren(carriedObject.go, "ObjectInHands", excludeCarryLayers);
                
                carriedObject.carryTime = 0f;
                
                // Parented to the joint, so it moves with the carry joint.
                carriedObject.go.transform.parent = objectCarryJoint.transform;

                if (collectable.rotateOnPickup) {
                    carriedObject.initialAutoRotation = true;
                    
                    // Random offset of ±half the item's random amount per axis, added to its
                    // pickup rotation.
                    Vector3 randomRotation = new Vector3((UnityEngine.Random.value - 0.5f) * collectable.pickupRotationRandomAmount,
                                                        (UnityEngine.Random.value - 0.5f) * collectable.pickupRotationRandomAmount,
                                                        (UnityEngine.Random.value - 0.5f) * collectable.pickupRotationRandomAmount);
                    Vector3 wholeRotation = carriedObject.collectable.pickupRotation + randomRotation;

                    // Each axis is wrapped once into 0..360: -20 becomes 340.
                    if (wholeRotation.x < 0) {
                        wholeRotation.x = wholeRotation.x + 360;
                    }
                    if (wholeRotation.x > 360) {
                        wholeRotation.x = wholeRotation.x - 360;
                    }

                    if (wholeRotation.y < 0) {
                        wholeRotation.y = wholeRotation.y + 360;
                    }
                    if (wholeRotation.y > 360) {
                        wholeRotation.y = wholeRotation.y - 360;
                    }

                    if (wholeRotation.z < 0) {
                        wholeRotation.z = wholeRotation.z + 360;
                    }
                    if (wholeRotation.z > 360) {
                        wholeRotation.z = wholeRotation.z - 360;
                    }
                    autoRotationTarget = Quaternion.Euler(wholeRotation);
                }
            }
            else {
                // Without a Rigidbody nothing is carried, although OnPickup below still runs.
                Debug.LogError("Carried collectable doesn't have a rigidbody.", collectable.gameObject);
            }
            
            // A FreezeLocalRotation on the object would fight the carry rotation, so it is
            // removed.
            FreezeLocalRotation freezer = (collectable).gameObject.GetComponent<FreezeLocalRotation>();
            
            if (freezer != null) {
                Destroy(freezer);
            }

			collectable.OnPickup();

			// Picking up a rift item starts the dimension transition.
			if(triggerRiftTransitionOnPickup && collectable.GetComponentInChildren<RiftItem>() != null)
			{
				StartCoroutine(RiftTransition(null));
			}

            // An open inventory closes on pickup, after restoring the render queue of an inventory
            // quest item.
            if (Inventory.instance.IsShowing()) {
                if (collectable is QuestItem && collectable.UseInventory()) {
                    Inventory.instance.ResetRenderQueue(collectable.transform);
                } 

                Inventory.instance.Hide();
            }

        }
    }
    #endregion


    /// //
    /// VARIOUS PARAMETER DYNAMIC ADJUSTMENT STUFF
    /// //


    #region Fov

    void UpdateFov()
    {
        // Menus pull the target back to the default field of view.
        if(MainMenu.instance != null && MainMenu.instance.IsAnyMenuShowing()) {
            targetFov = defaultFov;
        }

        // While running, the slow rate applies unless zoom was just pressed; at 60 fps and rate 5
        // the view closes about 8% of the gap per frame.
        float zoomSpeed = (IsRunning() && !PlayerInput.instance.GetZoomDown()) ? RUN_FOV_SPEED : ZOOM_SPEED;
        screenCameraCam.fieldOfView = Mathf.Lerp(screenCameraCam.fieldOfView, targetFov, Time.deltaTime * zoomSpeed);
    }

    /// <summary>
    /// Loads the saved field of view, raised to at least 60 (50 becomes 60, 90 stays 90), and
    /// applies it at once.
    /// </summary>
    public void SetFov()
    {
        float savedFov = Settings.GetFloatDefault("pollen_fov", 60);
        
        if(savedFov < 60)
        {
            savedFov = 60;
        }
        
        defaultFov = savedFov;
        screenCameraCam.fieldOfView = defaultFov;
        targetFov = defaultFov;
    }
    #endregion

    
    public void SetSnapTurn()
    {
		// 30 degrees when no value is saved.
		float degrees = Settings.GetFloatDefault("pollen_snapturn_degrees", 30f);

        fpc.snapTurnAmount = degrees;
    }


    #region Jump
    
    public void SetJumpEnabled(bool newEnabled) {
        fpc.jumpEnabled = newEnabled;
    }

    #endregion

    
    //////////
    /// Player State get/set overrides
    

    public bool IsGrounded () {
        return fpc.grounded;
    }
    public bool IsInCrouchChange() {
        return fpc.crouchChange;
    }
    public bool IsCrouching() {
        return fpc.crouching;
    }
    public bool IsRunning () {
        return fpc.running;
    }
    public float GetRunSpeedMultiplier () {
        return fpc.GetRunSpeedMultiplier();
    }

    public float GetJumpHeight () { 
        return (fpc.GetCurrentGravitySettings().jumpHeight); 
    }
	
	// ladders

	public void SetLaddering(bool newState, Ladder ladder, float cspeed = 1, float cdensity = 1, string lsound = "walk_titan_metal") {
		// Passes ladder state and climbing parameters to the character.
		fpc.SetLaddering(newState);
		fpc.ladder = ladder;
		fpc.climbSpeed = cspeed;
		fpc.climbDensity = cdensity;
		fpc.ladderSound = lsound;
	}

	public bool IsLaddering() {
		return fpc.IsLaddering();
	}

	public Ladder GetLadder() {
		return fpc.ladder;
	}

	public void SetLadderLanding (bool newState) {
		fpc.SetLadderLanding(newState);
	}
    
    public bool IsLadderLanding () {
        return fpc.IsLadderLanding();
    }
    
    public bool IsRotatingCarriedObject () {
        if (carriedObject != null && carriedObject.rotating)
            return true;
        
        return false;
    }
    
    public bool IsInIntialCarriedObjectRotation () {
        if (carriedObject != null && carriedObject.initialAutoRotation)
            return true;
        
        return false;
    }
    
    /// <summary>
    /// True from the interact press while carrying until the drop goes through.
    /// </summary>
    public bool IsThrowingObject()
    {
        return droppingObject;
    }

    public void AddCollisionLayer (string newLayer) {
        fpc.AddCollisionLayer(newLayer);
    }

    public void RemoveCollisionLayer(string newLayer) {
        fpc.RemoveCollisionLayer(newLayer);
    }

    
    public bool IsRiftTransitioning()
    {
        return riftTransitioning;
    }
    
    public float GetRiftTransitionPhase()
    {
        return riftTransitionPhase;
    }

	/// <summary>
	/// Ignored while a transition is already running; otherwise records rift use and starts it.
	/// </summary>
	public void StartRiftTransition(RiftItem riftItem)
	{
		if(riftTransitioning)
		{
			return;
		}
		StatsTracker.riftUsed = true;

		StartCoroutine(RiftTransition(riftItem));
	}

	/// <summary>
	/// Twelve-second effect run frame by frame: brightness and vibration rise, the carried object
	/// pulses, and at 6 s the dimension flips and the game autosaves; at 9 s the normal mixer
	/// returns.
	/// </summary>
	public IEnumerator RiftTransition(RiftItem riftItem)
	{
		GetFirstPersonCharacter().UpdateRigPlatform();

		riftTransitioning = true;

        isPlayerRifted = true;

        // Toggles LIGHT to DARK; any other dimension goes to LIGHT.
        DimensionManager.Dimension targetDimension = Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT ? DimensionManager.Dimension.DARK : DimensionManager.Dimension.LIGHT;
        
        // Starting rift sound
        string startVariation = null;
		if(riftItem != null && riftItem.riftStartSoundVariation != null && riftItem.riftStartSoundVariation.Length > 0)
		{
			startVariation = riftItem.riftStartSoundVariation;
		}
        
        // Ending rift sound
        string endVariation = null;
		if(riftItem != null && riftItem.riftEndSoundVariation != null && riftItem.riftEndSoundVariation.Length > 0)
		{
			endVariation = riftItem.riftEndSoundVariation;
		}
		
		// The start sound needs a rift item and plays outside trailer capture mode.
		if(riftItem != null && VideoCaptureMode.currentMode != VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE) {
			Sound.PlaySound("rift_effect_start", 1f, 1f, startVariation);
		}

		// Movement slows to 30%, and VR controls are switched off for the duration.
		fpc.SetMovementMultiplier(0.3f);

		if(instance.GetCameraMode() != CameraMode.SCREEN_CAMERA)
		{
			SetControls(false);
		}
        
		Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotRiftTransition);
        
        float transitionDuration = 12;
		
		for(float t=0; t<transitionDuration; )
		{
			riftTransitionPhase = t/transitionDuration;
			
			// Brightness follows sin(pi * phase), peaking at 6 s.
			float amount = Mathf.Sin(t/transitionDuration * Mathf.PI);
			SetBrightness(amount);

            if (riftTransitionPhase < 0.5f) {
                // The first half narrows the view by 2 * phase cubed: at phase 0.25 the view is 3%
                // narrower, at 0.49 about 24%. After that it snaps back to the default.
                screenCameraCam.fieldOfView = defaultFov - riftTransitionPhase * riftTransitionPhase * riftTransitionPhase * 2 * defaultFov;
            } else {
                screenCameraCam.fieldOfView = defaultFov;
            }

            float prevT = t;
            t += Time.deltaTime;

            // Vibration strength climbs with progress.
            Vibration.instance.Vibrate(t / transitionDuration - 0.1f, t / transitionDuration - 0.1f, 1, 9);

			if(carriedObject.go != null && t < 6.0f)
			{
                // During the first 6 s the carried object jitters: frequency rises as 40 pi (1 -
                // (1 - p)^2) and amplitude up to 0.025 as p goes 0 to 1.
                float pulseSpeed = t / transitionDuration * 2.0f;
                float frequency = 40 * Mathf.PI * (1f - (1f - pulseSpeed) * (1f - pulseSpeed));
                float maxAmplitude = pulseSpeed* 0.025f;
                Vector3 pulseMove = new Vector3(Mathf.Sin(Time.time * frequency) * maxAmplitude, Mathf.Sin(3.1f + Time.time * frequency * 1.1f) * maxAmplitude, Mathf.Sin(7.3f + Time.time * frequency * 0.93f) * maxAmplitude);

                carriedObject.go.transform.position = objectCarryJoint.transform.position + pulseMove;
                
                // Turn the active symbol of the carried object towards the camera
                Transform activeSymbol = riftItem != null ? riftItem.GetActiveSymbol() : null;
                if(activeSymbol != null)
                {
                    // Turns the rift item's active symbol toward the camera at 120 degrees per
                    // second.
                    Quaternion rotation = Quaternion.FromToRotation (activeSymbol.forward, (GetCameraPos() - objectCarryJoint.transform.position).normalized);
                    
                    Quaternion targetRot = rotation * carriedObject.go.transform.rotation;
                    carriedObject.go.transform.rotation = Quaternion.RotateTowards (carriedObject.go.transform.rotation, targetRot, Time.deltaTime * 120);
                }
			}
			
			
            // CHANGE THE DIMENSION
			if(t>=6 && prevT < 6)
			{
				// The halfway step runs once, on the frame t first reaches 6: the object drops and
				// the rift item goes home before the dimension changes.
				if(carriedObject.go != null)
				{
					DropObject();
				}
				
				if(riftItem != null)
				{
                    riftItem.ResetObjectToOriginalLocation();
				}

				BreathingSound.SetExcitement (BreathingSound.MAX_EXCITEMENT);
                currentSubtitles.Clear();
                Vibration.instance.Vibrate(1, 1, 2, 10);

                Singleton<DimensionManager>.instance.SetActiveDimension(targetDimension, true);

                if (IsLaddering())
                {
                    // A ladder climb ends because the dimension is changing.
                    SetLaddering(false, fpc.ladder, 1, 1, "walk_titan_metal");
                } 

                // The end sound needs an end variation and plays outside trailer capture mode.
                if (VideoCaptureMode.currentMode != VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE && endVariation!=null) {
                    Sound.PlaySound("rift_effect_end", 1f, 1f, endVariation);
                }

				if(riftItem != null && riftItem.playerTeleportPos != null)
				{
					RaycastHit hit;
					
					if(Physics.Raycast(riftItem.playerTeleportPos.position, Vector3.down, out hit))
					{
						// Teleports to the ground below the rift's teleport point, raised by half
						// the capsule height + 0.1.
						instance.transform.position = hit.point + Vector3.up * (instance.GetPlayerCapsule().GetHeight() * 0.5f + 0.1f);
						Debug.DrawLine(riftItem.playerTeleportPos.position, hit.point, Color.cyan, 1000);
					}
					else
					{
						Debug.LogWarning("Rift teleport pos couldn't find surface to teleport on to.", riftItem.gameObject);
					}
                }

                // Autosaves right after the switch.
                Singleton<SaveManager>.instance.AutoSave();
                
			}

			// At 9 s the mixer fades back to normal over 3 seconds.
			if(t >= 9 && prevT < 9)
			{
				Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotNormal, 3.0f);
			}

			yield return null;
		}


        // Restores view, speed, controls and brightness; controls are re-enabled in every camera
        // mode.
        screenCameraCam.fieldOfView = defaultFov;
        fpc.SetMovementMultiplier(1f);
		SetControls(true);
		SetBrightness(0);
		riftTransitionPhase = 0;
		riftTransitioning = false;
    }
    
    #region Exterior Climbing
    public bool IsJumping () {
        return fpc.IsJumping();
    }
    
    public bool IsClimbingStairs () {
        return fpc.IsClimbingStairs();
    }
    
    public void SetClimbingStairs (bool climbing) {
        fpc.SetClimbingStairs(climbing);
    }
    #endregion


    #region Player Sounds


    public void AddFootStepAddOn(FootStepAddOnSound addon)
    {
        footStepAddOns.Add(addon);
    }

    public void RemoveFootStepAddOn(FootStepAddOnSound addon)
    {
        footStepAddOns.Remove(addon);
    }

    /// <summary>
    /// Plays the foot opposite to the last step.
    /// </summary>
    public void PlayFootStepSound (bool ignoreTimeInterval = false, float pitch = 1) {
        PlayFootStepSoundForFoot(!lastStepSoundWasLeft, ignoreTimeInterval, pitch);
    }

    public void PlayFootStepSoundForFoot (bool leftFoot, bool ignoreTimeInterval = false, float pitch = 1) {
        // Uses real time, so the 0.25 s gap holds whatever the time scale.
        if(!enableFoleySounds || (!ignoreTimeInterval && Time.realtimeSinceStartup - lastStepSoundTime < MIN_FOOTSTEP_INTERVAL)) {
            return;
        }
        lastStepSoundTime = Time.realtimeSinceStartup;
        
        // A cloth sound accompanies the step after a random delay of up to 0.1 s.
        Sound.PlaySoundDelayed("cloth_move", UnityEngine.Random.value * 0.1f, (!leftFoot ? rightClothAudioPos : leftClothAudioPos), GetClothFoleyVolume());

        lastStepSoundWasLeft = leftFoot;
        GameObject footPos = !leftFoot ? rightFootAudioPos : leftFootAudioPos;
        SoundMaterial soundMaterial = GetSoundMaterial();
        
        // Stairs always sound metallic.
        if(IsClimbingStairs()) {
            soundMaterial = SoundMaterial.METAL;
        }
        
        switch (soundMaterial) {
            case SoundMaterial.COMPOSITE:
                Sound.PlaySound("walk_base_comp", footPos, GetFootStepVolume(soundMaterial), pitch);
                break;
            case SoundMaterial.GROUND:
                Sound.PlaySound("walk_titan_ground", footPos, GetFootStepVolume(soundMaterial), pitch);
                break;
            case SoundMaterial.METAL:
                // With the visor on the low-pass metal variant is used.
                Sound.PlaySound((!Helmet.instance.visorOn ? "walk_titan_metal" : "walk_titan_metal_lp"), footPos, GetFootStepVolume(soundMaterial), pitch);
                break;
            case SoundMaterial.PLASTIC_TUBE:
				Sound.PlaySound ("walk_plastic_tube", footPos, GetFootStepVolume(soundMaterial), pitch);
				break;
			case SoundMaterial.CAVE:
				Sound.PlaySound ("walk_cave", footPos, GetFootStepVolume(soundMaterial), pitch);
				break;
        }
        
        // Add-on sounds play at the foot position.
        PlayFootStepAddon(footPos);
    }
    
    public void PlayClothActionSound () {
        if(!Sound.IsSoundPlaying("cloth_action")) {
            Sound.PlaySound("cloth_action", gameObject, GetClothFoleyVolume());
        }
    }


    public void PlayJumpSound()
    {
        if(!enableFoleySounds)
        {
            return;
        }
        
        // Jump sounds play at the player, with the cloth sound and add-ons.
        Sound.PlaySound("cloth_move", gameObject, GetClothFoleyVolume());

        SoundMaterial soundMaterial = GetSoundMaterial();

        switch (soundMaterial) {
            case SoundMaterial.COMPOSITE:
                Sound.PlaySound("jump_base_comp", gameObject, GetFootStepVolume(soundMaterial));
                break;
            case SoundMaterial.GROUND:
                Sound.PlaySound("jump_titan_ground", gameObject, GetFootStepVolume(soundMaterial));
                break;
            case SoundMaterial.METAL:
                Sound.PlaySound((!Helmet.instance.visorOn ? "jump_titan_metal" : "jump_titan_metal_lp"), gameObject, GetFootStepVolume(soundMaterial));
                break;
			case SoundMaterial.PLASTIC_TUBE:
				Sound.PlaySound ("walk_plastic_tube", gameObject, GetFootStepVolume(soundMaterial));
				break;
			case SoundMaterial.CAVE:
				Sound.PlaySound ("jump_cave", gameObject, GetFootStepVolume(soundMaterial));
				break;
        }

        PlayFootStepAddon(null);
    }


    public void PlayLandSound () {
        if(!enableFoleySounds) {
            return;
        }

        // Each material picks a landing sound; it plays at the player with cloth and add-on
        // sounds.
        string specificSND = string.Empty;

        SoundMaterial soundMaterial = GetSoundMaterial();

        switch (soundMaterial) {
            case SoundMaterial.COMPOSITE:
                specificSND = "land_base_comp";
                break;
            case SoundMaterial.GROUND:
                specificSND = "land_titan_ground";
                break;
            case SoundMaterial.METAL:
                specificSND = !Helmet.instance.visorOn ? "land_titan_metal" : "land_titan_metal_lp";
                break;
            case SoundMaterial.PLASTIC_TUBE:
                specificSND = "walk_plastic_tube";
                break;
            case SoundMaterial.CAVE:
                specificSND = "land_cave";
                break;
        }

        Sound.PlaySound("cloth_move", gameObject, GetClothFoleyVolume());
        Sound.PlaySound(specificSND, gameObject, GetFootStepVolume(soundMaterial));
        PlayFootStepAddon(null);
    }


   
    /// <summary>
    /// Plays each distinct add-on sound once, keeping the first registered add-on for each name.
    /// </summary>
    void PlayFootStepAddon (GameObject footPos = null) {
        HashSet<string> set = new HashSet<string>();
        List<FootStepAddOnSound> uniqueAddons = new List<FootStepAddOnSound>();

        foreach(FootStepAddOnSound footStepSound in footStepAddOns) {
            if(set.Add(footStepSound.sound)) {
                uniqueAddons.Add(footStepSound);
            }
        }

        foreach(FootStepAddOnSound footStepSound in uniqueAddons) {
            footStepSound.Play(footPos == null ? this.gameObject : footPos);
        }
    }
    

    /// <summary>
    /// Full volume in DARK, 0.65 elsewhere. With add-ons the smallest normalFootStepVolume, capped
    /// at 1, scales that: add-ons at 0.5 and 0.8 in DARK give 0.5. Without add-ons the visor lowers
    /// non-ground steps by a quarter: LIGHT metal with visor gives 0.4875.
    /// </summary>
    float GetFootStepVolume(SoundMaterial soundMat) {
        float dimensionVolume = Singleton<DimensionManager>.instance != null && Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK ? 
        1 : LIGHT_DIMENSION_FOLEY_VOLUME;

        if(footStepAddOns.Count > 0) {
            float min = 1;

            foreach(FootStepAddOnSound footStepSound in footStepAddOns) {
                min = Mathf.Min(footStepSound.normalFootStepVolume, min);
            }

            return min * dimensionVolume;
        }

        if(Helmet.instance.visorOn && soundMat != SoundMaterial.GROUND) {
            dimensionVolume = dimensionVolume * 0.75f;
        }

        return dimensionVolume;
    }
    
    float GetClothFoleyVolume() {
        return Singleton<DimensionManager>.instance != null && Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK ? 
        1 : LIGHT_DIMENSION_FOLEY_VOLUME;
    }

	/// <summary>
	/// Uses the current platform or the last one. A platform name containing "Terrain", or a
	/// material named Ground or Rock, is ground; other names map to their materials; anything else
	/// is COMPOSITE. The platform must have a Collider.
	/// </summary>
	public SoundMaterial GetSoundMaterial() {
		GameObject platformGameObject = (fpc.GetPlatform() != null) ? fpc.GetPlatform() : lastPlatform;

		if (platformGameObject != null) {
			PhysicMaterial pMat = platformGameObject.GetComponent<Collider> ().sharedMaterial;
			string soundName = (pMat != null) ? pMat.name : string.Empty;
			if (platformGameObject.name.Contains("Terrain") || soundName.Equals("Ground") || soundName.Equals("Rock")) {
				return SoundMaterial.GROUND;
			} else if (soundName.Equals("Metal")) {
				return SoundMaterial.METAL;
			} else if (soundName.Equals("Composite")) {
				return SoundMaterial.COMPOSITE;
			} else if (soundName.Equals("Plastic Tube")) {
				return SoundMaterial.PLASTIC_TUBE;
			} else if (soundName.Equals("Cave")) {
				return SoundMaterial.CAVE;
			}
		}

		return SoundMaterial.COMPOSITE;
	}

    #endregion

    public void ShowCollectableLocalization(string localizationKey) {
        // Looks up the translation through I2 Localization.
        string localization = I2.Loc.LocalizationManager.GetTermTranslation(localizationKey);
        objectLocalizationText.text = localization;

        // Resize the background according to the number of lines
        float targetHeight = objectLocalizationText.preferredHeight + 25f;
        // Sizes the background to the text's preferred height plus 25.
        objectLocalizationBg.GetComponent<RectTransform>().sizeDelta = new Vector2(objectLocalizationBg.GetComponent<RectTransform>().rect.width, targetHeight);

        // In VR the popup is unparented and placed 0.35 ahead of the camera along the body's
        // facing and 0.02 lower, facing the body's direction; it stays there until SetCameraMode
        // reparents it.
        if(cameraMode == CameraMode.STEAM_VR || cameraMode == CameraMode.OCULUS_RIFT) {
            objectLocalization.transform.parent = null;
            objectLocalization.transform.position = cameraPos.position + transform.forward * 0.35f + Vector3.down * 0.02f;
            objectLocalization.transform.rotation = transform.rotation;
        }

        objectLocalizationAnim.Show();
    }

    public void HideObjectLocalization() {
        if(objectLocalizationAnim.isShowing) {
            objectLocalizationAnim.Hide();
        }
    }

    public bool IsLocalizationShown() {
        return objectLocalizationAnim.isShowing;
    }

    /// <summary>
    /// Ten flags as "1"/"0" joined by '|' in this order: crouching, flashlight, visor, then the
    /// tutorials, reminder and rift flag; e.g. "0|1|0|1|1|0|0|0|0|1". ApplySaveData reads the same
    /// positions.
    /// </summary>
    public string GetSaveData() {
        string data = string.Empty;
        data += fpc.crouching ? "1" : "0";
        data += "|";
        data += flashlight.GetEnabled() ? "1" : "0";
		data += "|";
		data += Helmet.instance.visorOn ? "1" : "0";
        data += "|";
        data += isRotationTutorialShown ? "1" : "0";
        data += "|";
        data += isThrowTutorialShown ? "1" : "0";
        data += "|";
        data += isSecondaryInteractionTutorialShown ? "1" : "0";
        data += "|";
        data += isInventoryTutorialShown ? "1" : "0";
        data += "|";
        data += isLocalizeTutorialShown ? "1" : "0";
        data += "|";
        data += isRotationReminderShown ? "1" : "0";
        data += "|";
        data += isPlayerRifted ? "1" : "0";
        return data;
    }

    /// <summary>
    /// Needs at least seven fields; the last three are optional and read as false when absent, so a
    /// seven-field string loads.
    /// </summary>
    public void ApplySaveData(string data) {
        string[] splits = data.Split('|');

        if(splits.Length < 7) {
            Debug.LogError("Failed to apply save data to the player! Data: " + data);
            return;
        }

        // Crouch is only ever set here; a "0" leaves the player as they are.
        if(splits[0].Equals("1")) {
            fpc.SetCrouching();
        }
        flashlight.SetEnabled(splits[1].Equals("1"));
        bodylight.enabled = flashlight.GetEnabled();
		Helmet.instance.SetVisorOn(splits[2].Equals("1"), false);

        isRotationTutorialShown = splits[3].Equals("1");
        isThrowTutorialShown = splits[4].Equals("1");
        isSecondaryInteractionTutorialShown = splits[5].Equals("1");
        isInventoryTutorialShown = splits[6].Equals("1");
        isLocalizeTutorialShown = splits.Length > 7 && splits[7].Equals("1");
        isRotationReminderShown = splits.Length > 8 && splits[8].Equals("1");
        isPlayerRifted = splits.Length > 9 && splits[9].Equals("1");

        // Reset state that isn't saved
        droppingObject = false;
        // State that is not saved is reset: movement speed, breathing, limp effect and motion.
        SetMovementMultiplier(1);
        BreathingSound.SetExcitement(BreathingSound.instance.minExcitement);
        fpc.StopCrippleEffect();
		fpc.Stop();
    }

    #region Health/Die

    public const float HEALTH_REGEN_RATE = 0.12f;
    

    /// <summary>
    /// The health gained over this frame.
    /// </summary>
    public float GetRegenRate() {
        return HEALTH_REGEN_RATE * Time.deltaTime;
    }

    public void UpdateHealth()
	{
		// While alive health regenerates and stays in 0..1; once dead, respawn waits more than 7
		// seconds.
		if(alive)
		{
			health += HEALTH_REGEN_RATE * Time.deltaTime;
			health = Mathf.Clamp01(instance.health);
		}
		else
		{
			if(Time.time - deathTime > 7)
			{
				Respawn();
			}
		}
	}
    
	/// <summary>
	/// Damage raises breathing excitement by three times the amount. Below zero Die is called; if
	/// it refuses, the next UpdateHealth clamps health back to 0 and regenerates.
	/// </summary>
	public void TakeDamage(float amount, bool playDamageSound = true)
	{
        if(playDamageSound) {
            PlayerVoice.Play(!Global.isFemale ? "male_take_damage" : "female_take_damage");
        }

		BreathingSound.AddExcitement (3 * amount);

		health -= amount;

		if(health <= 0)
		{
			Die ();
		}
	}
	
	/// <summary>
	/// Heals up to 1.
	/// </summary>
	public void Heal(float amount)
	{
		health += amount;
		if(health > 1)
		{
			health = 1;
		}
	}
	
	public enum DeathType { ELECTROCUTED, FALL, GRAVITY_BEAM, METHANE_FREEZE, REACTOR, SUFFOCATION, CAVE_PIT }
	
	/// <summary>
	/// Ignored when already dead, when immortal, or in fly mode. Records room-specific deaths,
	/// turns off look and breathing, stamps the death time and plays a voice for the cause.
	/// </summary>
	public void Die(DeathType deathType = DeathType.FALL)
	{
		if(!alive || !isMortal)
		{
			return;
		}

		if(flyMode)
		{
			Debug.Log("Won't kill player because in fly mode.");
			return;
		}

        Room currentRoom = GetCurrentRoom();

        // Rooms are matched by exact name for the statistics.
        if (currentRoom != null && currentRoom.name == "Elevator Shaft") {
            if (deathType == DeathType.CAVE_PIT) {
                StatsTracker.dieCave = true;
            }

            if (deathType == DeathType.FALL) {
                StatsTracker.dieElevator = true;
            }
        }

        if (currentRoom != null && currentRoom.name == "Reactor") {
            StatsTracker.dieReactor = true;
        }

		Debug.Log("The player died.");

		health = 0;
		alive = false;
		SetMouseLook(false);

		BreathingSound.instance.enabled = false;
        deathTime = Time.time;

        // On a Friday at minute 11 of the hour, half the time, a generic death sound plays instead
        // of the voice line.
        if(System.DateTime.Now.Minute == 11 && System.DateTime.Now.DayOfWeek == System.DayOfWeek.Friday && UnityEngine.Random.value < 0.5f) {
            Sound.PlaySound("death");
        } else {
            string deathSound = string.Empty;

			switch(deathType)
			{
                case DeathType.ELECTROCUTED:
                    deathSound = "death_electrocuted";
                    break;
				case DeathType.FALL:
					deathSound = "death_fall";
					break;
				case DeathType.GRAVITY_BEAM:
					deathSound = "death_gravity_beam";
					break;
				case DeathType.METHANE_FREEZE:
					deathSound = "death_methane_freeze";
					break;
				case DeathType.REACTOR:
					deathSound = "death_reactor";
					break;
				case DeathType.SUFFOCATION:
					deathSound = "death_suffocation";
					break;
			}

            // Voice lines use a male_ or female_ prefix on the death sound name.
            PlayerVoice.Play(!Global.isFemale ? "male_" + deathSound : "female_" + deathSound);
        }
	}
	
	/// <summary>
	/// Undoes death, drowning and freezing, then teleports to the current room or loads the last
	/// save.
	/// </summary>
	public void Respawn()
	{
		alive = true;
		SetMouseLook(true);

		health = 1;
		fpc.GetPlayerCapsule().freeze = false;
		isDrowning = false;
		freezeAmount = 0;
		GetHeadBob().enabled = true;
		fpc.useGravity = true;
		BreathingSound.instance.enabled = true;
		BreathingSound.ClearExcitement();

		if(respawnByTeleport)
		{
			RoomManager.instance.TeleportToRoom(GetCurrentRoom());
		}
		else
		{
			MainMenu.LoadLastSave();
		}
	}
	
    public void SetBodyDirection (Vector3 forward) {
        bodyRotator.SetLookDir(forward);
    }

    public void SetHeadDirection(Vector3 forward)
    {
        headRotator.SetLookDir(forward);
    }

    public float GetHealth() {
        return health;
    }
    
    public bool IsAlive() {
        return alive;
    }

	public float GetDeathTime()
	{
		return deathTime;
	}
    
    /// <summary>
    /// Only in a room without earth atmosphere while an ocean is active: freeze grows within 5 of
    /// the water and thaws at 0.1 per second farther up.
    /// </summary>
    void UpdateFreeze()
	{
		if(currentRoom != null && !currentRoom.earthAtmosphere && OceanManager.instance != null && OceanManager.instance.IsAnyOceanEnabled())
		{
            float floorDist = float.PositiveInfinity;

			if(OceanManager.instance != null)
			{
				floorDist = transform.position.y - OceanManager.instance.GetWaterLevel(transform.position);
			}

			if(floorDist < FREEZE_DISTANCE)
			{
				// Height 2.5 gives 0.1 per second; at or below the water line the rate is the full
				// 0.2.
				freezeAmount += Mathf.Lerp(0, MAX_FREEZE_RATE, 1.0f - Mathf.Max(floorDist / FREEZE_DISTANCE, 0)) * Time.deltaTime;

                // Drowning adds 0.26 per second, so 0.46 in all: from zero the player freezes to
                // death in about 2.2 s.
                if(isDrowning)
				{
					freezeAmount += MAX_FREEZE_RATE * DROWN_FREEZE_MULTIPLIER * Time.deltaTime;
				}
				else if(!isDrowning)
				{
					// Sinking the head below water level - 0.3 pins the player there with gravity
					// off and the capsule frozen.
					if(transform.position.y < OceanManager.instance.GetWaterLevel(transform.position) - HEAD_OFFSET_IN_WATER)
					{
						isDrowning = true;
						GetHeadBob().enabled = false;

						fpc.useGravity = false;

                        Vector3 drownPos = transform.position;
						drownPos.y = OceanManager.instance.GetWaterLevel(transform.position) - HEAD_OFFSET_IN_WATER;
						transform.position = drownPos;

						fpc.GetPlayerCapsule().freeze = true;
					}
				}
				
				if(freezeAmount > DEADLY_FREEZE_AMOUNT && alive)
				{
					StatsTracker.dieSea = true;
					Die(DeathType.METHANE_FREEZE);
				}
			}
			else if(freezeAmount > 0)
			{
				freezeAmount -= DEFREEZE_RATE * Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Drives the fractal effect: the second value stays 1 until v passes 0.9, then rises as 1 + 50
	/// * ((v - 0.9) * 10)^2: v 0.95 gives 13.5, v 1 gives 51.
	/// </summary>
	public void SetBrightness(float v)
	{
		v = Mathf.Clamp01(v);
		
		float lighterV = Mathf.Clamp01((-0.9f + v) * 10);
		
		PlayerCameraEffects camEffects = GetComponent<PlayerCameraEffects>();
		if(camEffects != null)
		{
			camEffects.SetFractal(v, 1.0f + lighterV * lighterV * 50);
		}
	}

    /// <summary>
    /// In OCULUS_RIFT mode a tiny box is drawn in the corner, and the debug-key state is shown
    /// while its timer runs.
    /// </summary>
    void OnGUI() {
        if(GetCameraMode() == CameraMode.OCULUS_RIFT) {
            GUI.Box(new Rect(0, 0, 5, 5), ".");
        }

        if(debugInputEnabledMessageTimer > 0) {
            debugInputEnabledMessageTimer -= Time.deltaTime;
            GUI.Label(new Rect(10, 10, 150, 20), DebugInputManager.debugInputEnabled ? "Debug keys ON" : "Debug keys OFF");
        }
    }
    #endregion

	#region Debug Input
	
	/// <summary>
	/// Checks the debug keys each frame; DebugInputManager reports them only while debug input is
	/// on.
	/// </summary>
	public void HandleDebugInput()
	{
        if (DebugInputManager.GetKeyDown(KeyCode.F1, this, KeyCode.LeftControl)) {
            VRSettings.showDeviceView = !VRSettings.showDeviceView;
        }

        if (DebugInputManager.GetKeyDown(KeyCode.PageUp, this, KeyCode.LeftControl)) {
            VRSettings.renderScale = VRSettings.renderScale + 0.1f;
            Debug.Log("Increasing native texture scale: New scale " + VRSettings.renderScale);
        }

        if (DebugInputManager.GetKeyDown(KeyCode.PageDown, this, KeyCode.LeftControl)) {
            VRSettings.renderScale = VRSettings.renderScale - 0.1f;
            Debug.Log("Increasing native texture scale: New scale " + VRSettings.renderScale);
        }

        if (DebugInputManager.GetKeyDown(KeyCode.F11, this, KeyCode.LeftControl)) {
            Screen.fullScreen = !Screen.fullScreen;
        }

        // Plain F1 switches between screen and OCULUS_RIFT.
        if (DebugInputManager.GetKeyDown(KeyCode.F1, this)) {
            ToggleOculus();
        }
        
		// F3 flips between TITAN and EARTH gravity.
		if(DebugInputManager.GetKeyDown(KeyCode.F3, this))
        {
            if(Gravity.GetMode() == Gravity.Mode.TITAN)
            {
                Gravity.SetMode(Gravity.Mode.EARTH, false);
            }
            else
            {
                Gravity.SetMode(Gravity.Mode.TITAN, false);
            }
        } 

        if(DebugInputManager.GetKeyDown(KeyCode.F5, this)) {
            HUDFPS hudFPS = Singleton<HUDFPS>.instance;
            
            if(hudFPS != null) {
                hudFPS.enabled = !hudFPS.enabled;
            }
        }

        if(DebugInputManager.GetKeyDown(KeyCode.F7, this)) {
            Singleton<SaveManager>.instance.Save("Manual save");
        }
        
        if(DebugInputManager.GetKeyDown(KeyCode.F8, this)) {
            MainMenu.LoadLastSave();
        }

        if(DebugInputManager.GetKeyDown(KeyCode.F11, this)) {
            Camera cam = instance.GetActiveCamera();
            Utils.CaptureCubemap(cam);
        }

		if(DebugInputManager.GetKeyDown(KeyCode.F12, this))
		{
			bool superScreenshot = false;

            if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
                superScreenshot = true;
            }
            
            Utils.TakeScreenshot(superScreenshot);
        }
        
		if(DebugInputManager.GetKeyDown(KeyCode.F4, this))
        {
        	// Fly mode turns off the collider, gravity, head bob, helmet and the character, and
        	// clears velocity on entry.
        	flyMode = !flyMode;
        	
			GetComponent<Collider>().enabled = !flyMode;
			fpc.useGravity = !flyMode;

			FirstPersonHeadBob headbob = GetComponentInChildren<FirstPersonHeadBob>();
        	
        	if(headbob != null)
        	{
	        	headbob.enabled = !flyMode;
        	}

			if(Helmet.instance != null)
			{
				Helmet.instance.SetActive(!flyMode);
			}

			if(flyMode)
			{
				fpc.SetVelocity(Vector3.zero);
			}
			
			fpc.enabled = !flyMode;
        }

		// Fly movement follows the camera's rotation: axes move horizontally, E and Q rise and
		// sink, Shift is ten times faster; speed is in units per second.
		if(flyMode)
		{
			if(controlsEnabled)
			{
				float speedMultiplier = 1;
				
				if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
					speedMultiplier *= 10;
				}

				float horizontal = CrossPlatformInput.GetAxis("Horizontal");
				float vertical = CrossPlatformInput.GetAxis("Vertical");

                float upDown = 0;
                if (Input.GetKey(KeyCode.E)) {
                    upDown += 1;
                }
                if (Input.GetKey(KeyCode.Q)) {
                    upDown -= 1;
                }
                
                Vector3 input = new Vector3(horizontal, upDown, vertical);
                transform.position += cameraRotation.rotation * (input * speedMultiplier * Time.deltaTime);
				
			}
		}

		// Body rotation in vr mode
		if(DebugInputManager.GetKeyDown(KeyCode.B, this, KeyCode.LeftShift))
		{
			bodyRotator.dontSmoothInVR = !bodyRotator.dontSmoothInVR;
			Debug.Log("Body rotation acceleration in VR: " + !bodyRotator.dontSmoothInVR);
		}

		// Oculus position
		if(DebugInputManager.GetKeyDown(KeyCode.H, this, KeyCode.LeftShift))
		{
			fpc.oculusPosTrackingBodySync = !fpc.oculusPosTrackingBodySync;
			Debug.Log("Oculus positional tracking body sync: " + fpc.oculusPosTrackingBodySync);
		}

		// Rift transition
		if(DebugInputManager.GetKeyDown(KeyCode.F9, this))
		{
			StartCoroutine(RiftTransition(null));
		}
		
		// Teleport all quest items near
		if(DebugInputManager.GetKeyDown(KeyCode.Q, this, KeyCode.RightShift))
		{
			if(QuestItem.items != null)
			{
                // The quest items are copied into an array first, so the loop below does not
                // enumerate the live collection while changing items.
                QuestItem[] items = new QuestItem[QuestItem.items.Count];
                int tempI = 0;
                foreach (QuestItem item in QuestItem.items) {
                    items[tempI++] = item;
                }

				foreach(QuestItem item in items)
				{
					if(!item.enabled)
                    {
						continue;
                    }

					// only if they aren't carried by the player
					if(!Utils.IsParentInHierarchy(item.transform, transform))
					{
						// Teleport the object to in front of the player
						item.gameObject.SetActive(true);
						// Items not under the player appear within 0.5 of a point one unit ahead,
						// become visible and collide again, and go under the current room, which
						// must exist.
						item.transform.position = transform.position + transform.forward + UnityEngine.Random.insideUnitSphere * 0.5f;
                        
						foreach(Renderer r in item.GetComponentsInChildren<Renderer>())
						{
							r.enabled = true;
						}
						
						// parent it to the current room
						item.transform.parent = currentRoom.transform;
						
						// Turn the collisions on
						item.EnableColliders(true);
						
						// Check for a rididbody
						Rigidbody rigi = item.GetComponentInChildren<Rigidbody>();
						if(rigi != null)
						{
							rigi.isKinematic = false;
                            rigi.constraints = RigidbodyConstraints.None;
							rigi.detectCollisions = true;
                            rigi.useGravity = true;
						}
					}
				}
			}
		}

        // Reset achievements
        if(DebugInputManager.GetKeyDown(KeyCode.N, this, KeyCode.RightShift)) {
            // Clears tracked statistics and all achievements.
            StatsTracker.ResetAll();
            AchievementManager.GetInstance().ClearAllAchievements();
        }
	}
	
	#endregion

    /// <summary>
    /// Fade-in is held back only in the main scene while the landing pod sequence is pending.
    /// </summary>
    public static bool AllowSceneFadeIn() {
        return !Utils.IsMainScene() || !playLandingPodSounds;
    }
    
    /// <summary>
    /// Waits a frame, then plays the hatch, compactor and three steps with controls off (about 3.7
    /// s), restores control, clears the flag, and after 80% of the fade-in time starts the outdoor
    /// music.
    /// </summary>
    IEnumerator LandingPodSounds()
    {   
		yield return null;
		Sound.SetMasterVolume(1);
        instance.SetControls(false);
        instance.SetMouseLook(false);
        Sound.PlaySound("hatch_move", transform.position + Vector3.up);
        yield return new WaitForSeconds(1);
        Sound.PlaySound("trash_compactor_close", transform.position + Vector3.down);
        yield return new WaitForSeconds(1.5f);
        Sound.PlaySound("walk_titan_metal_lp", leftFootAudioPos);
        yield return new WaitForSeconds(0.4f);
        Sound.PlaySound("walk_titan_metal_lp", rightFootAudioPos);
        yield return new WaitForSeconds(0.4f);
        Sound.PlaySound("walk_titan_metal_lp", leftFootAudioPos);
        yield return new WaitForSeconds(0.4f);
        instance.SetControls(true);
        instance.SetMouseLook(true);
        playLandingPodSounds = false;    
        yield return new WaitForSeconds(SceneLoader.GetFadeInTime() * 0.8f);

        if(Outdoor.instance != null) {
            Outdoor.instance.PlayOutdoorMusic();
        }
    }

    public List<string> GetExcludeCarryLayers() {
        return excludeCarryLayers;
    }

	// Teleport movement
	public void SetTeleport (bool isEnabled) {

		// Adds a TeleportMove to the player when none exists; in screen mode teleport stays off
		// whatever isEnabled says.
		if(TeleportMove.instance == null) {
			Player.instance.gameObject.AddComponent<TeleportMove>();
		}

		TeleportMove teleporter = TeleportMove.instance;
        
        if(GetCameraMode() == CameraMode.SCREEN_CAMERA) {
            teleporter.enabled = false;
        } else {
            teleporter.enabled = isEnabled;
        }
    }

    /// <summary>
    /// False when no TeleportMove exists.
    /// </summary>
    public bool IsTeleport() {

        if(TeleportMove.instance == null) {
            return false;
        }

		return TeleportMove.instance.enabled;
	}
    
	/// <summary>
	/// Attaches the camera rig while moving, so the rig moves with the body, then detaches it again
	/// if it was detached.
	/// </summary>
	public void SetPosition(Vector3 newPos)
	{
		bool wasAttached = fpc.rigAttached;
		
		fpc.AttachCameraRig(true);
		transform.position = newPos;
		
		if(!wasAttached)
		{
			fpc.DetachCameraRig();
		}
	}

    bool isUpdatingPhysicsMatrix = false;
    /// <summary>
    /// IsUpdatingPhysicsMatrix reports true from the start of this coroutine until the next fixed
    /// update.
    /// </summary>
    IEnumerator UpdatePhysicsMatrix() {
        isUpdatingPhysicsMatrix = true;
        yield return new WaitForFixedUpdate();
        isUpdatingPhysicsMatrix = false;
    }

    public bool IsUpdatingPhysicsMatrix() {
        return isUpdatingPhysicsMatrix;
    }
}
