/*
 * Handles point-and-release teleport movement for the player. While the teleport input is held, a
 * bending arc is stepped out from the head or right hand before each camera renders, which finds a
 * target and decides whether it can be stood on or is a climb area. Releasing the input over an
 * accessible target calls TeleportTo, which starts a fade-out; Update then moves the capsule and
 * VR rig toward the target and fades back in. The fields targeting, teleporting, fading,
 * teleportState, teleportTimer and teleportTarget carry this hand-off between input, arc and
 * movement. Update also keeps the capsule at a fixed height above the ground below it.
 */
using UnityEngine;

public class TeleportMove : Singleton<TeleportMove>
{
	// constants
	private const float MIN_DISTANCE = 0.7f;
	/// <summary>
	/// Also the divisor for arc texture tiling: a 3-unit arc gives a scale of 3 / 0.06 = 50.
	/// </summary>
	private const float ARC_WIDTH_START = 0.06f;
	private const float ARC_WIDTH_END = 0.00f;
	private const float JUMP_HEIGHT = 0.75f;

	// states
	public PlayerCapsule capsule;

	/// <summary>
	/// True from the moment the input rises above 0.9 until it drops below 0.1; values in between
	/// keep the current state.
	/// </summary>
	public bool targeting = false;
	/// <summary>
	/// Recomputed on every pre-cull while targeting, and forced false until allowTeleportingTimer
	/// passes.
	/// </summary>
	public bool targetAccessible = false;

	/// <summary>
	/// Set by TeleportTo and cleared on arrival; while set, no new targeting starts and the ground
	/// snap in Update is skipped.
	/// </summary>
	private bool teleporting = false;

	/// <summary>
	/// Gates the fade state machine in Update; stays true from TeleportTo until the fade-in
	/// completes.
	/// </summary>
	private bool fading = false;

	/// <summary>
	/// A Time.time deadline, set to arrival time plus allowTeleportingTime, so the arc shows as
	/// invalid briefly after landing.
	/// </summary>
	private float allowTeleportingTimer = 0f;

	// environment objects
	private GameObject platform = null;
	private GameObject pointerGo, arcGo, secondaryArcGo;

	// teleport parameters
	public float teleportDurationIn = 0.35f;

	/// <summary>
	/// The capsule only starts moving once teleportTimer reaches this value, when the fade-out is
	/// complete.
	/// </summary>
	public float teleportDurationOut = 0.05f;

	/// <summary>
	/// Extra gap kept between the bottom of the capsule's lower sphere and the ground.
	/// </summary>
	public float groundDistance = 0.09f;

	private float allowTeleportingTime = 0.2f;

	/// <summary>
	/// Nothing in this class sets it back to true once OnEnable clears it.
	/// </summary>
	private bool allowTeleporting = true;

	private enum TeleportState
	{
		NONE,
		FADE_OUT,
		FADE_IN
	}

	// teleport move
	private TeleportState teleportState = TeleportState.NONE;

	/// <summary>
	/// Advanced in Update only while teleportState is not NONE.
	/// </summary>
	private float teleportTimer = 0f;

	/// <summary>
	/// A capsule-centre position: ground hit plus half the capsule height plus the head offset, or
	/// a climb area end point.
	/// </summary>
	private Vector3 teleportTarget = Vector3.zero;

	private Vector3 arcHitpoint = Vector3.zero;

	private float distanceToTarget = 0f;

	// arc parameters
	private Vector3 pointerDir = Vector3.forward;

	private Color validArcColor = new Color(0.65f, 0.85f, 0.9f);

	private Color invalidArcColor = new Color(0.9f, 0.4f, 0.4f);

	/// <summary>
	/// Per-frame lerp factor is deltaTime times this; at 60 fps the colour closes about 6% of the
	/// remaining gap each frame.
	/// </summary>
	private float arcColorChangeSpeed = 3.5f;

	private float teleportArcLength = 0.0f;

	/// <summary>
	/// Allocated only when a climb area is targeted, and the secondary arc object is only activated
	/// in that case.
	/// </summary>
	private Vector3[] secondaryArcPoints;

	private float secondaryTeleportArcLength = 0.0f;

	private System.Collections.Generic.List<Vector3> teleportArcPoints = new System.Collections.Generic.List<Vector3>();

	public LineRenderer arcRenderer, secondaryArcRenderer;

