/*
 * Polls Oculus Touch or SteamVR controllers each frame into per-hand snapshots, animates matching
 * controller models, and serves the results through getters where hand 0 is left and any other
 * value is right. SetHandcontols picks the live backend from the player's camera mode. Update then
 * runs UpdateInput and the optional debug readout, and LateUpdate moves the hands onto the rig
 * anchors and drags carried collectables along. Vibrate only stores a strength and a deadline,
 * which UpdateInput applies each frame. UpdateActionIcons sets icon materials for the current
 * hand-control mode and records the localization icon, which later methods show, hide or reparent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//-------------------------------------------------------------------------
public class HandControls : Singleton<HandControls>
{
	public static HandControls Instance;

	/// <summary>
	/// The hand objects that SetHandcontols activates or deactivates and that CopyHandTransforms
	/// moves onto the active rig's anchors each LateUpdate. GetForwards reads their forward axes.
	/// </summary>
	public Transform leftHand;
	public Transform rightHand;

	public GameObject OVRRig;
	public GameObject SteamVRRig;

	/// <summary>
	/// Anchors whose world position and rotation CopyHandTransforms copies onto leftHand and
	/// rightHand, one pair per backend. Only the pair for the backend whose flag is set is read.
	/// </summary>
	public Transform OVRcopyLeftHandPosFrom;
	public Transform OVRcopyRightHandPosFrom;
	public Transform SteamVRcopyLeftHandPosFrom;
	public Transform SteamVRcopyRightHandPosFrom;
	/// <summary>
	/// Tracked-object components whose index selects the SteamVR_Controller device to read.
	/// UpdateInput and UpdateDebugString skip a hand when its index is not positive, while GetAny
	/// checks isValid instead.
	/// </summary>
	public SteamVR_TrackedObject SteamVRleftController;
	public SteamVR_TrackedObject SteamVRrightController;

	/// <summary>
	/// Optional readout for UpdateDebugString; when it is left unassigned the debug string is never
	/// built.
	/// </summary>
	public Text text;

	/// <summary>
	/// Backend flags written by SetHandcontols, which sets at most one of them to true based on the
	/// camera mode. UpdateInput, CopyHandTransforms, UpdateActionIcons and GetAny branch on them.
	/// </summary>
	public bool useOVR = false;
	public bool useSteamVR = false;

	/// <summary>
	/// Latest thumbstick (Touch) or touchpad (SteamVR) position per hand, kept between frames so
	/// the axis getters and sector tests read the last polled value.
	/// </summary>
	Vector2 leftAxis;
	Vector2 rightAxis;

	/// <summary>
	/// Face-button states, written only by the Touch branch of UpdateInput, so under SteamVR they
	/// keep whatever they last held. The Down variants come from GetDown and mark the frame in
	/// which the button went down.
	/// </summary>
	bool buttonA = false;
	bool buttonB = false;
	bool buttonX = false;
	bool buttonY = false;

	bool buttonADown = false;
	bool buttonBDown = false;
	bool buttonXDown = false;
	bool buttonYDown = false;

	/// <summary>
	/// Per-hand snapshot of one frame's input plus the pending rumble request; UpdateInput writes
	/// it and the hand-indexed getters read it. A field the active backend does not write keeps its
	/// previous value; for example menuButtonDown is written only by the SteamVR branch.
	/// </summary>
	struct HandButtons
	{
		/// <summary>
		/// Set to 0 or 1 in Start; the getters choose a snapshot from their own hand argument
		/// rather than from this field.
		/// </summary>
		public int hand;
		public bool press;
		public bool pressDown;
		public bool menuButtonDown;
		public bool grabButton;
		public bool actionButton;
		public bool grabButtonDown;
		public bool actionButtonDown;
		public bool grabButtonUp;
		public float grabValue;

		/// <summary>
		/// Velocities as reported by the backend. Under Touch the angular value is the Euler-angle
		/// form of the reported rotation, scaled down when small (see UpdateInput).
		/// </summary>
		public Vector3 velocity;
		public Vector3 angularVelocity;

		/// <summary>
		/// Vibration strength, and the Time.time deadline up to which UpdateInput keeps driving the
		/// motor; Vibrate sets both.
		/// </summary>
		public float rumble;
		public float rumbleTimer;
	};
	/// <summary>
	/// One snapshot per hand. HandButtons is a struct, so a method that assigns one to a local
	/// works on a copy.
	/// </summary>
	HandButtons leftHandButtons;
	HandButtons rightHandButtons;

	/// <summary>
	/// Hand models switched on and off together with the hand objects in SetHandcontols.
	/// </summary>
	public Transform ovrLeftHandModel;
	public Transform ovrRightHandModel;

	/// <summary>
	/// How far, in the knob's local space, a fully deflected touchpad axis moves the knob from its
	/// rest position.
	/// </summary>
	float touchPadKnobMaxDistance = 0.0164f;
	/// <summary>
	/// Rest position of the knob, captured once in Start from the left knob and used for both
	/// hands.
	/// </summary>
	Vector3 touchPadKnobCenterPos;

	/// <summary>
	/// Prompt that SetHandcontols shows with the Touch or Vive sprite until DismissTutorial is
	/// called.
	/// </summary>
	public GameObject triggerTutorial;
	public SpriteRenderer triggerTutorialRenderer;
	public Sprite triggerTutorialTouch;
	public Sprite triggerTutorialVive;

	/// <summary>
	/// Source of the most recent input, read by WasHandControllerLastController. Any Input key
	/// press sets Other; controller presses set Touch or SteamVR.
	/// </summary>
	enum LastPress
	{
		Touch,
		SteamVR,
		Other
	}

	/// <summary>
	/// Icon quad chosen by UpdateActionIcons for the current mode, plus its original parent, so
	/// SetModelVisibility can move the icon to a hand and back again.
	/// </summary>
	Transform localizationIcon;
	Transform localizationParent;

	/// <summary>
	/// Starts as Touch, so WasHandControllerLastController reports true before any input arrives.
	/// </summary>
	LastPress lastPress = LastPress.Touch;


	/// <summary>
	/// Inspector-assigned parts of one SteamVR controller model. UpdateInput drives the animators
	/// with SetPhase values from 0 to 1 and moves the touchpad knob.
	/// </summary>
	[System.Serializable]
	public struct SteamVRButtons
	{
		public AnimateLocalPosition menu;
		public AnimateLocalRotation trigger;
		public AnimateLocalPosition touchPad;
		public AnimateLocalPosition grip1;
		public AnimateLocalPosition grip2;
		public MeshRenderer handRenderer;
		public Transform touchPadKnob;
		public GameObject steamVRControllerModel;
	}

	/// <summary>
	/// Icon quads on one SteamVR controller. UpdateActionIcons enables them and assigns their
	/// materials per hand-control mode; touchPad0 to touchPad2 hold the three left-touchpad actions
	/// in point and move modes.
	/// </summary>
	[System.Serializable]
	public struct SteamVRActionQuads
	{
		public MeshRenderer menu;
		public MeshRenderer trigger;
		public MeshRenderer grip1;
		public MeshRenderer grip2;
		public MeshRenderer touchPadUp;
		public MeshRenderer touchPadDown;
		public MeshRenderer touchPad0;
		public MeshRenderer touchPad1;
		public MeshRenderer touchPad2;
		public MeshRenderer touchPad3;
		public MeshRenderer touchPad4;
		public MeshRenderer touchPadDivider;
	}

	/// <summary>
	/// Inspector-assigned parts of one Touch controller model. button1 and button2 animate from Y
	/// and X on the left and from B and A on the right, and stick is tilted directly from the
	/// thumbstick axis.
	/// </summary>
	[System.Serializable]
	public struct OVRButtons
	{
		public AnimateLocalPosition button1;
		public AnimateLocalPosition button2;
		public AnimateLocalRotation trigger;
		public AnimateLocalPosition grip;
		public AnimateLocalPosition stickPos; //The position-animation for the stick
		public Transform stick; //The stick itself
		public MeshRenderer handRenderer;
		public GameObject ovrControllerModel;
	}

	/// <summary>
	/// Icon quads on one Touch controller, filled by UpdateActionIcons whenever SteamVR is not in
	/// use.
	/// </summary>
	[System.Serializable]
	public struct OVRActionQuads
	{
		public MeshRenderer button1;
		public MeshRenderer button2;
		public MeshRenderer trigger;
		public MeshRenderer grip;
		public MeshRenderer stick;
		public MeshRenderer stickDown;
	}

	/// <summary>
	/// Per-hand instances of the structs above, assigned in the inspector. UpdateInput animates the
	/// Buttons sets, and UpdateActionIcons fills the Actions sets.
	/// </summary>
	public SteamVRButtons leftSteamVRButtons;
	public SteamVRButtons rightSteamVRButtons;
	public SteamVRActionQuads leftSteamVRActions;
	public SteamVRActionQuads rightSteamVRActions;
	public OVRButtons leftOVRButtons;
	public OVRButtons rightOVRButtons;
	public OVRActionQuads leftOVRActions;
	public OVRActionQuads rightOVRActions;

	public Material actionFlashlight;
	public Material actionJump;
	public Material actionRun;
	public Material actionLocalize;
	public Material actionTeleport;
	public Material actionUndoTeleport;
	public Material actionInventory;
	public Material actionPrimary;
	public Material actionSecondary;
	public Material actionHorizontalDivider;
	public Material actionTriDivider;
	public Material actionQuadDivider;
	public Material actionStarDivider;
	public Material actionCrouch;
	public Material actionArrowAll;
	public Material actionArrowUp;
	public Material actionArrowDown;
	public Material actionArrowHorizontal;
	public Material actionResetTracking;

	/// <summary>
	/// Static, so they survive scene changes for the life of the process. Auto-activation of Touch
	/// controls happens at most once, and the trigger tutorial stays dismissed after
	/// DismissTutorial.
	/// </summary>
	static bool firstHandControlAutoActivation = false;
	static bool tutorialShown = false;

	// Use this for initialization
	void Start()
	{
		transform.parent = null; //Escape DontDestroyOnLoad
		// Hand indices follow the getters' rule of 0 for left and 1 for right.
		leftHandButtons.hand = 0;
		rightHandButtons.hand = 1;

		// Without the left touchpad knob the component disables itself, which stops Update and
		// LateUpdate. No input is polled and the hands are never moved.
		if (leftSteamVRButtons.touchPadKnob == null)
		{
			this.enabled = false;
			return;
		}

		// Captured before any input moves the knob, so the offsets applied in UpdateInput start
		// from the model's authored position.
		touchPadKnobCenterPos = leftSteamVRButtons.touchPadKnob.localPosition;

		//Hide hand controls if touch controllers aren't plugged in, otherwise the headset would be connected to the fake controller on boot
		if (Player.instance != null && Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT && Settings.GetBoolDefault("pollen_handcontrols", false))
		{
			// The setting is cleared only when Touch is not the reported controller set and
			// neither hand is position-tracked; a single tracked hand keeps it on.
			if (OVRInput.GetConnectedControllers() != OVRInput.Controller.Touch
				&& !OVRInput.GetControllerPositionTracked(OVRInput.Controller.LTouch)
				&& !OVRInput.GetControllerPositionTracked(OVRInput.Controller.RTouch))
			{
				Debug.Log("Auto disable hand controls");
				Settings.SetBool("pollen_handcontrols", false);
				Player.instance.UpdateVRSettings();
				VRMenu.instance.UpdateVRTab();
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		//Auto enable hand controls if touch controllers are plugged in on start
		if (Time.time > 1 && !useOVR && !firstHandControlAutoActivation)
		{
			// Auto-enable waits until Time.time passes 1 second, skips the Boot scene, and needs
			// Touch reported as connected with both hands tracked. Once it fires, the static flag
			// blocks it for the rest of the process, even if the setting is later turned off.
			if (SceneManager.GetActiveScene().name != "Boot" && Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT
				&& OVRInput.GetConnectedControllers() == OVRInput.Controller.Touch
				&& OVRInput.GetControllerPositionTracked(OVRInput.Controller.LTouch)
				&& OVRInput.GetControllerPositionTracked(OVRInput.Controller.RTouch))
            {
				Debug.Log("Auto change to Touch: " + OVRInput.GetConnectedControllers());
				Settings.SetBool("pollen_handcontrols", true);
				Player.instance.UpdateVRSettings();
				VRMenu.instance.UpdateVRTab();
				firstHandControlAutoActivation = true;
			}
		}
		// Input is polled before the debug readout, so both see the same frame of controller
		// state.
		UpdateInput();

		UpdateDebugString();
	}

	void LateUpdate()
	{
		// LateUpdate runs after every component's Update in the frame, so any anchor pose changes
		// made during Update are picked up here before the hands are placed.
		CopyHandTransforms();
	}

	/// <summary>
	/// Returns the state actually applied. Asking for on outside Rift or SteamVR camera mode logs a
	/// warning and turns everything off. Example: isOn true in STEAM_VR mode gives useOVR false and
	/// useSteamVR true, and the method returns true.
	/// </summary>
	public bool SetHandcontols(bool isOn)
	{
		useOVR = Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT ? isOn : false;
		useSteamVR = Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR ? isOn : false;

		if (!useOVR && !useSteamVR)
        {
			if (isOn)
            {
				Debug.LogWarning("Can't enable hand controls, not in vr mode");
				isOn = false;
            }
        }

		// Both hand objects and both Touch hand models follow the final state, whichever backend
		// is active.
		leftHand.gameObject.SetActive(isOn);
		rightHand.gameObject.SetActive(isOn);

		ovrLeftHandModel.gameObject.SetActive(isOn);
		ovrRightHandModel.gameObject.SetActive(isOn);

		// Icons are refreshed here because the backend flags just changed, and UpdateActionIcons
		// picks its branch from useSteamVR.
		UpdateActionIcons();

		if (triggerTutorial != null)
        {
			// The tutorial appears only when turning on and not yet dismissed; every other call
			// hides it. The sprite follows the backend chosen above.
			if (isOn && !tutorialShown)
			{
				triggerTutorialRenderer.sprite = useOVR ? triggerTutorialTouch : triggerTutorialVive;
				triggerTutorial.SetActive(true);
			}
			else
			{
				triggerTutorial.SetActive(false);
			}
		}

		return isOn;
	}

	/// <summary>
	/// Rebuilds the hand snapshots from whichever backend is on; a backend that is off is not read,
	/// so the values it last wrote stay in place. Input.anyKeyDown is checked first, so a
	/// controller press in the same frame can replace Other with Touch or SteamVR.
	/// </summary>
	void UpdateInput()
	{
		if (Input.anyKeyDown)
			lastPress = LastPress.Other;

		if (useOVR)
		{
			// Read from the combined Active controller, where Primary is the left stick and
			// Secondary is the right.
			leftAxis = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Active);
			rightAxis = OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick, OVRInput.Controller.Active);

			buttonA = OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.Active);
			buttonB = OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Active);
			buttonX = OVRInput.Get(OVRInput.Button.Three, OVRInput.Controller.Active);
			buttonY = OVRInput.Get(OVRInput.Button.Four, OVRInput.Controller.Active);

			// GetDown reports only the frame in which the button went down, so these flags are
			// recomputed every poll.
			buttonADown = OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active);
			buttonBDown = OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.Active);
			buttonXDown = OVRInput.GetDown(OVRInput.Button.Three, OVRInput.Controller.Active);
			buttonYDown = OVRInput.GetDown(OVRInput.Button.Four, OVRInput.Controller.Active);

			// The index trigger maps to the action button and the hand trigger to grab; grabValue
			// keeps the analog 0 to 1 hand-trigger amount alongside the boolean.
			leftHandButtons.actionButton = OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active);
			leftHandButtons.actionButtonDown = OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active);
			leftHandButtons.grabButton = OVRInput.Get(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Active);
			leftHandButtons.grabButtonDown = OVRInput.GetDown(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Active);
			leftHandButtons.grabButtonUp = OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Active);
			leftHandButtons.grabValue = OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Active);
			leftHandButtons.press = OVRInput.Get(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.Active);
			leftHandButtons.pressDown = OVRInput.GetDown(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.Active);

			rightHandButtons.actionButton = OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active);
			rightHandButtons.actionButtonDown = OVRInput.GetDown(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active);
			rightHandButtons.grabButton = OVRInput.Get(OVRInput.Button.SecondaryHandTrigger, OVRInput.Controller.Active);
			rightHandButtons.grabButtonDown = OVRInput.GetDown(OVRInput.Button.SecondaryHandTrigger, OVRInput.Controller.Active);
			rightHandButtons.grabButtonUp = OVRInput.GetUp(OVRInput.Button.SecondaryHandTrigger, OVRInput.Controller.Active);
			rightHandButtons.grabValue = OVRInput.Get(OVRInput.Axis1D.SecondaryHandTrigger, OVRInput.Controller.Active);
			rightHandButtons.press = OVRInput.Get(OVRInput.Button.SecondaryThumbstick, OVRInput.Controller.Active);
			rightHandButtons.pressDown = OVRInput.GetDown(OVRInput.Button.SecondaryThumbstick, OVRInput.Controller.Active);

			leftHandButtons.velocity = OVRInput.GetLocalControllerVelocity(OVRInput.Controller.LTouch);
			rightHandButtons.velocity = OVRInput.GetLocalControllerVelocity(OVRInput.Controller.RTouch);

			// Angular velocity is the Euler form of the reported rotation, then scaled by its
			// magnitude times 0.33, capped at 1. For example, a magnitude of 2 is scaled by 0.66
			// to about 1.32, while any magnitude of about 3.03 or more is left unchanged.
			leftHandButtons.angularVelocity = OVRInput.GetLocalControllerAngularVelocity(OVRInput.Controller.LTouch).eulerAngles;
			leftHandButtons.angularVelocity *= Mathf.Min(leftHandButtons.angularVelocity.magnitude * 0.33f, 1f);
			rightHandButtons.angularVelocity = OVRInput.GetLocalControllerAngularVelocity(OVRInput.Controller.RTouch).eulerAngles;
			rightHandButtons.angularVelocity *= Mathf.Min(rightHandButtons.angularVelocity.magnitude * 0.33f, 1f);

			// Each model button is at phase 1 while held and 0 otherwise; the left pair follows Y
			// and X and the right pair follows B and A.
			leftOVRButtons.button1.SetPhase(OVRInput.Get(OVRInput.Button.Four, OVRInput.Controller.Active) ? 1 : 0);
			leftOVRButtons.button2.SetPhase(OVRInput.Get(OVRInput.Button.Three, OVRInput.Controller.Active) ? 1 : 0);
			rightOVRButtons.button1.SetPhase(OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Active) ? 1 : 0);
			rightOVRButtons.button2.SetPhase(OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.Active) ? 1 : 0);

			// Triggers and grips pass their analog value straight through as the animation phase.
			leftOVRButtons.trigger.SetPhase(OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.Active));
			leftOVRButtons.grip.SetPhase(OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Active));
			rightOVRButtons.trigger.SetPhase(OVRInput.Get(OVRInput.Axis1D.SecondaryIndexTrigger, OVRInput.Controller.Active));
			rightOVRButtons.grip.SetPhase(OVRInput.Get(OVRInput.Axis1D.SecondaryHandTrigger, OVRInput.Controller.Active));

			// Sticks tilt up to 30 degrees per axis. The left stick negates x and the right does
			// not, so a full-right push of (1,0) gives (0,-30,0) on the left model and (0,30,0) on
			// the right.
			leftOVRButtons.stick.localEulerAngles = new Vector3(-leftAxis.y * 30, -leftAxis.x * 30, 0);
			rightOVRButtons.stick.localEulerAngles = new Vector3(-rightAxis.y * 30, rightAxis.x * 30, 0);
			leftOVRButtons.stickPos.SetPhase(leftHandButtons.press ? 1 : 0);
			rightOVRButtons.stickPos.SetPhase(rightHandButtons.press ? 1 : 0);

			// Until the deadline set by Vibrate, the motor runs with frequency and amplitude both
			// equal to rumble; after it, the motor is set to zero every frame.
			if (Time.time < leftHandButtons.rumbleTimer)
			{
				OVRInput.SetControllerVibration(leftHandButtons.rumble, leftHandButtons.rumble, OVRInput.Controller.LTouch);
			}
			else
			{
				OVRInput.SetControllerVibration(0, 0, OVRInput.Controller.LTouch);
			}

			if (Time.time < rightHandButtons.rumbleTimer)
			{
				OVRInput.SetControllerVibration(rightHandButtons.rumble, rightHandButtons.rumble, OVRInput.Controller.RTouch);
			}
			else
			{
				OVRInput.SetControllerVibration(0, 0, OVRInput.Controller.RTouch);
			}

			// Any Touch button going down marks Touch as the last controller, overriding the Other
			// set above.
			if(OVRInput.GetDown(OVRInput.Button.Any, OVRInput.Controller.Active))
            {
				lastPress = LastPress.Touch;
			}
		}

		if (useSteamVR)
		{
			// Each hand is read only when its tracked index is positive; otherwise its snapshot
			// keeps the values from the last frame in which it was read.
			int leftIndex = (int)SteamVRleftController.index;
			int rightIndex = (int)SteamVRrightController.index;

			if (leftIndex > 0)
			{
				// Grip maps to grab and the trigger to action, as in the Touch branch; grabValue
				// is the x component of the grip axis.
				leftHandButtons.grabButton = SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_Grip);
				leftHandButtons.grabValue = SteamVR_Controller.Input(leftIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_Grip).x;
				leftHandButtons.grabButtonDown = SteamVR_Controller.Input(leftIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_Grip);
				leftHandButtons.grabButtonUp = SteamVR_Controller.Input(leftIndex).GetPressUp(Valve.VR.EVRButtonId.k_EButton_Grip);

				leftHandButtons.actionButtonDown = SteamVR_Controller.Input(leftIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger);
				leftHandButtons.actionButton = SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger);
				leftHandButtons.menuButtonDown = SteamVR_Controller.Input(leftIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu);
				leftHandButtons.press = SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				leftHandButtons.pressDown = SteamVR_Controller.Input(leftIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);

				leftHandButtons.velocity = SteamVR_Controller.Input(leftIndex).velocity;
				leftHandButtons.angularVelocity = SteamVR_Controller.Input(leftIndex).angularVelocity;

				// The touchpad axis becomes leftAxis, which GetLeftHandAxis and the sector tests
				// read.
				Vector2 axis = SteamVR_Controller.Input(leftIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				leftAxis = axis;

				// Touching, clicking and releasing the touchpad each request a short pulse. These
				// calls only set rumble and rumbleTimer; the pulse itself is sent a few lines
				// below in this same frame.
				if (SteamVR_Controller.Input(leftIndex).GetTouchDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad))
					Vibrate(0, 0.1f, 0.1f);

				if (leftHandButtons.pressDown)
					Vibrate(0, 0.3f, 0.1f);

				if (SteamVR_Controller.Input(leftIndex).GetPressUp(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad))
					Vibrate(0, 0.1f, 0.1f);

				// The pulse lasts 1000 times rumble microseconds, so 0.3 gives 300 and 0.1 gives
				// 100. It is sent again every frame until the deadline passes.
				if (Time.time < leftHandButtons.rumbleTimer)
				{
					SteamVR_Controller.Input(leftIndex).TriggerHapticPulse((ushort)(1000 * leftHandButtons.rumble), Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				}

				// Each part of the left model gets a phase from 0 to 1 taken from this frame's
				// snapshot.
				leftSteamVRButtons.menu.SetPhase(SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu) ? 1 : 0);
				leftSteamVRButtons.grip1.SetPhase(leftHandButtons.actionButton ? 1 : 0);
				leftSteamVRButtons.grip2.SetPhase(leftHandButtons.actionButton ? 1 : 0);
				leftSteamVRButtons.trigger.SetPhase(leftHandButtons.grabValue);
				leftSteamVRButtons.touchPad.SetPhase(leftHandButtons.press ? 1 : 0);

				// A centred axis hides the knob. Otherwise the knob moves from its rest position
				// by the axis times touchPadKnobMaxDistance, so an x of 1 shifts it 0.0164 along
				// Vector3.left and a y of 1 shifts it 0.0164 along Vector3.up.
				if (Mathf.Approximately(axis.x, 0) && Mathf.Approximately(axis.y, 0))
				{
					leftSteamVRButtons.touchPadKnob.gameObject.SetActive(false);
				}
				else
				{
					leftSteamVRButtons.touchPadKnob.gameObject.SetActive(true);
					leftSteamVRButtons.touchPadKnob.localPosition = touchPadKnobCenterPos + (axis.x * touchPadKnobMaxDistance * Vector3.left) + (axis.y * touchPadKnobMaxDistance * Vector3.up);
				}
			}

			// Same sequence for the right controller, writing rightAxis and requesting pulses for
			// hand 1.
			if (rightIndex > 0)
			{
				rightHandButtons.grabButton = SteamVR_Controller.Input(rightIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_Grip);
				rightHandButtons.grabValue = SteamVR_Controller.Input(rightIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_Grip).x;
				rightHandButtons.grabButtonDown = SteamVR_Controller.Input(rightIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_Grip);
				rightHandButtons.grabButtonUp = SteamVR_Controller.Input(rightIndex).GetPressUp(Valve.VR.EVRButtonId.k_EButton_Grip);

				rightHandButtons.actionButtonDown = SteamVR_Controller.Input(rightIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger);
				rightHandButtons.actionButton = SteamVR_Controller.Input(rightIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger);
				rightHandButtons.menuButtonDown = SteamVR_Controller.Input(rightIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu);
				rightHandButtons.press = SteamVR_Controller.Input(rightIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				rightHandButtons.pressDown = SteamVR_Controller.Input(rightIndex).GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);

				rightHandButtons.velocity = SteamVR_Controller.Input(rightIndex).velocity;
				rightHandButtons.angularVelocity = SteamVR_Controller.Input(rightIndex).angularVelocity;

				Vector2 axis = SteamVR_Controller.Input(rightIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				rightAxis = axis;

				if (SteamVR_Controller.Input(rightIndex).GetTouchDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad))
					Vibrate(1, 0.1f, 0.1f);

				if (rightHandButtons.pressDown)
					Vibrate(1, 0.3f, 0.1f);

				if (SteamVR_Controller.Input(rightIndex).GetPressUp(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad))
					Vibrate(1, 0.1f, 0.1f);

				if (Time.time < rightHandButtons.rumbleTimer)
				{
					SteamVR_Controller.Input(rightIndex).TriggerHapticPulse((ushort)(1000 * rightHandButtons.rumble), Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad);
				}

				rightSteamVRButtons.menu.SetPhase(SteamVR_Controller.Input(rightIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu) ? 1 : 0);
				rightSteamVRButtons.grip1.SetPhase(rightHandButtons.actionButton ? 1 : 0);
				rightSteamVRButtons.grip2.SetPhase(rightHandButtons.actionButton ? 1 : 0);
				rightSteamVRButtons.trigger.SetPhase(rightHandButtons.grabValue);
				rightSteamVRButtons.touchPad.SetPhase(rightHandButtons.press ? 1 : 0);

				if (Mathf.Approximately(axis.x, 0) && Mathf.Approximately(axis.y, 0))
				{
					rightSteamVRButtons.touchPadKnob.gameObject.SetActive(false);
				}
				else
				{
					rightSteamVRButtons.touchPadKnob.gameObject.SetActive(true);
					rightSteamVRButtons.touchPadKnob.localPosition = touchPadKnobCenterPos + (axis.x * touchPadKnobMaxDistance * Vector3.left) + (axis.y * touchPadKnobMaxDistance * Vector3.up);
				}
			}



			// Only a grip press marks SteamVR as the last controller; other SteamVR buttons leave
			// lastPress unchanged.
			if (rightHandButtons.grabButtonDown || leftHandButtons.grabButtonDown)
            {
				lastPress = LastPress.SteamVR;
			}
		}
	}

	/// <summary>
	/// Snaps each hand onto the active backend's anchors, then shifts any carried collectable by
	/// the displacement the hand just made. If either hand is unassigned it returns before doing
	/// anything.
	/// </summary>
	void CopyHandTransforms()
	{
		if (leftHand == null || rightHand == null)
			return;

		// Positions are saved before the copy so the displacement can be measured afterwards.
		Vector3 oldLeftPos = leftHand.transform.position;
		Vector3 oldRightPos = rightHand.transform.position; 

		if (useOVR)
		{
			leftHand.transform.position = OVRcopyLeftHandPosFrom.position;
			leftHand.transform.rotation = OVRcopyLeftHandPosFrom.rotation;
			rightHand.transform.position = OVRcopyRightHandPosFrom.position;
			rightHand.transform.rotation = OVRcopyRightHandPosFrom.rotation;
		}

		// If both flags were true, the SteamVR anchors would win because they are copied last;
		// SetHandcontols never sets both.
		if (useSteamVR)
		{
			leftHand.transform.position = SteamVRcopyLeftHandPosFrom.position;
			leftHand.transform.rotation = SteamVRcopyLeftHandPosFrom.rotation;
			rightHand.transform.position = SteamVRcopyRightHandPosFrom.position;
			rightHand.transform.rotation = SteamVRcopyRightHandPosFrom.rotation;
		}

		//Lock hand movement to world (aka don't move hands with player movement)
		if (Player.instance!=null && Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none)
        {
			// The collectable moves by the hand's world displacement; for example, a hand moving
			// 0.05 along x drags it 0.05 along x. The hand's rotation is not applied to it.
			if (Player.instance.leftHand != null && Player.instance.leftHand.IsCarrying())
			{
				Player.instance.leftHand.GetCollectable().transform.position += leftHand.transform.position - oldLeftPos;
			}

			if (Player.instance.rightHand != null && Player.instance.rightHand.IsCarrying())
			{
				Player.instance.rightHand.GetCollectable().transform.position += rightHand.transform.position - oldRightPos;
			}
		}
	}

	/// <summary>
	/// Rebuilds the readout from an empty string each frame. Names in square brackets mean the
	/// control is touched but not pressed, and thumbstick directions are listed with the current
	/// stick vector.
	/// </summary>
	void UpdateDebugString()
	{
		if (text == null)
			return;

		string s = string.Empty;

		if (useOVR)
		{
			// touches
			if (OVRInput.Get(OVRInput.Touch.PrimaryThumbRest, OVRInput.Controller.Active))
				s += "[PrimaryThumbRest]\n";

			if (OVRInput.Get(OVRInput.Button.Three, OVRInput.Controller.Active))
				s += "Three(X)\n";
			else if (OVRInput.Get(OVRInput.Touch.Three, OVRInput.Controller.Active))
				s += "[Three(X)]\n";

			if (OVRInput.Get(OVRInput.Button.Four, OVRInput.Controller.Active))
				s += "Four(Y)\n";
			else if (OVRInput.Get(OVRInput.Touch.Four, OVRInput.Controller.Active))
				s += "[Four(Y)]\n";

			// Trigger
			float l_handTrigger = OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Active);
			float l_indexTrigger = OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.Active);

			// Under Touch, this pass also sets each controller's vibration from its hand-trigger
			// and index-trigger values, and it runs after UpdateInput in the same Update.
			OVRInput.SetControllerVibration(l_handTrigger, l_indexTrigger, OVRInput.Controller.LTouch);

			if (OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
				s += "PrimaryIndexTrigger(" + l_indexTrigger + ")\n";
			else if (OVRInput.Get(OVRInput.Touch.PrimaryIndexTrigger, OVRInput.Controller.Active))
				s += "[PrimaryIndexTrigger]\n";

			if (OVRInput.Get(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.Active))
				s += "PrimaryHandTrigger(" + l_handTrigger + ")\n";

			// Thumbstick
			if (OVRInput.Get(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.Active))
				s += "PrimaryThumbstick\n";
			else if (OVRInput.Get(OVRInput.Touch.PrimaryThumbstick, OVRInput.Controller.Active))
				s += "[PrimaryThumbstick]\n";

			Vector2 v2 = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Active);

			// Direction flags are checked independently, so a diagonal push can list two
			// directions with the same vector.
			if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickDown, OVRInput.Controller.Active))
				s += "PrimaryThumbstickDown" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickLeft, OVRInput.Controller.Active))
				s += "PrimaryThumbstickLeft" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickRight, OVRInput.Controller.Active))
				s += "PrimaryThumbstickRight" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.PrimaryThumbstickUp, OVRInput.Controller.Active))
				s += "PrimaryThumbstickUp" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Touch.SecondaryThumbRest, OVRInput.Controller.Active))
				s += "[PrimaryThumbRest]\n";

			if (OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.Active))
				s += "One(A)" + "\n";
			else if (OVRInput.Get(OVRInput.Touch.One, OVRInput.Controller.Active))
				s += "[One(A)]" + "\n";

			if (OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Active))
				s += "Two(B)" + "\n";
			else if (OVRInput.Get(OVRInput.Touch.Two, OVRInput.Controller.Active))
				s += "[Two(B)]" + "\n";

			l_handTrigger = OVRInput.Get(OVRInput.Axis1D.SecondaryHandTrigger, OVRInput.Controller.Active);
			l_indexTrigger = OVRInput.Get(OVRInput.Axis1D.SecondaryIndexTrigger, OVRInput.Controller.Active);
			OVRInput.SetControllerVibration(l_handTrigger, l_indexTrigger, OVRInput.Controller.RTouch);

			if (OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active))
				s += "SecondaryIndexTrigger(" + l_indexTrigger + ")\n";
			else if (OVRInput.Get(OVRInput.Touch.SecondaryIndexTrigger, OVRInput.Controller.Active))
				s += "[SecondaryIndexTrigger]\n";

			if (OVRInput.Get(OVRInput.Button.SecondaryHandTrigger, OVRInput.Controller.Active))
				s += "SecondaryHandTrigger(" + l_handTrigger + ")\n";

			// Thumbstick
			if (OVRInput.Get(OVRInput.Button.SecondaryThumbstick, OVRInput.Controller.Active))
				s += "SecondaryThumbstick\n";
			else if (OVRInput.Get(OVRInput.Touch.SecondaryThumbstick, OVRInput.Controller.Active))
				s += "[SecondaryThumbstick]\n";

			v2 = OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick, OVRInput.Controller.Active);

			if (OVRInput.Get(OVRInput.Button.SecondaryThumbstickDown, OVRInput.Controller.Active))
				s += "SecondaryThumbstickDown" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.SecondaryThumbstickLeft, OVRInput.Controller.Active))
				s += "SecondaryThumbstickLeft" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.SecondaryThumbstickRight, OVRInput.Controller.Active))
				s += "SecondaryThumbstickRight" + v2 + "\n";

			if (OVRInput.Get(OVRInput.Button.SecondaryThumbstickUp, OVRInput.Controller.Active))
				s += "SecondaryThumbstickUp" + v2 + "\n";
		}

		if (useSteamVR)
		{
			// Only the left SteamVR controller is reported, and only when its tracked index is
			// positive.
			int leftIndex = (int)SteamVRleftController.index;

			if (leftIndex > 0)
			{
				if (SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger))
					s += "LeftGrip\n";

				if (SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_Grip))
					s += "LeftTrigger\n";

				if (SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_ApplicationMenu))
					s += "LeftMenu\n";

				// A clicked touchpad is listed with its axis; an unclicked one with a non-zero
				// axis is shown in brackets as touched.
				if (SteamVR_Controller.Input(leftIndex).GetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad))
					s += "LeftTouchPad" + SteamVR_Controller.Input(leftIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) + "\n";
				else if (SteamVR_Controller.Input(leftIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) != Vector2.zero)
					s += "[LeftTouchPad]\n";
			}
		}

		// When nothing is held the empty string clears the readout.
		text.text = s;
	}

	/// <summary>
	/// Uses the SteamVR quads when useSteamVR is set and the Touch quads otherwise, including when
	/// neither backend is on. Each branch hides the mode-dependent quads, sets the fixed icons,
	/// then enables and fills the quads for the player's hand-control mode and records which quad
	/// is the localization icon.
	/// </summary>
	public void UpdateActionIcons()
    {
		if (useSteamVR)
		{
			// Hiding every touchpad quad first means a mode change never leaves icons from the
			// previous mode visible.
			rightSteamVRActions.touchPad0.enabled = false;
			rightSteamVRActions.touchPad1.enabled = false;
			rightSteamVRActions.touchPad2.enabled = false;
			rightSteamVRActions.touchPad3.enabled = false;
			rightSteamVRActions.touchPad4.enabled = false;
			rightSteamVRActions.touchPadUp.enabled = false;
			rightSteamVRActions.touchPadDown.enabled = false;
			rightSteamVRActions.touchPadDivider.enabled = false;

			leftSteamVRActions.touchPad0.enabled = false;
			leftSteamVRActions.touchPad1.enabled = false;
			leftSteamVRActions.touchPad2.enabled = false;
			leftSteamVRActions.touchPad3.enabled = false;
			leftSteamVRActions.touchPad4.enabled = false;
			leftSteamVRActions.touchPadUp.enabled = false;
			leftSteamVRActions.touchPadDown.enabled = false;
			leftSteamVRActions.touchPadDivider.enabled = false;

			leftSteamVRActions.menu.material = actionInventory;
			rightSteamVRActions.menu.material = actionInventory;
			leftSteamVRActions.grip1.material = actionSecondary;
			leftSteamVRActions.grip2.material = actionSecondary;
			rightSteamVRActions.grip1.material = actionSecondary;
			rightSteamVRActions.grip2.material = actionSecondary;
			leftSteamVRActions.trigger.material = actionPrimary;
			rightSteamVRActions.trigger.material = actionPrimary;

			// Teleport splits the left pad into an upper and a lower icon, and the right pad shows
			// one teleport icon on its upper quad.
			if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.teleport)
			{
				leftSteamVRActions.touchPadDivider.enabled = true;
				leftSteamVRActions.touchPadDivider.material = actionHorizontalDivider;
				leftSteamVRActions.touchPadUp.enabled = true;
				leftSteamVRActions.touchPadDown.enabled = true;
				leftSteamVRActions.touchPadUp.material = actionFlashlight;
				leftSteamVRActions.touchPadDown.material = actionLocalize;
				rightSteamVRActions.touchPadUp.enabled = true;
				rightSteamVRActions.touchPadUp.material = actionTeleport;
				// The localization quad and its parent are stored for SetModelVisibility. If the
				// mode matches none of these branches, both keep their previous values.
				localizationIcon = leftSteamVRActions.touchPadDown.transform;
				localizationParent = localizationIcon.parent;
			}
			else if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.point)
			{
				// Point and move give the left pad three sectors on touchPad0 to touchPad2. Point
				// also puts up and down arrows on the right pad, while move shows a single
				// all-direction arrow there.
				leftSteamVRActions.touchPadDivider.enabled = true;
				leftSteamVRActions.touchPadDivider.material = actionTriDivider;
				leftSteamVRActions.touchPad0.enabled = true;
				leftSteamVRActions.touchPad1.enabled = true;
				leftSteamVRActions.touchPad2.enabled = true;
				leftSteamVRActions.touchPad0.material = actionFlashlight;
				leftSteamVRActions.touchPad1.material = actionLocalize;
				leftSteamVRActions.touchPad2.material = actionJump;

				rightSteamVRActions.touchPadDivider.enabled = true;
				rightSteamVRActions.touchPadDivider.material = actionHorizontalDivider;
				rightSteamVRActions.touchPadUp.enabled = true;
				rightSteamVRActions.touchPadDown.enabled = true;
				rightSteamVRActions.touchPadUp.material = actionArrowUp;
				rightSteamVRActions.touchPadDown.material = actionArrowDown;
				localizationIcon = leftSteamVRActions.touchPad1.transform;
				localizationParent = localizationIcon.parent;
			}
			else if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.move)
			{
				leftSteamVRActions.touchPadDivider.enabled = true;
				leftSteamVRActions.touchPadDivider.material = actionTriDivider;
				leftSteamVRActions.touchPad0.enabled = true;
				leftSteamVRActions.touchPad1.enabled = true;
				leftSteamVRActions.touchPad2.enabled = true;
				leftSteamVRActions.touchPad0.material = actionFlashlight;
				leftSteamVRActions.touchPad1.material = actionLocalize;
				leftSteamVRActions.touchPad2.material = actionJump;

				rightSteamVRActions.touchPadUp.enabled = true;
				rightSteamVRActions.touchPadUp.material = actionArrowAll;
				localizationIcon = leftSteamVRActions.touchPad1.transform;
				localizationParent = localizationIcon.parent;
			}
		}
		else
		{
			// The stick quads and the right button2 start hidden. The left buttons always carry
			// inventory and flashlight, and the right button1 carries reset tracking.
			rightOVRActions.stick.enabled = false;
			rightOVRActions.stickDown.enabled = false;
			leftOVRActions.stick.enabled = false;
			leftOVRActions.stickDown.enabled = false;
			leftOVRActions.button1.material = actionInventory;
			leftOVRActions.button2.material = actionFlashlight;
			rightOVRActions.button1.enabled = true;
			rightOVRActions.button2.enabled = false;

			leftOVRActions.trigger.material = actionPrimary;
			leftOVRActions.grip.material = actionSecondary;
			rightOVRActions.trigger.material = actionPrimary;
			rightOVRActions.grip.material = actionSecondary;

			rightOVRActions.button1.material = actionResetTracking;

			// In each listed mode the right button2 carries the localization icon. Teleport puts
			// teleport icons on the right stick; point and move enable movement and run icons on
			// the left stick and a jump icon on the right stick press.
			if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.teleport)
			{
				rightOVRActions.stick.enabled = true;
				rightOVRActions.stick.material = actionTeleport;
				rightOVRActions.stickDown.enabled = true;
				rightOVRActions.stickDown.material = actionTeleport;
				rightOVRActions.button2.enabled = true;
				rightOVRActions.button2.material = actionLocalize;
				localizationIcon = rightOVRActions.button2.transform;
				localizationParent = localizationIcon.parent;
			}
			else if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.point)
			{
				leftOVRActions.stick.enabled = true;
				leftOVRActions.stick.material = actionArrowUp;
				leftOVRActions.stickDown.enabled = true;
				leftOVRActions.stickDown.material = actionRun;
				rightOVRActions.stick.material = actionArrowHorizontal;
				rightOVRActions.stickDown.enabled = true;
				rightOVRActions.stickDown.material = actionJump;
				rightOVRActions.button2.enabled = true;
				rightOVRActions.button2.material = actionLocalize;
				localizationIcon = rightOVRActions.button2.transform;
				localizationParent = localizationIcon.parent;
			}
			else if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.move)
			{
				leftOVRActions.stick.enabled = true;
				leftOVRActions.stick.material = actionArrowAll;
				leftOVRActions.stickDown.enabled = true;
				leftOVRActions.stickDown.material = actionRun;
				rightOVRActions.stick.material = actionArrowHorizontal;
				rightOVRActions.stickDown.enabled = true;
				rightOVRActions.stickDown.material = actionJump;
				rightOVRActions.button2.enabled = true;
				rightOVRActions.button2.material = actionLocalize;
				localizationIcon = rightOVRActions.button2.transform;
				localizationParent = localizationIcon.parent;
			}
		}

		// The icon starts hidden after every refresh; UpdateLocalizeIcon decides when to show it.
		if (localizationIcon != null)
		{
			localizationIcon.gameObject.SetActive(false);
		}
	}

	//-------------------------------------------------
	public bool GetAny()
	{
		// Under Touch, true while any of A, B, X, Y or Back is held.
		if (useOVR)
		{
			return OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.Active) ||
				OVRInput.Get(OVRInput.Button.Two, OVRInput.Controller.Active) ||
				OVRInput.Get(OVRInput.Button.Three, OVRInput.Controller.Active) ||
				OVRInput.Get(OVRInput.Button.Four, OVRInput.Controller.Active) ||
				OVRInput.Get(OVRInput.Button.Back, OVRInput.Controller.Active);
		}

		// Under SteamVR, true when either valid controller's grip axis exceeds 0.75. The locals
		// here shadow the leftAxis and rightAxis fields, so the stored axes are not changed. With
		// neither backend on, the method returns false.
		if (useSteamVR)
		{
			int leftIndex = (int)SteamVRleftController.index;
			int rightIndex = (int)SteamVRrightController.index;

			bool leftPressed = false;

			if (SteamVRleftController.isValid)
			{
				Vector2 leftAxis = SteamVR_Controller.Input(leftIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_Grip);
				leftPressed = leftAxis.x > 0.75f;
			}

			bool rightPressed = false;

			if (SteamVRrightController.isValid)
			{

				Vector2 rightAxis = SteamVR_Controller.Input(rightIndex).GetAxis(Valve.VR.EVRButtonId.k_EButton_Grip);
				rightPressed = rightAxis.x > 0.75f;
			}

			return leftPressed || rightPressed;
		}

		return false;
	}

	public Vector2 GetLeftHandAxis()
	{
		return leftAxis;
	}

	public Vector2 GetRightHandAxis()
	{
		return rightAxis;
	}

	/// <summary>
	/// Hand-indexed getters: 0 reads the left snapshot and any other value reads the right one.
	/// They return whatever the latest poll of that hand stored.
	/// </summary>
	public bool GetPressDown(int hand)
	{
		return hand == 0 ? leftHandButtons.pressDown : rightHandButtons.pressDown;
	}

	public bool GetPress(int hand)
	{
		return hand == 0 ? leftHandButtons.press : rightHandButtons.press;
	}

	/// <summary>
	/// Only the SteamVR branch writes menuButtonDown, so under Touch this returns the stored value,
	/// which starts as false.
	/// </summary>
	public bool GetMenuDown(int hand)
	{
		return hand == 0 ? leftHandButtons.menuButtonDown : rightHandButtons.menuButtonDown;
	}

	public bool GetGrab(int hand)
	{
		return hand == 0 ? leftHandButtons.grabButton : rightHandButtons.grabButton;
	}

	public bool GetAction(int hand)
	{
		return hand == 0 ? leftHandButtons.actionButton : rightHandButtons.actionButton;
	}

	public bool GetGrabDown(int hand)
	{
		return hand == 0 ? leftHandButtons.grabButtonDown : rightHandButtons.grabButtonDown;
	}

	public bool GetActionDown(int hand)
	{
		return hand == 0 ? leftHandButtons.actionButtonDown : rightHandButtons.actionButtonDown;
	}

	public bool GetGrabUp(int hand)
	{
		return hand == 0 ? leftHandButtons.grabButtonUp : rightHandButtons.grabButtonUp;
	}

	public float GetGrabValue(int hand)
	{
		return hand == 0 ? leftHandButtons.grabValue : rightHandButtons.grabValue;
	}

	/// <summary>
	/// Face-button getters return the Touch-only flags from the last poll.
	/// </summary>
	public bool GetA()
	{
		return buttonA;
	}

	public bool GetB()
	{
		return buttonB;
	}

	public bool GetX()
	{
		return buttonX;
	}

	public bool GetY()
	{
		return buttonY;
	}

	public bool GetADown()
	{
		return buttonADown;
	}

	public bool GetBDown()
	{
		return buttonBDown;
	}

	public bool GetXDown()
	{
		return buttonXDown;
	}

	public bool GetYDown()
	{
		return buttonYDown;
	}

	/// <summary>
	/// Returns the stored backend velocity; the Touch angular value is the scaled Euler form
	/// described in UpdateInput.
	/// </summary>
	public Vector3 GetVelocity(int hand)
	{
		return hand == 0 ? leftHandButtons.velocity : rightHandButtons.velocity;
	}

	public Vector3 GetAngularVelocity(int hand)
	{
		return hand == 0 ? leftHandButtons.angularVelocity : rightHandButtons.angularVelocity;
	}

	/// <summary>
	/// Reads the hand transform directly, so it reflects the pose set in the most recent
	/// LateUpdate.
	/// </summary>
	public Vector3 GetForwards(int hand)
	{
		return hand == 0 ? leftHand.forward : rightHand.forward;
	}

	/// <summary>
	/// True exactly when the chosen hand's stored press flag is set.
	/// </summary>
	public bool GetTouchpad(int hand)
	{
		HandButtons buttons;

		if (hand == 0)
		{
			buttons = leftHandButtons;
		}
		else
		{
			buttons = rightHandButtons;
		}

		if (buttons.press)
		{
			return true;
		}

		return false;
	}

	public bool GetTouchpadDown(int hand)
	{
		HandButtons buttons;

		if (hand == 0)
		{
			buttons = leftHandButtons;
		}
		else
		{
			buttons = rightHandButtons;
		}

		if (buttons.pressDown)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// True only while the touchpad is pressed and the axis falls in the given 1-based sector.
	/// Sectors run clockwise from straight up in equal slices of 360 divided by amountOfSectors
	/// degrees.
	/// </summary>
	public bool GetTouchpadSector(int sector, int amountOfSectors, int hand)
	{
		HandButtons buttons;
		Vector2 axis;

		if (hand == 0)
		{
			buttons = leftHandButtons;
			axis = leftAxis;
		}
		else
		{
			buttons = rightHandButtons;
			axis = rightAxis;
		}

		if (buttons.press)
		{
			float step = 360f / amountOfSectors;
			// Vector2.Angle gives 0 to 180 degrees from up on either side, so a negative x is
			// mirrored into the 180 to 360 range to get a full clockwise angle.
			float a = Vector2.Angle(Vector2.up, axis);

			if (axis.x < 0)
			{
				a = 360 - a;
			}

			// With 4 sectors the step is 90: (0,1) gives 0 degrees and sector 1, (1,0) gives 90
			// and sector 2, (0,-1) gives 180 and sector 3, and (-1,0) gives 270 and sector 4. An
			// angle exactly on a boundary falls into the higher sector.
			int currentSector = (int)(a / (float)step);
			currentSector++;

			return sector == currentSector;
		}

		return false;
	}

	/// <summary>
	/// Same sector test as GetTouchpadSector, but gated on the stored press-down flag instead of
	/// the held press.
	/// </summary>
	public bool GetTouchpadSectorDown(int sector, int amountOfSectors, int hand)
	{
		HandButtons buttons;
		Vector2 axis;

		if (hand == 0)
		{
			buttons = leftHandButtons;
			axis = leftAxis;
		}
		else
		{
			buttons = rightHandButtons;
			axis = rightAxis;
		}

		if (buttons.pressDown)
		{
			float step = 360f / amountOfSectors;
			float a = Vector2.Angle(Vector2.up, axis);

			if (axis.x < 0)
			{
				a = 360 - a;
			}

			int currentSector = (int)(a / (float)step);
			currentSector++;

			return sector == currentSector;
		}

		return false;
	}

	/// <summary>
	/// Stores a request rather than vibrating. rumble takes force and rumbleTimer becomes Time.time
	/// plus time; for example, force 0.3 and time 0.1 at Time.time 5 gives a deadline of 5.1. A
	/// later call for the same hand replaces the earlier request.
	/// </summary>
	public void Vibrate(int hand, float force, float time)
	{
		if(hand == 0)
        {
			leftHandButtons.rumble = force;
			leftHandButtons.rumbleTimer = Time.time + time;
		}
        else
        {
			rightHandButtons.rumble = force;
			rightHandButtons.rumbleTimer = Time.time + time;
		}
	}

	/// <summary>
	/// Shows the localization icon when at least one carried collectable has a LocalizeObject
	/// component, and hides it otherwise. Null slots and an empty array leave it hidden, and once a
	/// match is found later entries do not change the result.
	/// </summary>
	public void UpdateLocalizeIcon()
    {
		bool showIcon = false;
		for (int i = 0; i < Player.instance.GetCarriedCollectables().Length; i++)
		{
			if (!showIcon && Player.instance.GetCarriedCollectables()[i] != null)
			{
				showIcon = Player.instance.GetCarriedCollectables()[i].GetComponent<LocalizeObject>() != null;
			}
		}

		if (localizationIcon != null)
		{
			localizationIcon.gameObject.SetActive(showIcon);
		}
	}

	/// <summary>
	/// Switches both backends' controller models for one hand. Showing puts the localization icon
	/// back under the parent stored by UpdateActionIcons; hiding moves it to a hand only if a
	/// carried collectable is localizable.
	/// </summary>
	public void SetModelVisibility(int hand, bool isVisible)
	{
		if (hand == 0)
		{
			leftSteamVRButtons.steamVRControllerModel.SetActive(isVisible);
			leftOVRButtons.ovrControllerModel.SetActive(isVisible);
		}
		else
		{
			rightSteamVRButtons.steamVRControllerModel.SetActive(isVisible);
			rightOVRButtons.ovrControllerModel.SetActive(isVisible);
		}

		if (isVisible)
		{
			if (localizationIcon != null)
			{
				localizationIcon.parent = localizationParent;
			}
		}
		else
		{
			bool showIcon = false;
			for (int i = 0; i < Player.instance.GetCarriedCollectables().Length; i++)
			{
				if (!showIcon && Player.instance.GetCarriedCollectables()[i] != null)
				{
					showIcon = Player.instance.GetCarriedCollectables()[i].GetComponent<LocalizeObject>() != null;
				}
			}

			if (showIcon && localizationIcon != null)
			{
				// The icon goes to the right hand under Rift and to the left hand otherwise, the
				// same side whose controller carries it in UpdateActionIcons. Setting
				// Transform.parent keeps its world position, and this does not change whether the
				// icon is active.
				if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT)
				{
					localizationIcon.parent = rightHand;
				}
				else
				{
					localizationIcon.parent = leftHand;
				}
			}
		}
	}

	/// <summary>
	/// True when the latest recorded input came from a Touch button or a SteamVR grip, and also
	/// before any input at all.
	/// </summary>
	public bool WasHandControllerLastController()
    {
		return lastPress == LastPress.Touch || lastPress == LastPress.SteamVR;
	}

	/// <summary>
	/// The static flag stops SetHandcontols from showing the tutorial again for the rest of the
	/// process.
	/// </summary>
	public void DismissTutorial()
    {
		tutorialShown = true;
		triggerTutorial.SetActive(false);
	}
}
