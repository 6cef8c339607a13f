/*
 * Drives the player's helmet model every frame: it places and rotates the helmet to follow the
 * camera, tilts it when the player looks far down or up, and adds a walking wobble. The visor
 * state can be set from Start, from a debug key or by outside callers. Changing it switches a
 * global low-pass filter and the breathing sound, then animates the visor. When that animation
 * ends, the visor renderer is hidden and FxPro on the player cameras is toggled. LateUpdate
 * returns early in the VR camera modes, so the tilt and wobble only run in screen camera mode.
 */
using System.Linq;
using UnityEngine;

public class Helmet : Singleton<Helmet>
{
	/// <summary>
	/// In screen mode, pitch beyond 37.5 degrees tilts the helmet by half the excess, and looking
	/// down also shifts it along local z. For example, looking 47.5 degrees down gives an excess of
	/// 10, a 5 degree tilt and a -0.02 shift.
	/// </summary>
	const float FOLLOW_CAMERA_XROT_ANGLE_LIMIT_SCREEN = 37.5f;
	const float FOLLOW_CAMERA_XROT_MULTIPLIER_SCREEN = 0.5f;
	const float FOLLOW_CAMERA_Z_MOVE_PER_DEGREE_SCREEN = -0.002f;

	const float FOLLOW_CAMERA_XROT_ANGLE_LIMIT_OVR = 40f;
	const float FOLLOW_CAMERA_XROT_MULTIPLIER_OVR = 0.8f;
	const float FOLLOW_CAMERA_Z_MOVE_PER_DEGREE_OVR = -0.002f;

	public LedLight lightBattery;
	public LedLight lightPressure;
	public LedLight lightTransmission;
	public LedLight lightOxygen;

	public bool visorOn = true;

	public Renderer visorRenderer;

	public Transform helmetTransform;
	/// <summary>
	/// Captured once in Start. The tilt branches reset the helmet to this base each frame, so the
	/// tilt and wobble offsets never accumulate.
	/// </summary>
	private Vector3 helmetTransformDefaultLocalPos;

	/// <summary>
	/// Accumulated walking displacement per axis, used as the phase of the wobble. It stops
	/// advancing while the player stands still.
	/// </summary>
	Vector3 wobbleSeed = Vector3.zero;

	private FollowPosition followPosition;

	private Quaternion smoothRot;

	public AnimateLocalRotation visorRotator;

	float rotationSmoothness = 20f;

	Quaternion screenRotation;

	void Start()
	{
		followPosition = GetComponent<FollowPosition>();
		SetVisorOn(visorOn, false);
		helmetTransformDefaultLocalPos = helmetTransform.localPosition;
		smoothRot = helmetTransform.rotation;
		SetBatteryLight(false);
		SetOxygenLight(false);
		SetPressureLight(false);
		SetTransmissionLight(false);
		DebugInputManager.RequestKeyCode(KeyCode.V, this, "Open/close visor");
	}

	public void SetActive(bool active)
	{
		if(!active && Player.instance != null)
		{
			transform.parent = Player.instance.transform;
		}
		gameObject.SetActive(active);
	}

	public void SetVisorOn(bool on, bool playSound = true)
	{
		visorOn = on;
		// The visor turns on a low-pass filter with cutoff 1400 in the main scene and 1600
		// elsewhere; turning it off removes the filter.
		if(Singleton<Helmet>.instance.visorOn)
		{
			Sound.SetGlobalLowPassFilter(Utils.IsMainScene() ? 1400 : 1600);
			if(playSound)
			{
				Sound.PlaySound("helmet_visor_on");
			}
		} else
		{
			Sound.RemoveGlobalLowPassFilter();
			if(playSound)
			{
				Sound.PlaySound("helmet_visor_off");
			}
		}
		BreathingSound.VisorChange(on);

		// The renderer must be visible while the visor animates. VisorAnimationDone hides it again
		// only when the visor ended up off.
		if(!visorRenderer.enabled)
		{
			visorRenderer.enabled = true;
		}
		// The callback is registered before the animation starts so the end of this animation
		// reaches VisorAnimationDone.
		visorRotator.SetAnimationDoneDelegate(VisorAnimationDone);
		visorRotator.StartAnimating(on);
		if(SuffocationFluidLogic.instance != null && !on)
		{
			SuffocationFluidLogic.instance.Hide();
		}
	}

