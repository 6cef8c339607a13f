/*
 * Moves and tilts a first-person head transform each physics step to produce walking bob, side
 * sway and a landing dip, driven by the player's horizontal velocity. FixedUpdate advances a
 * sine-based step cycle whose rate falls as speed rises, fades the bob by speed and air time, and
 * runs a damped spring for forward tilt. It writes the result as an offset from the rest pose
 * captured in Awake and plays a footstep at each step. Land starts a decaying landing force
 * through a coroutine, and Update plays footsteps while the player turns in place.
 */
using UnityEngine;
using System;
using System.Collections;

public class FirstPersonHeadBob : MonoBehaviour {

	[SerializeField] private Transform			head ;
	private FPHBSettings						currentSettings ;

	private FirstPersonCharacter 				character;
	private SimpleMouseRotator 					characterMouseRotator;

	private Vector3 							originalLocalPos ;
	/// <summary>
	/// Counts step-cycle periods. Each whole unit is one full sine period of stepPhase, which is
	/// one step.
	/// </summary>
	private float 								headBobCycle = 0f ;
	private float 								headBobFade = 0f ;
	private float  								springPos = 0f ;
	private float 								springVelocity = 0f ;
	private float 								springElastic	= 0.79f ;
	private float 								springDampen = 0.67f ;
	private float 								springVelocityThreshold = 0.005f ;
	private float 								springPositionThreshold = 0.005f ;

	private float 								stepPhase = 0;
	private float 								stepPhaseDelta = 0;

	private float 								timeSinceGrounded = 0;
	private float 								timeSinceInAir = 0;

	[NonSerialized] public static float 		maxTotalHeadBobAmount = 1.0f;
	private float 								currentTotalHeadBobAmount = 0.0f;
	private float 								currentMaxTotalHeadBobAmount = 0.0f;

	public static float 						maxTotalHeadBobAmountVR = 0.0f;


	private float 								landingForce = 0f ;
	private float 								anglesTurnedInPlace = 0f ;

	private float 								headBobRandomFactor = 1f ;


	public FPHBSettings 						titanGravitySettings = new FPHBSettings () ;
	public FPHBSettings 						earthGravitySettings = new FPHBSettings () ;

	public static bool 							useActualVel = true ;

	void Awake()
	{
		originalLocalPos = head.localPosition;

		character = Player.instance.GetComponent<FirstPersonCharacter>();
		characterMouseRotator = Player.instance.GetComponent<SimpleMouseRotator>();

		// The setting is a percentage, so 100 gives a scale of 1.0. The VR default of 0 turns bob
		// off in VR.
		maxTotalHeadBobAmount = 0.01f * Settings.GetFloatDefault("pollen_headbobamount", 100.0f);
		maxTotalHeadBobAmountVR = 0.01f * Settings.GetFloatDefault("pollen_headbobamountvr", 0f);

		currentSettings = earthGravitySettings;
	}