	private TeleportClimbArea targetedClimbArea = null;

	private void Start()
	{
		// get component
		if (capsule == null)
		{
			capsule = GetComponent<PlayerCapsule>();
			if (capsule == null)
			{
				Debug.LogError("TeleportMove: No PlayerCapsule found!");
				// Destroying the component also triggers OnDestroy, which restores player state
				// through DisableTeleport.
				UnityEngine.Object.Destroy(this);
				return;
			}
		}

		// initialize target pointer
		pointerGo = GameObject.Instantiate(Resources.Load("Prefabs/TeleportMovePointer")) as GameObject;

		pointerGo.SetActive(false);

		// initialize teleport arc renderer
		arcGo = GameObject.Instantiate(Resources.Load("Prefabs/TeleportArc")) as GameObject;
		arcRenderer = arcGo.GetComponent<LineRenderer>();
		// The width tapers from ARC_WIDTH_START to zero at the far end.
		arcRenderer.SetWidth(ARC_WIDTH_START, 0.0f);
		arcGo.SetActive(false);

		// initialize teleport arc renderer
		secondaryArcGo = GameObject.Instantiate(Resources.Load("Prefabs/TeleportArc")) as GameObject;
		secondaryArcRenderer = secondaryArcGo.GetComponent<LineRenderer>();
		secondaryArcRenderer.SetWidth(ARC_WIDTH_START, 0.0f);
		secondaryArcGo.SetActive(false);
	}

	private void OnDestroy()
	{
		// Skips restoring state when the Player singleton no longer exists.
		if (Player.instance == null)
		{
			return;
		}
		DisableTeleport();
	}

	/// <summary>
	/// Undoes what Update switches off each frame: foley sounds, and the first-person character
	/// when no menu is showing. It does not clear capsule.freeze.
	/// </summary>
	private void DisableTeleport()
	{
		if (Player.instance != null)
		{
			Player.instance.enableFoleySounds = true;
		}

		if (MainMenu.instance != null && !MainMenu.instance.IsAnyMenuShowing() && Player.instance.GetFirstPersonCharacter() != null)
		{
			Player.instance.GetFirstPersonCharacter().enabled = true;
		}
	}

	private void OnDisable()
	{
		DisableTeleport();
		// Pairs with the subscription in OnEnable so a disabled component no longer recomputes the
		// arc.
		Camera.onPreCull -= MyOwnPreCull;
	}

	private void OnEnable()
	{
		UnityEngine.SceneManagement.Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

		if (currentScene.name.Equals("LandingPod"))
		{
			allowTeleporting = false; // no teleporting in the landing pod

		}
		else if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("TheRoom"))
        {
			allowTeleporting = false; // no teleporting in TheRoom
        }

