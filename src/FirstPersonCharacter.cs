using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

public class FirstPersonCharacter : MonoBehaviour {
	//how the player is rotated in VR
	public enum VRRotation {
		decoupledHeadAndBody, //no rotation syncing
		coupledHeadAndBody, //two-way syncing between head rotation and body rotation
		noBodyRotation //one way syncing where the body rotation follows the head rotation but not vice versa
	}
	
	public FirstPersonCharacter.GravitySettings titanGravitySettings = new FirstPersonCharacter.GravitySettings();
	public FirstPersonCharacter.GravitySettings earthGravitySettings = new FirstPersonCharacter.GravitySettings();
	private GravitySettings currentSettings;
	
	[SerializeField]

	//the way the VR users will control the "body" of the camera rig, which contains the player body collider and hands
	public HandControlMode handControlMode = HandControlMode.teleport;

	//the type of VR rotation
	public VRRotation vrRotation = VRRotation.coupledHeadAndBody;
	//if VR rotation is smooth or quantized
	public bool isSnapTurning = true;
	public float snapTurnAmount = 30;
	//if VR hand controls are enabled
	public bool isHandControls = false;
	
	public bool toggleCrouch = true;

	private PlayerCapsule capsule;
	private float capsuleStandingHeight, capsuleCrouchingHeight;
	public bool crouching { get; private set; }
	public bool crouchChange { get; private set; }
	public Transform crouchJoint;
	public float crouchJointStandingHeight, crouchJointCrouchingHeight;
	
	public bool running { get; private set; }
	
	public bool grounded = false;
	private Vector3 movementVelocity = Vector3.zero;
	private Vector3 inheritedVelocity = Vector3.zero;
	public Vector3 vel = Vector3.zero;
	public bool useGravity = true;
	public float gravityMultiplier = 1;
	private Vector2 input;
	public bool oculusPosTrackingBodySync = true;
	
	private Vector3 inputWorldDir = Vector3.zero;
	private Vector3 actualVel = Vector3.zero;

	private Vector3 bumpVelocity = Vector3.zero;
	
	private const float CROUCH_RELATIVE_HEIGHT = 0.62f;
	private const float CROUCH_RELATIVE_SPEED = 0.532f;
	private const float CROUCHING_SPEED = 3.5f;
	private GameObject platform = null;
	private Vector3 posOnPlatform = Vector3.zero;
	private GameObject prevPlatform = null;
	private float prevPlatformYRot;
	private Vector3 prevPlatformPos = Vector3.zero;
	private Vector3 platformVel = Vector3.zero;
	
	private bool climbingLadders = false;
	public bool safeLandFromLadders = false;
	
	public float climbSpeed = 1;
	public float climbDensity = 1;
	public string ladderSound;
	public Ladder ladder;
	private float currentClimbSpeed;
	
	private float movementMultipier = 1;
	
	public bool jumpEnabled = true;

	public Transform oculusOffsetCorrection;
	
	public float slideAngle = 45;
	private Vector3 slideVelocity = Vector3.zero;
	
	private float fallStartedY = 0;

	private const float CRIPPLE_STAYDOWNTIME_MULTIPIER = 2.8f;
	private const float CRIPPLE_RECOVER_HP = 0.675f;
	private const float CRIPPLE_SPEED = 2.1f;
	private const float CRIPPLE_RECOVER_SPEED = 1.2f;
	private bool isCrippled = false;
	public bool forceCrouch = false;
	
	//when set to true, jump impulses and gravity are disabled so the character can be animated
	private bool isClimbingStairs = false;
	private bool isJumping = false;
	private bool isFalling = false;
	public float timeInAir = 0;
	
	public static LayerMask addedMask = 0;
	
	private bool[] originalPlayerCollisions = null;
	
	public bool rigAttached = true;
	
	private void Awake() {
		capsule = GetComponent<PlayerCapsule>();
		crouchJointStandingHeight = crouchJoint.localPosition.y;
		capsule.mask = Player.GetNonPlayerLayerMask() & ~(1 << LayerMask.NameToLayer("Collectable") | 1 << LayerMask.NameToLayer("TeleportBlocker") | 1 << LayerMask.NameToLayer("TeleportOnlySurface"));
		capsule.onlyPushMask = 1 << LayerMask.NameToLayer("Collectable");
		capsule.onRigidbodyHit = OnRigidbodyHit;
		capsule.onMoveThroughObjectHit = OnMoveThroughObjectHit;
		crouching = false;
		grounded = true;
		running = false;
		isJumping = false;
		currentSettings = earthGravitySettings;
		UpdateVRSettings();
		toggleCrouch = Settings.GetBoolDefault("pollen_crouch_toggle", true);
	}
	
	private void Start() {
		capsuleStandingHeight = capsule.GetHeight();
		capsuleCrouchingHeight = capsule.GetHeight() * CROUCH_RELATIVE_HEIGHT;
		crouchJointCrouchingHeight = crouchJointStandingHeight * CROUCH_RELATIVE_HEIGHT;
	}