	void FixedUpdate()
	{
		if (character == null)
			return;

		if (character.grounded)
		{
			timeSinceGrounded = 0f;
			timeSinceInAir += Time.fixedDeltaTime;
		}
		else
		{
			timeSinceGrounded += Time.fixedDeltaTime;
			timeSinceInAir = 0f;
		}

		Vector3 vel = Vector3.zero;

		if (useActualVel)
		{
			vel = Player.instance.GetVelocity();
		}
		else
		{
			vel = Player.instance.GetWalkingVelocity() * 1.5f;
		}

		vel.y = 0f;

		// Damped spring. For example, with pos 0.1 and velocity 0, velocity becomes -0.079, then
		// -0.053 after damping, and position moves toward zero.
		springVelocity -= springPos * springElastic;

		springVelocity *= springDampen;

		springPos += springVelocity * Time.fixedDeltaTime;

		springPos = Mathf.Clamp(springPos, -0.3f, 0.3f);

		// Snaps the spring to rest so tiny oscillations do not run on forever.
		if(Mathf.Abs(springVelocity) < springVelocityThreshold && Mathf.Abs(springPos) < springPositionThreshold) {
			springVelocity = 0f;
			springPos = 0f;
		}

		// The screen camera uses one cap and any other camera mode uses the VR cap. A lowered cap
		// clamps the current amount right away.
		currentMaxTotalHeadBobAmount = (Player.instance.GetCameraMode () == Player.CameraMode.SCREEN_CAMERA) ? maxTotalHeadBobAmount : maxTotalHeadBobAmountVR;

		if (currentTotalHeadBobAmount > currentMaxTotalHeadBobAmount) {
			currentTotalHeadBobAmount = currentMaxTotalHeadBobAmount;
		}

		var horvel = new Vector3 (vel.x,0f,vel.z);

		float speed = horvel.magnitude;

		if(speed > 0f || landingForce > 0f)
		{
			// The ramp rate is twice the cap per second, so the amount goes from zero to full in
			// 0.5 s.
			currentTotalHeadBobAmount = Mathf.MoveTowards (currentTotalHeadBobAmount, currentMaxTotalHeadBobAmount, Time.fixedDeltaTime * (2.0f * currentMaxTotalHeadBobAmount));
		}
		else
		{
			currentTotalHeadBobAmount = Mathf.MoveTowards (currentTotalHeadBobAmount, 0f, Time.fixedDeltaTime * (2.0f * currentMaxTotalHeadBobAmount));
		}

		// For example, speed 4 with a lengthen factor of 0.3 gives 2.2. With an interval of 3, the
		// cycle advances about 0.61 per second.
		float strideLengthen = 1f + speed * currentSettings.bobStrideSpeedLengthen;

		headBobCycle += (speed / strideLengthen) * (Time.fixedDeltaTime / currentSettings.headBobInterval);

		float oldStepPhase = stepPhase;
		float oldStepPhaseDelta = stepPhaseDelta;

		stepPhase = Mathf.Sin(headBobCycle * Mathf.PI * 2);
		stepPhaseDelta = stepPhase - oldStepPhase;

		// True on the step where the sine passes its crest and stops rising.
		bool doStep = oldStepPhaseDelta > 0f && stepPhaseDelta <= 0f;

		if (doStep)
		{
				// A new random factor between 0.5 and 1 is picked each step. It scales only the
				// negative half of the sine, so the bob's depth varies from step to step.
				headBobRandomFactor = 0.5f + UnityEngine.Random.value * 0.5f;
		}

		float hSin = stepPhase;
		// Runs at half the step rate, so it completes one period over two steps. The sway
		// alternates sides, and its sign chooses the foot at the footstep call.
		float hCos = Mathf.Sin(headBobCycle * Mathf.PI + Mathf.PI / 2 );

		if( hSin < 0 ) {
			hSin *= headBobRandomFactor;
		}

		// Maps sine 1, 0 and -1 to 0, 0.25 and 1. The squaring makes the curve sharper near the
		// crest.
		hSin = 1 - ( hSin * .5f + .5f);
		hSin *= hSin;

		// Fades the bob to zero when nearly still or after more than 0.3 s off the ground. A full
		// fade takes about 0.56 s.
		if( vel.magnitude < 0.1f || timeSinceGrounded > 0.3f ) {
			headBobFade = Mathf.MoveTowards( headBobFade, 0.0f, Time.fixedDeltaTime *1.8f);
		} else {
			headBobFade = Mathf.MoveTowards( headBobFade, 1.0f, Time.fixedDeltaTime *1.8f);
		}

		float speedHeightFactor = 1f + speed * currentSettings.bobHeightSpeedMultiplier;

		// calculate what headbob does to position and angle:
		float xPos = -currentSettings.headBobSideMovement * hCos;
		float yPos = -landingForce * currentSettings.jumpLandMove + (hSin * currentSettings.headBobHeight * headBobFade * speedHeightFactor);
		float xTilt = -springPos * currentSettings.jumpLandTilt;
		float zTilt = hCos * currentSettings.headBobSwayAngle * headBobFade;

		head.localPosition = originalLocalPos + new Vector3(xPos, yPos, 0f) * currentTotalHeadBobAmount;
		head.localRotation = Quaternion.Euler(xTilt * currentTotalHeadBobAmount, 0f, zTilt * currentTotalHeadBobAmount);

		if(doStep && speed > 0.1f && !Player.instance.IsClimbingStairs() && !character.IsClimbingStairs() ) {
			// trigger a step sound when the headbob cycle reaches the bottom, but ignore if the player is in the air
			if (character.grounded || Physics.Raycast(new Ray(character.transform.position, Vector3.down), (character.GetPlayerCapsule().GetHeight() * 0.5f) + 0.15f, Player.GetNonPlayerLayerMask())) {
				Player.instance.PlayFootStepSoundForFoot(hCos > 0.0f, false, 1f);
			}
		}

		// Turning in place starts counting again whenever the player walks or leaves the ground.
		if (character.grounded) {
			if (speed > 0.1f) {
				anglesTurnedInPlace = 0.0f;
			}
		} else {
			anglesTurnedInPlace = 0.0f;
		}
	}