		// Camera.onPreCull fires for each rendering camera, so the arc is rebuilt against the
		// current head or hand pose right before drawing.
		Camera.onPreCull += MyOwnPreCull;
	}

	private void Update()
	{
		if (allowTeleporting == false)
		{
			return;
		}

		// Disabling the component runs OnDisable, which restores the first-person character.
		if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA)
		{
			// first-person only, disable
			enabled = false;
			return;
		}

		// disable
		Player.instance.enableFoleySounds = false;
		Player.instance.GetPlayerCapsule().freeze = true;
		Player.instance.GetFirstPersonCharacter().enabled = false;

		// fade-out/fade-in
		if (fading)
		{
			Player.instance.cameraEffects.enableAutomaticHealthEffects = false;
			switch (teleportState)
			{
				case TeleportState.FADE_OUT:
				{
					// fade-out, camera desaturation+darkening
					float t = Mathf.Clamp01(teleportTimer / teleportDurationOut);
					Player.instance.cameraEffects.SetDesaturate(t, 1f - t);

					// move camera rig towards target
					if (teleportTimer >= teleportDurationOut)
					{
						float distance = Vector3.Distance(capsule.transform.position, teleportTarget);
						if (distance < capsule.GetRadius() * 2.0f)
						{
							allowTeleportingTimer = Time.time + allowTeleportingTime;
							// start fade-in
							teleporting = false;
							MovePlayer(teleportTarget);

							teleportState = TeleportState.FADE_IN;
							teleportTimer = 0f;
							// Runs only after the final move, so the rig's platform matches the
							// landing spot.
							Player.instance.GetFirstPersonCharacter().UpdateRigPlatform();
						} else
                        {
							MovePlayer(Vector3.MoveTowards(capsule.transform.position, teleportTarget, capsule.GetRadius() * 2f));
                        }
					}
					break;
				}
				case TeleportState.FADE_IN:
				{
					// fade-in, camera saturation+brightness
					float t = 1f - Mathf.Clamp01(teleportTimer / teleportDurationIn);
					Player.instance.cameraEffects.SetDesaturate(t, 1f);

					if (teleportTimer >= teleportDurationIn)
					{
						// done
						fading = false;
						teleportState = TeleportState.NONE;
						teleportTimer = 0f;
						Player.instance.cameraEffects.SetDesaturate(0f, 1f);
						Player.instance.cameraEffects.enableAutomaticHealthEffects = true;
					}
					break;
				}
			}
		}

		// count
		if (teleportState != TeleportState.NONE)
		{
			// Counted after the switch, so the first frame of each state sees a timer of zero.
			teleportTimer += Time.deltaTime;
		}

		// teleport move
		if (!teleporting)
		{
			// enable target arc
			if (!targeting && Singleton<PlayerInput>.instance.GetTeleport() > 0.9f && Player.instance.HasControls() && allowTeleporting)
			{
				// Seeds pointerDir from the look or hand direction so the slerp in UpdateTargetArc
				// starts from where the player is aiming.
				pointerDir = Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.teleport ? Player.instance.GetLookDir() : Player.instance.rightHand.GetPointDirection();
				targeting = true;
				pointerGo.SetActive(true);
			}

			// disable target arc
			if (targeting && Singleton<PlayerInput>.instance.GetTeleport() < 0.1f)
			{
				targeting = false;
				pointerGo.SetActive(false);
				// Uses the target from the most recent pre-cull; if that target was not
				// accessible, the release just ends targeting.
				if (targetAccessible)
				{
					TeleportTo(teleportTarget);
				}
			}
		}

		// ground info
		if (!teleporting)
		{
			RaycastHit hit = new RaycastHit();
			// The cast reaches 2 units past the foot. With height 1.8, radius 0.3 and
			// groundDistance 0.09, the desired distance is 0.69; a hit at 0.8 moves the capsule
			// down 0.11 in one frame.
			if (Physics.SphereCast(transform.position, capsule.GetRadius(), Vector3.down, out hit, capsule.GetHeight() * 0.5f - capsule.GetRadius() + 2f, (int)capsule.mask))
			{
				// Kept even when later casts miss, so GetPlatform returns the last surface found.
				platform = hit.collider.gameObject;
				float desiredDistance = capsule.GetHeight() * 0.5f - capsule.GetRadius() + groundDistance;
				if (hit.distance > desiredDistance)
				{
					capsule.transform.position = capsule.transform.position + Vector3.down * (hit.distance - desiredDistance);
				}
				else if (hit.distance < desiredDistance)
				{
					capsule.transform.position = capsule.transform.position + Vector3.up * (desiredDistance - hit.distance);
				}
			}
		}
	}

	private void UpdateTargetArc()
	{
		if (targeting)
		{
			// values
			Vector3 startPos = Player.instance.GetHeadPos() + Vector3.down * 0.33f;
			// The fixed downward step added per segment bends a longer vector less. Because of
			// this, the head-aimed direction scaled by 3 throws farther than a shorter hand
			// direction.
			Vector3 lookDir = (Player.instance.GetLookDir() * 3f);


			if (Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.teleport)
			{
				startPos = Player.instance.rightHand.transform.position;
				lookDir = Player.instance.rightHand.GetPointDirection();
			}

			// point dir lerp
			pointerDir = Vector3.Slerp(pointerDir, lookDir, Time.deltaTime * 10f);

			//movement tracking
			targetAccessible = false;

			Vector3 arcDirection = pointerDir;
			Vector3 currentPos = startPos;
			RaycastHit currentHit = new RaycastHit();
			teleportArcLength = 0f;
			teleportArcPoints.Clear();
			teleportArcPoints.Add(startPos);
			// At most 400 segments of 0.03, which is a path of 12 units. A hit on a layer outside
			// the listed ones stops the loop early.
			for (int i = 0; i < 400; i++)
			{
				//Cast ray and see what the bullet hit
				if (arcDirection.sqrMagnitude > 0f
					&&Physics.Raycast(currentPos, arcDirection.normalized, out currentHit, 0.03f, (int)Player.instance.teleportLayers))
				{
					//Bullet hit something
					if (currentHit.transform.gameObject.layer == LayerMask.NameToLayer("TeleportSurface") 
						|| currentHit.transform.gameObject.layer == LayerMask.NameToLayer("Outdoor")
						|| currentHit.transform.gameObject.layer == LayerMask.NameToLayer("Terrain")
						|| currentHit.transform.gameObject.layer == LayerMask.NameToLayer("TeleportOnlySurface"))
					{
						// get teleport hit point
						Vector3 offsetHmdplayer = capsule.transform.position - Player.instance.GetCameraPos();
						offsetHmdplayer.y = 0f;
						arcHitpoint = currentHit.point;
						teleportTarget = arcHitpoint + (Vector3.up * capsule.GetHeight() * 0.5f) + offsetHmdplayer;

						// tagged surfaces can always be teleported on
						if (currentHit.transform.gameObject.tag == "AlwaysTeleportOn")
						{
							// always allowed to teleport on this
							targetAccessible = true;
						}
						else
						{
							// is ground that the body can stand on?
							targetAccessible = Vector3.Angle(currentHit.normal, Vector3.up) < 10f
								&& !Physics.SphereCast(new Ray(arcHitpoint + Vector3.up * 2f, Vector3.down), capsule.GetRadius(), 2f - capsule.GetRadius() - 0.1f, (int)Player.instance.teleportLayers);
							// <- no wide ledges allowed
						}
					}
					else
					{
						//Not a surface, stop creating arcs
						targetAccessible = false;
						arcHitpoint = currentHit.point;
						break;
					}
				}
				else
				{
					//Nothing hit, go further along arc
					currentPos += arcDirection.normalized * 0.03f;
					// Each miss advances 0.03 along the current direction and adds 0.009 downward,
					// which gives the arc its curve.
					arcDirection += Vector3.down * 0.03f * 0.3f;
					teleportArcLength += 0.03f;
					teleportArcPoints.Add(currentPos);
				}

			}

			// calculate climbing path
			targetedClimbArea = TeleportClimbArea.GetClimbAreaForPos(arcHitpoint + (Vector3.up * capsule.GetHeight() * 0.5f));
			if (targetedClimbArea != null)
			{
				targetAccessible = true;

				// climb up or down?
				if (Mathf.Abs(transform.position.y - targetedClimbArea.pos1.position.y) > Mathf.Abs(transform.position.y - targetedClimbArea.pos2.position.y))
				{
					teleportTarget = targetedClimbArea.pos1.position;
				}
				else
				{
					teleportTarget = targetedClimbArea.pos2.position;
				}
				Vector3 arcTargetPos = teleportTarget + Vector3.down * capsule.GetHeight() * 0.5f;

				// calculate secondary arc length
				float arcLength = Vector3.Distance(arcHitpoint, arcTargetPos);
				// A 1.5-unit gap gives 50 points, and a gap under 0.03 gives none. Since arcT runs
				// from 0 to (N-1)/N, the last point falls just short of the target, on a sine hump
				// one unit high.
				int arcPoints = (int)(arcLength / 0.03f);

				secondaryArcPoints = new Vector3[arcPoints];
				for (int i = 0; i < secondaryArcPoints.Length; i++)
				{
					float arcT = (float)i / (float)secondaryArcPoints.Length;
					float yOffset = Mathf.Sin(arcT * Mathf.PI) * 1f;
					secondaryArcPoints[i] = Vector3.Lerp(arcHitpoint, arcTargetPos, arcT) + (Vector3.up * yOffset);
				}

				secondaryTeleportArcLength = arcLength;
			}

			// calculate target above ground
			distanceToTarget = Vector3.Distance(capsule.transform.position, teleportTarget);
			if (distanceToTarget > MIN_DISTANCE)
			{
				// always show, unless too close to character

				pointerGo.SetActive(targetAccessible);
				// On a climb area the pointer is placed at the foot of the climb target instead of
				// the hit point.
				pointerGo.transform.position = targetedClimbArea != null ? (teleportTarget + Vector3.down * capsule.GetHeight() * 0.5f) : arcHitpoint;
			}
			else
			{
				pointerGo.SetActive(false);
			}
		}

		// allow teleporting on timer
		if (Time.time < allowTeleportingTimer)
		{
			// Applied after the arc is computed, so it overrides any accessibility found this
			// frame.
			targetAccessible = false;
		}

		// update arc
		if (arcGo == null)
		{
			return;
		}

		// change arc
		arcGo.SetActive(targeting);
		secondaryArcGo.SetActive(targeting && targetedClimbArea != null);
		if (arcGo.activeSelf)
		{
			arcRenderer.SetVertexCount(teleportArcPoints.Count);
			arcRenderer.SetPositions(teleportArcPoints.ToArray());
			float texScale = teleportArcLength / ARC_WIDTH_START;
			arcRenderer.material.SetTextureScale("_MainTex", new Vector2(texScale, 1f));
			Color targetColor = !targetAccessible ? invalidArcColor : validArcColor;
			Color currentColor = arcRenderer.material.GetColor("_EmissionColor");
			// Eases the emission toward red or blue rather than switching, using the colour
			// already on the material.
			arcRenderer.material.SetColor("_EmissionColor", Color.Lerp(currentColor, targetColor, Time.deltaTime * arcColorChangeSpeed));
		}
		if (secondaryArcGo.activeSelf)
		{
			secondaryArcRenderer.SetVertexCount(secondaryArcPoints.Length);
			secondaryArcRenderer.SetPositions(secondaryArcPoints);
			float texScale = secondaryTeleportArcLength / ARC_WIDTH_START;
			secondaryArcRenderer.material.SetTextureScale("_MainTex", new Vector2(texScale, 1f));
			secondaryArcRenderer.material.SetColor("_EmissionColor", validArcColor);
		}
	}

	private void MyOwnPreCull(Camera cam)
	{
		// update arc and pointer
		UpdateTargetArc();
	}

	/// <summary>
	/// In SteamVR or Oculus mode, this moves the rig so the camera keeps its horizontal offset over
	/// the target, with the rig floor at half a capsule height below the target plus 0.1. The same
	/// translation is applied to anything held in either hand; in other modes the translation stays
	/// zero. The capsule is always placed exactly at the target.
	/// </summary>
	private void MovePlayer(Vector3 target)
	{
		Vector3 translation = Vector3.zero;
		if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR)
		{
			// move steamvr camera rig
			Vector3 offsetCamera = (Player.instance.steamVRRig.transform.position - Player.instance.GetCameraPos());
			Vector3 previousPosition = Player.instance.steamVRRig.transform.position;
			Player.instance.steamVRRig.transform.position = new Vector3(target.x + offsetCamera.x, target.y - (capsule.GetHeight() * 0.5f) + 0.1f, target.z + offsetCamera.z);
			translation = (Player.instance.steamVRRig.transform.position - previousPosition);
		}
		else if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT)
		{
			// move oculus rift camera
			Vector3 offsetCamera = (Player.instance.vrRig.transform.position - Player.instance.GetCameraPos());
			Vector3 previousPosition = Player.instance.vrRig.transform.position;
			Player.instance.vrRig.transform.position = new Vector3(target.x + offsetCamera.x, target.y - (capsule.GetHeight() * 0.5f) + 0.1f, target.z + offsetCamera.z);
			translation = (Player.instance.vrRig.transform.position - previousPosition);

			if (Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.teleport)
			{
				Player.instance.vrRig.transform.localPosition = Vector3.zero;
			}
		}

		// update possibly carried stuff
		if (Player.instance.leftHand != null && Player.instance.leftHand.IsCarrying())
		{
			Player.instance.leftHand.GetCollectable().transform.position += translation;
		}

		if (Player.instance.rightHand != null && Player.instance.rightHand.IsCarrying())
		{
			Player.instance.rightHand.GetCollectable().transform.position += translation;
		}

		// move player capsule
		capsule.transform.position = target;
	}

	public GameObject GetPlatform()
	{
		return platform;
	}

	/// <summary>
	/// Only arms the fade state machine; Update performs the move over the following frames. This
	/// method does not check accessibility itself.
	/// </summary>
	public void TeleportTo(Vector3 pos)
	{
		teleportTarget = pos;
		teleporting = true;
		teleportTimer = 0f;
		teleportState = TeleportState.FADE_OUT;
		fading = true;
	}
}