	public void SetOxygenLight(bool enabled)
	{
		if(lightOxygen != null)
		{
			if(enabled)
			{
				lightOxygen.SetOn();
			} else
			{
				lightOxygen.SetOff();
			}
		}
	}

	public void SetBatteryLight(bool enabled)
	{
		if(lightBattery != null)
		{
			if(enabled)
			{
				lightBattery.SetOn();
			} else
			{
				lightBattery.SetOff();
			}
		}
	}

	public void SetPressureLight(bool enabled)
	{
		if(lightPressure != null)
		{
			if(enabled)
			{
				lightPressure.SetOn();
			}
			else
			{
				lightPressure.SetOff();
			}
		}
	}

	public void SetTransmissionLight(bool enabled)
	{
		if(lightTransmission != null)
		{
			if(enabled)
			{
				lightTransmission.SetOn();
			}
			else
			{
				lightTransmission.SetOff();
			}
		}
	}

	/// <summary>
	/// Runs when the visor rotation finishes. In the VR camera modes it sets every player camera's
	/// FxPro to match the visor state.
	/// </summary>
	public void VisorAnimationDone(SimpleAnimator animator)
	{
		if(visorOn == false)
		{
			visorRenderer.enabled = false;
		}
		if (Player.instance != null && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
		{
			OptionsMenu.IteratePlayerCameras(delegate(Camera c)
			{
				FxPro fxPro = c.GetComponentInChildren<FxPro>(true);
				if (fxPro != null)
				{
					fxPro.enabled = visorOn;
				}
			});
		}
	}

	void LateUpdate()
	{
		if(followPosition != null)
		{
			// FollowPosition places the helmet only in screen camera mode; in the VR modes, the
			// code below sets the helmet position directly.
			followPosition.enabled = Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA;
		}

		if (DebugInputManager.GetKeyDown(KeyCode.V, this))
		{
			SetVisorOn(!visorOn);
		}

		if (Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
		{
			helmetTransform.position = Player.instance.GetCameraPos();
			// With no body rotation, the helmet takes the full camera rotation, slerped 8 times
			// deltaTime per frame (about 13 percent of the gap at 60 fps). It then skips the tilt
			// and the wobble.
			if (Player.instance.GetVRRotation() == FirstPersonCharacter.VRRotation.noBodyRotation)
			{
				smoothRot = Quaternion.Slerp(smoothRot, Player.instance.GetCameraRotation(), 8f * Time.deltaTime);
				helmetTransform.rotation = smoothRot;
				return;
			}
			// Yaw comes from the VR system's camera and replaces the camera rotation's yaw. Any
			// other mode logs an error and keeps the player body's yaw.
			float yaw = Player.instance.transform.localEulerAngles.y;
			if (Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT)
			{
				yaw = Player.instance.vrCamera.eulerAngles.y;
			}
			else if (Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR)
			{
				yaw = Player.instance.steamVRCamera.eulerAngles.y;
			}
			else
			{
				UnityEngine.Debug.LogError("Not implemented for this VR system!");
			}

			Quaternion cameraRotation = Player.instance.GetCameraRotation();
			Vector3 vector = cameraRotation.eulerAngles;
			vector = new Vector3(vector.x, yaw, vector.z);
			smoothRot = Quaternion.Slerp(smoothRot, Quaternion.Euler(vector), 8f * Time.deltaTime);
			helmetTransform.rotation = smoothRot;
			// During a crouch change, the root object is placed 0.08 behind the camera along the
			// look direction with its vertical part removed.
			if (Player.instance.IsInCrouchChange())
			{
				Vector3 flatLookDir = Player.instance.GetLookDir();
				flatLookDir.y = 0f;
				Vector3 position = Player.instance.GetCameraPos() - flatLookDir * 0.08f;
				base.transform.position = position;
			}

			return;
		}

		{
			//look in forward direction from screen camera mode but freeze vertical rotation
			Vector3 lookDir = Player.instance.GetLookDir();
			lookDir.y = 0f;
			if(Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA && 
				Player.instance.GetVRRotation() != FirstPersonCharacter.VRRotation.noBodyRotation)
			{
				var smoothPos = Player.instance.GetCameraPos() - lookDir * 0.08f;
				base.transform.position = Vector3.Lerp(base.transform.position, smoothPos, 16f * Time.deltaTime);
			}

			Vector3 localEuler;
			if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA)
			{
				// Keeps the current local x and z Euler angles so that only the camera's yaw is
				// applied at the line that rebuilds localEulerAngles.
				localEuler = base.transform.localEulerAngles;

				// smooth out rotation update:
				screenRotation = Quaternion.Slerp(screenRotation, Player.instance.GetCameraRotation(), Time.deltaTime * rotationSmoothness);

				// With extended view and eye select on, the camera rotation is taken without the
				// extended-view offset.
				if (Player.instance.m_useExtendedView && GameplayMenu.useEyeSelect)
				{
					ExtendedViewFirstPersonNeck p = Player.instance.m_tobiiExtendedViewComponent;
					base.transform.rotation = p.CameraTransformWithoutExtendedView.rotation;
				}
				else
				{
					base.transform.rotation = Player.instance.GetCameraRotation();
				}

				base.transform.localEulerAngles = new Vector3(localEuler.x, base.transform.localEulerAngles.y, localEuler.z);
			}

			// When the flattened direction is zero (looking straight up or down), the pitch falls
			// back to 90. It is then negated to -90 when looking up.
			float pitchAngle = 90f;
			if (lookDir.sqrMagnitude > 0f)
			{
				pitchAngle = Vector3.Angle(lookDir, Player.instance.GetLookDir());
			}

			var dir = Player.instance.GetLookDir();
			if(dir.y > 0f)
			{
				// Positive pitch means looking down and negative means looking up.
				pitchAngle *= -1f;
			}
			
			float limit = FOLLOW_CAMERA_XROT_ANGLE_LIMIT_SCREEN;
			float mult = FOLLOW_CAMERA_XROT_MULTIPLIER_SCREEN;
			float zmove = FOLLOW_CAMERA_Z_MOVE_PER_DEGREE_SCREEN;
			if(Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA && Player.instance.GetVRRotation() == default(FirstPersonCharacter.VRRotation))
			{
				limit = FOLLOW_CAMERA_XROT_ANGLE_LIMIT_OVR;
				mult = FOLLOW_CAMERA_XROT_MULTIPLIER_OVR;
				zmove = FOLLOW_CAMERA_Z_MOVE_PER_DEGREE_OVR;
			}

			if (pitchAngle > limit)
			{
				float x = pitchAngle - limit;
				helmetTransform.localEulerAngles = Vector3.right * x * mult;
				helmetTransform.localPosition = helmetTransformDefaultLocalPos + Vector3.forward * x * zmove;
			} else if (pitchAngle < -limit)
			{
				// Looking up, with pitch -50 and a limit of 37.5, gives an excess of 12.5 and a
				// -6.25 degree tilt. The position stays at its base.
				float x = -(pitchAngle + limit);
				helmetTransform.localEulerAngles = -Vector3.right * x * mult;
				helmetTransform.localPosition = helmetTransformDefaultLocalPos;
			}
			else
			{
				helmetTransform.localEulerAngles = Vector3.zero;
				helmetTransform.localPosition = helmetTransformDefaultLocalPos;
			}
		}

		// Without player controls, the helmet keeps the tilt pose and gets no wobble.
		if (!Player.instance.HasControls())
		{
			return;
		}

		wobbleSeed += Player.instance.GetWalkingVelocity() * Time.deltaTime;
		Vector3 localEulerAngles = helmetTransform.localEulerAngles;
		Vector3 localPosition = helmetTransform.localPosition;
		// Nesting sin in sin bounds each term to plus or minus sin(1), about 0.84. The rotation
		// wobble is therefore at most about 1.43 degrees and the position wobble about 0.0025.
		localEulerAngles.x += Mathf.Sin(Mathf.Sin(wobbleSeed.x * 2.4f)) * 1.7f;
		localEulerAngles.y += Mathf.Sin(Mathf.Sin(wobbleSeed.z * 2.4f)) * 1.7f;
		localPosition.x += Mathf.Sin(Mathf.Sin(wobbleSeed.x * 2f)) * 0.003f;
		localPosition.y += Mathf.Sin(Mathf.Sin(wobbleSeed.y * 2f)) * 0.003f;
		localPosition.z += Mathf.Sin(Mathf.Sin(wobbleSeed.z * 2f)) * 0.003f;
		helmetTransform.localEulerAngles = localEulerAngles;
		helmetTransform.localPosition = localPosition;
	}
}