	void Update()
	{
		if( Player.instance.HasControls() && Player.instance.GetWalkingVelocity() == Vector3.zero ) {
			// One footstep plays for every 70 degrees of turning while standing still. The
			// remainder carries over.
			anglesTurnedInPlace += characterMouseRotator.GetTurnAngles();

			if( anglesTurnedInPlace > 70.0f ) {
				anglesTurnedInPlace -= 70.0f;
				Player.instance.PlayFootStepSound(false, 1f);
			}
		}
	}

	public void StopHeabob()
	{
		// The scale is zeroed before running one step at once, so the head is placed without the
		// accumulated bob.
		currentTotalHeadBobAmount = 0f;
		FixedUpdate ();
	}

	public void Land(float velY)
	{
		if (velY < -3f)
		{
			// Only falls faster than 3 count. For example, velY -5 gives 2, then 1 after halving
			// and clamping, while velY -4 gives 0.5.
			landingForce = -( velY - -3f );
			landingForce = Mathf.Clamp(landingForce * 0.5f, 0f, 1f);

			currentTotalHeadBobAmount = currentMaxTotalHeadBobAmount;

			// Restarts by name so a new landing replaces any decay still running.
			StopCoroutine ("LandAnimation");
			StartCoroutine ("LandAnimation");
		}
	}

	IEnumerator LandAnimation()
	{
		while (landingForce > 0f) {

			// Uses frame time, not fixed time. A force of 1 with a speed of 1 takes about one
			// second to clear.
			landingForce -= currentSettings.jumpBobSpeed * Time.deltaTime;
			yield return null;
		}

		landingForce = 0f;
	}

	public void SetGravityMode(Gravity.Mode mode)
	{
		// Modes other than these two leave the current settings in place.
		switch (mode)
		{
		case Gravity.Mode.TITAN:
			currentSettings = titanGravitySettings;
			break;
		case Gravity.Mode.EARTH:
			currentSettings = earthGravitySettings;
			break;
		}
	}

	public float GetInterval()
	{
		return currentSettings.headBobInterval;
	}

	[System.Serializable]
	public class FPHBSettings
	{
		public float headBobInterval = 3;
		public float headBobHeight = 0.5f;
		public float headBobSwayAngle = 0.5f;
		public float headBobSideMovement = 0.1f;
		public float bobHeightSpeedMultiplier = 0.3f;
		public float bobStrideSpeedLengthen = 0.3f;
		public float jumpLandMove = 0.5f;
		public float jumpLandTilt = 10f;
		public float jumpBobSpeed = 1f;
	}

}