	public void AttachCameraRig(bool teleportToCenter = false) {
		if (!this.rigAttached || teleportToCenter) {
			if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR) {
				Player.instance.steamVRRig.transform.parent = Player.instance.screenRig.transform.parent;
				if (teleportToCenter) Player.instance.steamVRRig.transform.localPosition = new Vector3(0, Player.instance.steamVRRig.transform.localPosition.y, 0);
			}else if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
				Player.instance.vrRig.transform.parent = Player.instance.screenRig.transform.parent;
				if (teleportToCenter) Player.instance.vrRig.transform.localPosition = new Vector3(0, Player.instance.vrRig.transform.localPosition.y, 0);
			}
			PlayerCapsule.passThrough = false;
			Player.instance.roomCenter.transform.parent = this.transform;
			rigAttached = true;
			//Can move through player, but still collide with objects
			SetPlayerCollisionLayers(true);
		}
	}

	public void DetachCameraRig() {
		if (rigAttached) {
			if (SceneManager.GetActiveScene().name.Equals("Slitscan")) return;
			if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR) {
				Player.instance.steamVRRig.transform.parent = null;
				Player.instance.roomCenter.transform.parent = Player.instance.steamVRRig.transform;
			} else if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
				Player.instance.vrRig.transform.parent = null;
				Player.instance.roomCenter.transform.parent = Player.instance.vrRig.transform;
			}
			Player.instance.roomCenter.transform.localPosition = new Vector3(0, Player.instance.roomCenter.transform.localPosition.y, 0);
			PlayerCapsule.passThrough = true;
			rigAttached = false;
			Stop();
			//can't move through other objects besides triggers
			SetPlayerCollisionLayers(false, 1 << LayerMask.NameToLayer("Trigger") | 1 << LayerMask.NameToLayer("PlayerOnlyCollision"));
			UpdateRigPlatform();
		}
	}

	private void SetPlayerCollisionLayers(bool collisionsEnabled, int exceptionLayerMask = 0) {
		//since we can't know the original collision states without restoring, we can preserve them using the exceptionLayerMask
		if (originalPlayerCollisions == null && collisionsEnabled) return;
		int playerLayer = LayerMask.NameToLayer("Player");
		if (originalPlayerCollisions == null) {
			originalPlayerCollisions = new bool[32];
			for (int i = 0; i < originalPlayerCollisions.Length; i++) {
				originalPlayerCollisions[i] = Physics.GetIgnoreLayerCollision(playerLayer, i);
			}
		}
		//ignore all other collisions that aren't enabled
		for (int i = 0; i < 32; i++) {
			if ((1 << i & exceptionLayerMask) != 0) continue;
			Physics.IgnoreLayerCollision(playerLayer, i, originalPlayerCollisions[i] || !collisionsEnabled);
		}
		if (Player.instance != null && Player.instance.isActiveAndEnabled) Player.instance.StartCoroutine("UpdatePhysicsMatrix");
	}
	
	private void OnDestroy() {
		SetPlayerCollisionLayers(true);
	}

	public void UpdateRigPlatform() {
		if (!this.rigAttached) {
			RaycastHit hit;
			Physics.Raycast(transform.position, Vector3.down, out hit, 5f);
			if (hit.transform != null) {
				Room room = hit.transform.GetComponentInParent<Room>();
				Player.instance.SetCurrentRoom(room);

				if (hit.transform.tag == "MovingPlatform") {
					if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR) {
						Player.instance.steamVRRig.transform.parent = hit.transform;
					} else if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
						Player.instance.vrRig.transform.parent = hit.transform;
					} else {
						Player.instance.vrRig.transform.parent = null;
						Player.instance.steamVRRig.transform.parent = null;
					}
				} else {
					Player.instance.vrRig.transform.parent = null;
					Player.instance.steamVRRig.transform.parent = null;
				}
			} else {
				Player.instance.vrRig.transform.parent = null;
				Player.instance.steamVRRig.transform.parent = null;
			}
		}
	}

	public void UpdateVRSettings() {
		vrRotation = (VRRotation)Settings.GetIntDefault("pollen_vrcontrols", 0);
		isSnapTurning = Settings.GetBoolDefault("pollen_snapturn", false);
		isHandControls = Settings.GetBoolDefault("pollen_handcontrols", true);

		if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
			Settings.SetBool("pollen_teleportation", false);
			Player.instance.SetTeleport(false);
		}

		handControlMode = (HandControlMode)Settings.GetIntDefault("pollen_handcontrol_mode", (int)HandControlMode.teleport);
		if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR || Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
			if (handControlMode != HandControlMode.none) {
				DetachCameraRig();
			} else {
				AttachCameraRig();
			}
		} else {
			AttachCameraRig();
		}

		//turn on or off hand controls if there are no controllers detected
		if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR || (isHandControls && Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT)) {
			if ((Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) && OVRInput.GetConnectedControllers() != OVRInput.Controller.Touch) {
				isHandControls = false;
				Settings.SetBool("pollen_handcontrols", false);
			} else {
				isHandControls = true;
				Settings.SetBool("pollen_handcontrols", true);
			}
		} else {
			isHandControls = false;
			Settings.SetBool("pollen_handcontrols", false);
		}

		//Automatically update the VR rotation if teleport and hand gesture controls arent used
		if (isHandControls) {
			if (Singleton<VRMenuHelp>.instance != null) Singleton<VRMenuHelp>.instance.ShowHandOption(true);
			if (Singleton<VRMenuHelp>.instance != null) {
				if (handControlMode == HandControlMode.move) {
					Singleton<VRMenuHelp>.instance.ShowRotOption(true);
				}else {
					Singleton<VRMenuHelp>.instance.ShowRotOption(false);
				}
			}
		} else {
			Settings.SetInt("pollen_handcontrol_mode", (int)HandControlMode.none);
			handControlMode = HandControlMode.none;
			AttachCameraRig();
			if (Singleton<VRMenuHelp>.instance != null) Singleton<VRMenuHelp>.instance.ShowHandOption(false);
		}
		if (isHandControls && (handControlMode == HandControlMode.teleport || handControlMode == HandControlMode.point)) {
			vrRotation = VRRotation.noBodyRotation;
			Settings.SetInt("pollen_vrcontrols",(int)vrRotation);
			Settings.Flush();
		}
		if (isHandControls) {
			if (handControlMode == HandControlMode.teleport) {
				Settings.SetBool("pollen_teleportation",true);
				Player.instance.SetTeleport(true);
			}else {
				Settings.SetBool("pollen_teleportation", false);
				Player.instance.SetTeleport(false);
			}
			Settings.Flush();
		}
		if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) Player.instance.ResetOrientation();
		Update3DCursor();
	}

	public void Update3DCursor() {
		//Make the 3d cursor render only when hand controls are off
		bool controlsAreActive = Singleton<HandControls>.instance.SetHandcontols(isHandControls);
		if (controlsAreActive && isHandControls) {
			if (Singleton<Cursor3D>.instance != null) Singleton<Cursor3D>.instance.gameObject.SetActive(false);
		} else {
			if (Singleton<Cursor3D>.instance != null) Singleton<Cursor3D>.instance.gameObject.SetActive(true);
		}
	}
	
	private void HandleCrouching(float delta) {
		if (!Player.instance.IsAlive()) {
			return;
		}
		bool shouldCrouch = false;
		if (toggleCrouch) {
			shouldCrouch = crouching;
			if (Singleton<PlayerInput>.instance.GetCrouchDown()) shouldCrouch = !shouldCrouch;
		}else {
			shouldCrouch = Singleton<PlayerInput>.instance.GetCrouch();
		}
		if (running || isJumping || isFalling) shouldCrouch = false;
		if (forceCrouch) shouldCrouch = true;
		else if (climbingLadders) shouldCrouch = crouching;
		if (Player.instance.GetHandControlMode() != HandControlMode.none) crouching = shouldCrouch = forceCrouch = false;
		if (crouching != shouldCrouch && !crouchChange) {
			Vector3 originalCrouchPos = crouchJoint.position;
			if (crouching) { //Uncrouch
				float defaultStandingHeight = (capsuleStandingHeight - capsuleCrouchingHeight) * 0.15f; //make sure there is enough room to uncrouch
				int layers = Player.GetNonPlayerLayerMask() & ~(1 << LayerMask.NameToLayer("MoveThrough") | 1 << LayerMask.NameToLayer("TeleportBlocker"));
				RaycastHit hit;

				if (!Physics.SphereCast(transform.position, capsule.GetRadius(), Vector3.up, out hit, defaultStandingHeight + capsuleStandingHeight * 0.5f + capsule.skinWidth * 2, layers)) {
					capsule.SetHeight(capsuleStandingHeight);
					crouching = false;
					transform.position = transform.position + Vector3.up * (capsuleStandingHeight - capsuleCrouchingHeight) * 0.5f;
				}
			} else { //Crouch
				capsule.SetHeight(capsuleCrouchingHeight);
				crouching = true;
				Vector3 newPosition = transform.position;
				if (Player.instance.GetHandControlMode() != HandControlMode.none) {
					RaycastHit feetHit;
					Physics.Raycast(Player.instance.GetHeadPos(), Vector3.down, out feetHit, Player.GetNonPlayerLayerMask());
					//crouch position when using hands should be different to prevent biasing the hand position
					newPosition = feetHit.point + Vector3.up; 
				}
				transform.position = newPosition + Vector3.down * ((capsuleStandingHeight - capsuleCrouchingHeight) * 0.5f - capsule.skinWidth);
			}
			//restore the crouch position while the height is being changed (crouchChange)
			crouchJoint.position = originalCrouchPos;
		}
			
		if (!crouching) {
			if (crouchJoint.localPosition.y < crouchJointStandingHeight) {
				crouchChange = true;
				Vector3 newP = crouchJoint.localPosition;
				newP.y = Mathf.MoveTowards(newP.y, crouchJointStandingHeight, delta * CROUCHING_SPEED);
				crouchJoint.localPosition = newP;
			}else {
				crouchChange = false;
			}
		} else {
			if (crouchJoint.localPosition.y > crouchJointCrouchingHeight) {
				crouchChange = true;
				Vector3 newP = crouchJoint.localPosition;
				newP.y = Mathf.MoveTowards(newP.y, crouchJointCrouchingHeight, delta * CROUCHING_SPEED);
				crouchJoint.localPosition = newP;
			}else {
				crouchChange = false;
			}
		}
	}

	public GravitySettings GetCurrentGravitySettings() {
		return currentSettings;
	}
	
	//---FUNCTIONS USED BY PLAYER ANIMATION EVENTS---
	public bool IsJumping() {
		return isJumping;
	}

	public bool IsClimbingStairs() {
		return isClimbingStairs;
	}

	public void SetClimbingStairs(bool climbing) {
		isClimbingStairs = climbing;
		if (isClimbingStairs) bumpVelocity = Vector3.zero;
	}

	public void SetLaddering(bool laddering) {
		if (!climbingLadders && laddering) {
			movementVelocity = Vector3.zero;
			vel = Vector3.zero;
		}
		climbingLadders = laddering;
	}

	public void SetLadderLanding(bool newState) {
		safeLandFromLadders = newState;
		climbingLadders = false;
	}

	public bool IsLadderLanding() {
		return safeLandFromLadders;
	}
	
	public bool IsLaddering() {
		return climbingLadders;
	}
	//-----------------------------------------------
	
	public void SetCrouching() {
		capsule.SetHeight(capsuleCrouchingHeight);
		crouching = true;
	}
	
	private void UpdateFunction(float deltaTime) {
		float x = Singleton<PlayerInput>.instance.GetHorizontal();
		float z = Singleton<PlayerInput>.instance.GetVertical();
		bool jump = jumpEnabled && Singleton<PlayerInput>.instance.GetJumpDown();
		running = Singleton<PlayerInput>.instance.GetRun() && !isClimbingStairs;

		if (Player.instance.GetCarriedObject() != null && Player.instance.GetCarriedCollectable().draggable && z > 0) {
			z = 0;
		}

		input = new Vector2(x, z);
		if (input.sqrMagnitude > 1) {
			input.Normalize();
		}
		if (!Player.instance.IsAlive()) {
			input = Vector2.zero;
			jump = false;
		}
		if (isCrippled) {
			jump = false;
			running = false;
		}
		if (Player.instance.IsInteracting()) {
			input = Vector2.zero;
			jump = false;
		}

		float num;
		if (input.sqrMagnitude > 0) {
			num = input.magnitude * deltaTime * 0.5f;
			if (running) num *= 1.7f;
			BreathingSound.AddExcitement(num);
		}
		
		bool groundedLastFrame = grounded;
		//Check if touching ground
		if (grounded || vel.y < 0) {
			grounded = false;
			platform = null;
			RaycastHit hitInfo = new RaycastHit();
			bool hitInfoBool = Physics.SphereCast(transform.position, capsule.GetRadius(), Vector3.down, out hitInfo, capsule.GetHeight() * 0.5f - capsule.GetRadius() + 0.1f, capsule.mask);
			if (hitInfoBool) {
				Vector3 vectorToGround = new Vector3(hitInfo.point.x - transform.position.x, 0, hitInfo.point.z - transform.position.z);
				if (vectorToGround.magnitude < capsule.GetRadius() * 0.9f) {
					if (!Tags.CheckForTag(hitInfo.collider.gameObject, Tags.Tag.CLIMBABLE) && Vector3.Angle(Vector3.up, hitInfo.normal) > slideAngle) {
						slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.ProjectOnPlane(Vector3.down, hitInfo.normal) * currentSettings.slideMultiplier, Time.deltaTime * 5);
					} else {
						slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.zero, Time.deltaTime * 5);
					}
					grounded = true;
					isFalling = false;
					platform = hitInfo.collider.gameObject;
					vel.y = Mathf.MoveTowards(vel.y, 0, Time.deltaTime * 5);
					if (prevPlatform == null || platform != prevPlatform) {
						prevPlatformYRot = platform.transform.eulerAngles.y;
						prevPlatformPos = platform.transform.position;
					}
					if (!groundedLastFrame) OnPlayerLanded();
				}
			}
			//not touching the ground
			if (!grounded && groundedLastFrame) {
				vel.y = currentSettings.groundLostYVel;
				inheritedVelocity = platformVel;
			}

			if (hitInfoBool) { //push character point away from any objects touching them below radius
				float depth = hitInfo.distance + capsule.GetRadius();
				float catchRadius = capsule.GetHeight() * 0.5f + 0.09f;
				//in prev version, increasing the platformStickRadius will allow the player to stay closer to flat ground higher than their feet, which results
				//in them being able to jump higher up walls. Since the character controller is missing and we want to be immersive, this number was set to a static
				//  half of the player height, just directly touching the feet collider capsule
				if (depth < capsule.GetHeight() * 0.5f && hitInfo.collider.attachedRigidbody == null) {
					transform.position += Vector3.up * Mathf.Min(capsule.GetHeight() * 0.5f - depth, 2.5f * deltaTime); //quickly bring player up above feet overlap
					//otherwise, within the catch radius (so we don't do this every frame and it doesn't snap the player up on small objects unnecesarily), then try the move up by that depth
				} else if (depth < catchRadius && !isClimbingStairs) {
					//bring player up by the depth amount to stick to objects 
					capsule.TryMove(transform.position, Vector3.up * Mathf.Min(catchRadius - depth, Time.deltaTime));
				}
			}
		}

		if (!grounded && Player.instance.GetFirstPersonCharacter().rigAttached) {
			isFalling = true;
		}

		//in prev version, cast rays for around, if hit something within a radius of - ray dir * (radius - hitDist), move the distance back
		/* Detect and move out of colliders on START */
		RaycastHit prevCastData = new RaycastHit();
		//check 5 angles evenly spaced, rather than just the 4 regular directions, to find any offending objects
		for (int i = 0; i < 5; i ++) {
			Vector3 castDir = new Vector3(Mathf.Sin((float)i / 5 * Mathf.PI * 2), 0, Mathf.Cos((float)i / 5 * Mathf.PI * 2));
			if (Physics.Raycast(transform.position, castDir, out prevCastData, capsule.GetRadius() - 0.005f, capsule.mask)) {
				transform.position += -castDir * (capsule.GetRadius() - prevCastData.distance);
			}
		}
		
		if (!grounded) slideVelocity = Vector3.zero;

		if (handControlMode == HandControlMode.point) { //gorilla tag controls movement
			if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
				inputWorldDir = new Vector3(Singleton<HandControls>.instance.GetForwards(0).x, 0, Singleton<HandControls>.instance.GetForwards(0).z) * Singleton<HandControls>.instance.GetLeftHandAxis().y;
			} else {
				inputWorldDir = new Vector3(Singleton<HandControls>.instance.GetForwards(1).x, 0, Singleton<HandControls>.instance.GetForwards(1).z) * Mathf.Clamp(Singleton<HandControls>.instance.GetRightHandAxis().y * 1.8f, -1.05f, 1.05f);
			}
		}else {//normal wasd controls

			//The player only faces camera if they are using keyboard and mouse or in the boilerplate VR controls
			if (vrRotation == VRRotation.decoupledHeadAndBody) {
				inputWorldDir = transform.TransformDirection(input.x, 0, input.y);
			} else {
				inputWorldDir = Player.instance.GetActiveCamera().transform.TransformDirection(input.x, 0, input.y);
			}
		}

		if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR || Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
			if (handControlMode == HandControlMode.move || handControlMode == HandControlMode.point) {
				if (Mathf.Approximately(inputWorldDir.magnitude, 0f) && !Player.instance.isHeadInsideWall && !crouchChange && !isJumping && !jump && !isFalling) {
					DetachCameraRig();
				} else {
					AttachCameraRig();
				}
			}
		}

		if (!rigAttached) {
			vel = Vector3.zero;
			return;
		}
		float acceleration; //m/s2
		if (!running || this.isClimbingStairs) {
			acceleration = currentSettings.walkAcceleration;
		} else {
			acceleration = currentSettings.runAcceleration;
		}
		if (!grounded && !isClimbingStairs) acceleration *= currentSettings.airAccelerationMultiplier;
		Vector3 posDelta = inputWorldDir * acceleration * deltaTime;

		if (grounded || safeLandFromLadders || isClimbingStairs) {
			float speedMag = 0; //base speed magnitude (m/s)
			float forwardSpeedness = Vector3.Dot(movementVelocity.normalized, transform.forward);
			if (handControlMode == HandControlMode.point || handControlMode == HandControlMode.move) {
				speedMag = currentSettings.forwardSpeed;
			}else {
				if (forwardSpeedness > 0) {
					speedMag = currentSettings.strafeSpeed + forwardSpeedness *
						(currentSettings.forwardSpeed - currentSettings.strafeSpeed);
				} else {
					speedMag = currentSettings.strafeSpeed - forwardSpeedness *
						(currentSettings.backwardSpeed - currentSettings.strafeSpeed);
				}
			}
			//apply crouching and running multipliers
			if (crouching) {
				speedMag *= CROUCH_RELATIVE_SPEED;
			} else if (running) {
				speedMag *= GetRunSpeedMultiplier();
			}
			//make ovr player move slower because in real life speed
			if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
				speedMag *= currentSettings.ovrSpeedMultiplier;
			}

			movementVelocity += posDelta;
			movementVelocity = movementVelocity.magnitude > speedMag ? movementVelocity.normalized * speedMag : movementVelocity;
			movementVelocity.y = 0;

			//friction
			if (input.sqrMagnitude == 0) {
				//to prevent counter acceleration, we subtract based on friction instead of calulating the speed normally
				float iterationSpeed = movementVelocity.magnitude;
				movementVelocity = movementVelocity.normalized * (iterationSpeed - Mathf.Min(iterationSpeed, currentSettings.friction * deltaTime));
			}

			vel = movementVelocity * movementMultipier + Vector3.up * vel.y + slideVelocity + bumpVelocity;
		} else { //in air
			//only allow air control that slows the player down or keeps them slow
			Vector3 velXZ = vel;
			velXZ.y = 0;
			if (bumpVelocity.sqrMagnitude == 0 && ((velXZ + posDelta).sqrMagnitude < velXZ.sqrMagnitude || (velXZ + posDelta).sqrMagnitude < 0.3f)) {
				//slowly move player with acceleration
				vel += posDelta;
			}
		}
		
		if ((grounded || isClimbingStairs) && jump) { //easyjump
			if (platform != null) {
				if (platform.GetComponent<Collider>().attachedRigidbody == null || platform.GetComponent<Collider>().attachedRigidbody.isKinematic) {
					inheritedVelocity = (platform.transform.position - prevPlatformPos) / deltaTime;
				} else {
					inheritedVelocity = Vector3.zero;
				}
			} else {
				inheritedVelocity = Vector3.zero;
			}
			if (Mathf.Approximately(x, 0f) && Mathf.Approximately(z, 0f)) vel = Vector3.zero;
			vel.y = 0;
			vel += GetJumpForce();
			grounded = false;
			isJumping = true;
			isFalling = true;
			platform = null;

			Player.instance.PlayJumpSound();
			//jump excitement
			BreathingSound.AddExcitement(1.3f);
		}
		
		if (climbingLadders) {
			if (jump) {
				climbingLadders = false;
				safeLandFromLadders = true;
				if (z >= 0 && inputWorldDir.magnitude > 0) {
					vel = GetJumpForce() * 0.3f + inputWorldDir.normalized * currentSettings.forwardSpeed * 1.3f;
				}
			}else {
				if (z != 0) {
					currentClimbSpeed += (climbSpeed - currentClimbSpeed) * climbDensity * Time.deltaTime;
				}
				float climbMultiplier = Mathf.Abs(z);
				Vector3 toLadderCenter = ladder.transform.position - transform.position;
				toLadderCenter.y = 0;
				Vector3 toLadderCenterNorm = toLadderCenter.normalized;
				if (Vector3.Dot(inputWorldDir, toLadderCenterNorm) < 0) climbMultiplier *= -1;
				vel.y = currentClimbSpeed * climbMultiplier;
				if (ladder.stopAtMax && transform.position.y >= ladder.GetBoxCollider().bounds.center.y + ladder.GetBoxCollider().bounds.extents.y) {
					vel.y = Mathf.Min(vel.y, 0);
				}
				vel.x = 0;
				vel.z = 0;

				//curve around ladder, project at radius distance infront of ladder front
				BoxCollider ladderCollider = ladder.GetBoxCollider();
				Vector3 ladderFront = ladder.transform.position + ladderCollider.center - ladder.transform.forward * ladderCollider.size.z * ladderCollider.transform.localScale.z * 0.5f
					+ ladder.transform.forward * (0.01f + capsule.GetRadius());
				ladderFront.y = transform.position.y;
				Vector3 curvePos = ladderFront - transform.position;
				Vector3 moveVec = curvePos.normalized * Time.deltaTime * 3;
				if (curvePos.sqrMagnitude < moveVec.sqrMagnitude) moveVec = curvePos;
				capsule.TryMove(transform.position, moveVec);

				if (currentClimbSpeed > climbSpeed * 0.95f) {
					currentClimbSpeed = 0;
					Sound.PlaySound(ladderSound, transform.position);
				}
			}
		}

		//MOVEMENT
		Vector3 prevVel = vel;
		Vector3 originalPosition = capsule.transform.position;
		Vector3 moveThroughDistance = vel * deltaTime + inheritedVelocity * deltaTime;
		capsule.checkClimbAngle = grounded;

		//try to sling player if bouncing between colliders
		if (capsule.Move(moveThroughDistance, inputWorldDir, deltaTime)) {
			if (!isClimbingStairs) {
				if (capsule.GetLastMovementDistance() == 0) {
					//move perpendicular to failed move direction
					bumpVelocity += capsule.GetLastCollisionNormal();
					bumpVelocity.y = 0;
					bumpVelocity = bumpVelocity.normalized;
					//repeatedly move to ensure contact has *actually* be broken
					capsule.TryMove(transform.position, bumpVelocity.normalized * 0.001f);
				}
				if (isJumping) {
					//move perpendicular to failed move direction
					bumpVelocity += capsule.GetLastCollisionNormal();
					bumpVelocity.y = 0;
					bumpVelocity = bumpVelocity.normalized;
					//repeatedly move to ensure contact has *actually* be broken
					capsule.TryMove(transform.position, bumpVelocity.normalized * 0.001f);
				}
			}

			//prevent sliding on ground from bumping into ceiling
			if (vel.y > 0 && capsule.GetLastCollisionPos().y > (capsule.transform.position.y + capsule.GetHeight() * 0.4f)) {
				vel.y = 0;
			}
			//heavy slope
			if (moveThroughDistance.y < 0 && moveThroughDistance.magnitude > capsule.GetLastMovementDistance() * 10) {
				vel = Vector3.MoveTowards(vel, Vector3.zero, deltaTime * 10);
			}
		}
		bumpVelocity = Vector3.MoveTowards(bumpVelocity, Vector3.zero, 3 * Time.deltaTime);
		
		if (grounded) {
			timeInAir = 0;
		} else {
			timeInAir += Time.deltaTime;
		}

		if (useGravity && !grounded && !climbingLadders && !isClimbingStairs) {
			vel += Physics.gravity * gravityMultiplier * deltaTime;
		}
		if (deltaTime > 0) actualVel = (capsule.transform.position - originalPosition) / deltaTime;

		if (vel.y < 0) isJumping = false;
		if (prevVel.y >= 0) {
			if (vel.y < 0) fallStartedY = transform.position.y;
		}
		if (climbingLadders) fallStartedY = transform.position.y;
	}
	
	private Vector3 GetJumpForce() {
		return Vector3.up * Mathf.Sqrt(2 * Mathf.Abs(Physics.gravity.y) * gravityMultiplier * currentSettings.jumpHeight);
	}
	
	private void OnPlayerLanded() {
		inheritedVelocity = Vector3.zero;
		if (timeInAir > 0.4f && vel.y < -2.5f * (-Physics.gravity.magnitude / Gravity.EARTH_GRAVITY)) { //higher the character lands the harder sound it makes; harder to land = longer time in air
			Player.instance.PlayLandSound();
			//Vibration on land
			if (Singleton<Vibration>.instance != null) Singleton<Vibration>.instance.Vibrate(0.4f, 0.4f, 0.2f);
		} else if (timeInAir > 0.2f && vel.y < -0.3f * (-Physics.gravity.magnitude / Gravity.EARTH_GRAVITY)) {
			Player.instance.PlayFootStepSoundForFoot(Player.instance.lastStepSoundWasLeft, false, 1f);
		}
		if (!climbingLadders && !safeLandFromLadders) {
			if (timeInAir > 0.5f && Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
				Player.instance.GetHeadBob().Land(vel.y);
			}
			if (timeInAir > 0.8f) {
				if (fallStartedY > transform.position.y) CalculateFallingDamage(fallStartedY - transform.position.y);
			}
		}
	}
	
	void Update() {
		if (Time.frameCount < 10) { return; } //prevent weird first frame physics stuff
		if (platform != null && platform == prevPlatform) {
			if (platform.GetComponent<Collider>().attachedRigidbody == null || platform.GetComponent<Collider>().attachedRigidbody.isKinematic) {
				if (platform.transform.position != prevPlatformPos || platform.transform.eulerAngles.y != prevPlatformYRot) {
					Vector3 moveVal = platform.transform.TransformPoint(posOnPlatform) - transform.position;

					//look forward, then bring forward to direction player should be facing
					transform.position += moveVal;
					if (Time.deltaTime > 0) platformVel = moveVal / Time.deltaTime;

					//Add player body rotation because head rotation is seperate now
					float yRotChange = platform.transform.eulerAngles.y - prevPlatformYRot;
					//modulo
					if (yRotChange > 180) {
						yRotChange -= 360;
					} else if (yRotChange < -180) {
						yRotChange += 360;
					}
					if (yRotChange != 0) Player.instance.AddBodyRotation(yRotChange);
				} else {
					platformVel = Vector3.zero;
				}
			} else {
				platformVel = Vector3.zero;
			}
		} else {
			platformVel = Vector3.zero;
		}

		HandleCrouching(Time.deltaTime);
		UpdateFunction(Time.deltaTime);

		if (platform != null) {
			posOnPlatform = platform.transform.InverseTransformPoint(transform.position);
			prevPlatformYRot = platform.transform.eulerAngles.y;
			prevPlatformPos = platform.transform.position;
		}
		prevPlatform = platform;
		
		if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA && oculusPosTrackingBodySync) {
			OculusHeadTrackSync(); 
		}
	}
	private void OculusHeadTrackSync() { //when head tracking, move body away from camera
		Vector3 deltaTrack = Player.instance.GetCameraPos() - transform.position;
		deltaTrack.y = 0;
		float deltaTrackMag = deltaTrack.magnitude;

		if (deltaTrackMag > 0.1f && !Player.instance.IsCarryingObject()) {
			Vector3 oldPos = transform.position;
			oldPos.y = 0;
			capsule.Move(deltaTrack.normalized * Mathf.Min(deltaTrackMag - 0.1f, 3 * Time.deltaTime), Vector3.zero, Time.deltaTime);
			//at this point, the player's head has not yet moved because it's deterimined by the camera rig 
			//offset the camera offset so the player builds no momentum though walls and assume no head motion occured
			Vector3 newPos = transform.position;
			newPos.y = 0;
			oculusOffsetCorrection.position -= (newPos - oldPos);
		}
	}

	/*
	 * CAPSULE COLLISION STUFF
	 */
	public void OnRigidbodyHit(Rigidbody rb) {
		if (!rb.isKinematic || rb.GetComponent<RigidbodySleep>() != null) {
			if (rb.mass <= Player.MAX_PUSHABLE_MASS && rb.constraints == RigidbodyConstraints.None && rb.gameObject.layer != LayerMask.NameToLayer("DefaultOnlyCollision")) {
				PushRigidbody(rb);
			}
		}
		GeneralInteraction gi = rb.GetComponent<GeneralInteraction>();
		if (gi != null) {
			Vector3 movementVelocityXZ = new Vector3(movementVelocity.x, 0, movementVelocity.z);
			gi.Push(movementVelocityXZ.magnitude);
		}
	}
	
	public void OnMoveThroughObjectHit(Rigidbody rb) { //allow collectables to become trigger based through physics
	}
	
	private void PushRigidbody(Rigidbody rb) {
		float strengthMultiplier = 1;
		Collectable collectable = rb.GetComponent<Collectable>();
		if (collectable != null) {
			if (Time.time - collectable.lastPushTime < 0.5f) return;
			float highestPoint = float.MinValue;
			for (int i = 0; i < collectable.colliders.Length; i++) {
				Collider collider = collectable.colliders[i];
				highestPoint = Mathf.Max(highestPoint, collider.bounds.center.y + collider.bounds.extents.y);
			}
			float distanceOffGround = highestPoint - (transform.position.y - capsule.GetHeight() * 0.5f);
			if (distanceOffGround < 0.2f) strengthMultiplier = Mathf.Clamp(distanceOffGround - 0.05f, 0, 0.15f) * 6.66f; //weight less if it's close to the ground
			if (strengthMultiplier > 0) {
				collectable.PlayDropSound(collectable.CollisionMagnitudeToVolume((vel - rb.velocity).magnitude));
				collectable.lastPushTime = Time.time;
			}
		}
		if (rb.GetComponent<RigidbodySleep>() != null) rb.GetComponent<RigidbodySleep>().WakeUp();

		Vector3 velXZ = rb.position - transform.position;
		velXZ.y = 0;
		Vector3 playerVelXZ = capsule.GetVelocity();
		playerVelXZ.y = 0;
		float magnitude = playerVelXZ.magnitude;
		velXZ = velXZ.normalized * magnitude * 1.5f + Vector3.up * magnitude * 0.5f;

		rb.AddForce(velXZ * strengthMultiplier, ForceMode.Impulse);
		RigidbodySounds rigidbodySounds = rb.GetComponent<RigidbodySounds>();
		if (rigidbodySounds) rigidbodySounds.Pushed(velXZ);
	}

	const float MIN_HEALTH_AFTER_FALLING = 0.01f;
	private void CalculateFallingDamage(float fallDistance) {
		if (Player.instance.IsAlive() && Player.instance.GetHealth() > MIN_HEALTH_AFTER_FALLING && fallDistance > currentSettings.minFallDamageDistance) {
			float damage = (fallDistance - currentSettings.minFallDamageDistance) * 0.13f;
			if (damage < 1.2f) damage = (damage / 1.2f) * (damage / 1.2f) * 1.2f;
			damage = Mathf.Clamp(damage, 0, Player.instance.GetHealth() - MIN_HEALTH_AFTER_FALLING);
			if (Player.instance.GetCarriedObject() != null) Player.instance.DropObject(0, false);
			Player.instance.TakeDamage(damage, true);
			StopCoroutine("Cripple");
			StartCoroutine("Cripple", damage);
		}
	}

	IEnumerator Cripple(float strength) {
		strength = Mathf.Clamp01(strength);
		Singleton<Vibration>.instance.Vibrate(1, 1, strength * 2);
		forceCrouch = true;
		//Squish into a ball
		while (movementMultipier > 0) {
			movementMultipier -= CRIPPLE_SPEED * Time.deltaTime;
			yield return null;
		}
		movementMultipier = 0;
		//Stay in ball
		float stayDownTime = Mathf.Clamp01(strength / 0.3f);
		stayDownTime *= stayDownTime * CRIPPLE_STAYDOWNTIME_MULTIPIER;
		yield return new WaitForSeconds(stayDownTime);
		forceCrouch = false;
		isCrippled = true;
		movementMultipier = 0.7f; //Speed up a bit because the player is aching
		//Wait for hp to regen to recover ball
		while (Player.instance.GetHealth() < CRIPPLE_RECOVER_HP) {
			yield return null;
		}

		//Recover from crippled state
		while (movementMultipier < 1) {
			movementMultipier += CRIPPLE_RECOVER_SPEED * Mathf.Max(0.1f, (1 - strength) * (1 - strength)) * Time.deltaTime;
			yield return null;
		}

		//No more effects
		movementMultipier = 1;
		isCrippled = false;
	}

	public void StopCrippleEffect() {
		StopCoroutine("Cripple");
		movementMultipier = 1;
		forceCrouch = false;
		isCrippled = false;
	}
	
	public float GetRunSpeedMultiplier() {
		if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
			return currentSettings.runSpeedMultiplier;
		} else {
			return currentSettings.ovrRunSpeedMultiplier;
		}
	}

	public void SetMovementMultiplier(float value) {
		movementMultipier = value;
	}
	
	public void SetGravityMode(Gravity.Mode mode) {
		switch (mode) {
			case Gravity.Mode.TITAN:
				currentSettings = titanGravitySettings;
				break;
			case Gravity.Mode.EARTH:
				currentSettings = earthGravitySettings;
				break;
			default:
				break;
		}
	}
	
	public Vector3 GetVelocity() {
		return actualVel;
	}	
	
	//retreives physics-based movement velocity over camera-biased velocity
	public Vector3 GetWalkingVelocity() {
		return movementVelocity;
	}
	
	public Vector3 GetMovementInput() {
		return inputWorldDir;
	}
	
	//does not nullify platform velocity
	public void SetVelocity(Vector3 v) {
		vel = v;
	}
	
	public void Stop() {
		vel = Vector3.zero;
		actualVel = Vector3.zero;
		inputWorldDir = Vector3.zero;
		movementVelocity = Vector3.zero;
		inheritedVelocity = Vector3.zero;
	}

	//bump player, applied smoothly
	public void Push(Vector3 velocity) {
		movementVelocity.x += velocity.x;
		movementVelocity.z += velocity.z;
		vel.y += velocity.y;
	}
	
	public GameObject GetPlatform() {
		return platform;
	}
	
	public Vector3 GetPlatformVelocity() {
		return platformVel;
	}
	
	public float GetHorizontalRadius() {
		return capsule.GetRadius();
	}

	public PlayerCapsule GetPlayerCapsule() {
		return capsule;
	}
	
	public Collider GetCollider() {
		return capsule.capsule;
	}
	
	public void AddCollisionLayer(string layer) {
		addedMask = addedMask | 1 << LayerMask.NameToLayer(layer);
		capsule.mask |= addedMask;
	}
	
	public void RemoveCollisionLayer(string layer) {
		addedMask = addedMask ^ 1 << LayerMask.NameToLayer(layer);
		capsule.mask = capsule.mask ^ 1 << LayerMask.NameToLayer(layer);
	}
	
	[Serializable]
	public class GravitySettings {
		public float groundLostYVel = 0;
		public float forwardSpeed = 1.5f; //m/s (assumes a face toward camera or keyboard and mouse)
		public float strafeSpeed = 1f;
		public float backwardSpeed = 0.8f;
		public float runSpeedMultiplier = 1.6f;
		public float ovrSpeedMultiplier = 0.6f;
		public float ovrRunSpeedMultiplier = 2f;
		public float airAccelerationMultiplier = 0.5f;
		public float walkAcceleration = 8;
		public float runAcceleration = 10;
		public float friction = 1.2f; //deceleration (m/s) when not holding a movement key
		public float jumpHeight = 1f;
		public float slideMultiplier = 0.2f;
		public float minFallDamageDistance = 0.8f; //fall distance needed to cripple player
	}
	
	//hand control mode
	public enum HandControlMode {
		teleport,
		point,
		move,
		none
	};
}
