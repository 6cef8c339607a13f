/*
 * Turns player input into the rotation of a wheel-like transform. Each Interact call converts the
 * lagging mouse tail plus the Interact axes, or a tracked hand's offset, into a direction angle.
 * The change in that angle since the last frame is added to cumulativeAngle, which is then clamped
 * or wrapped and may fire triggers. Update eases smoothedAngle toward cumulativeAngle and poses
 * the target from the Euler angles captured in Start. Completion is derived from smoothedAngle for
 * saving, and loading feeds it back through SetValue.
 */
using UnityEngine;
using System.Collections.Generic;

public class WheelInteraction : NaturalInteraction, IPersistent {
	/// <summary>
	/// Target transform to rotate.
	/// </summary>
	public Transform targetTransform;
	/// <summary>
	/// Rotation angle.
	/// </summary>
	public Vector3 rotationEulerAngles;
	/// <summary>
	/// Unlimited wheel rotation .
	/// </summary>
	public bool unlimitedRotation;
	/// <summary>
	/// Turns on wrapping around 360 degree angles.
	/// </summary>
	public bool wrapAround = false;
	/// <summary>
	/// Minimum rotation angle.
	/// </summary>
	public float minAngle;
	/// <summary>
	/// Direction angle from the previous Interact, in degrees, possibly shifted by ±360 to unwrap;
	/// reset to 0 when an interaction starts.
	/// </summary>
	private float prevAngle;
	/// <summary>
	/// Maximum rotation angle.
	/// </summary>
	public float maxAngle = 360;
	/// <summary>
	/// How quickly value is changed.
	/// </summary>
	public float changeSpeed = 30.0f;
	/// <summary>
	/// How fast hand interact is.
	/// </summary>
	public float handSpeedMultiplier = 2;
	/// <summary>
	/// Target angle that input, inertia and SetValue write to; only this value is clamped to
	/// minAngle..maxAngle.
	/// </summary>
	protected float cumulativeAngle;
	/// <summary>
	/// Displayed angle, which trails cumulativeAngle by exponential easing in Update and is what
	/// completion and rotation use.
	/// </summary>
	protected float smoothedAngle;
	/// <summary>
	/// If set to true, wheel would rotate by inertia after player releases the wheel, according to friction setting.
	/// </summary>
	public bool useVelocity = false;
	/// <summary>
	/// Deceleration in degrees per second squared, applied to velocity after release.
	/// </summary>
	public float friction = 100;
	/// <summary>
	/// Angular speed in degrees per second, used only when useVelocity is set.
	/// </summary>
	private float velocity;
	private Vector3 origEulerAngles;
	/// <summary>
	/// Negates both mouse-only and directional input; invertHandUse negates only while a hand
	/// drives the wheel.
	/// </summary>
	public bool invert;

	/// <summary>
	/// Geting current wheel inertia speed. Useful for sound, etc effects.
	/// </summary>
	/// <returns>Speed value</returns>
	public float GetVelocity() {
		return velocity;
	}

	/// <summary>
	/// Forcibly sets the velocity.
	/// </summary>
	/// <param name="v">New velocity.</param>
	public void SetVelocity(float v) {
		velocity = v;
	}

	public bool invertHandUse;
	/// <summary>
	/// Sum of mouse deltas; mouseTail follows it with spring-like motion, and mouseTailVel is added
	/// to the Interact axes in UpdateAngle.
	/// </summary>
	private Vector2 cumulativeMousePos = Vector2.zero;
	/// <summary>
	/// Slack distance the tail may lag before it is pulled toward cumulativeMousePos.
	/// </summary>
	private const float MOUSE_TAIL_DISTANCE = 2.5f;
	private const float MOUSE_TAIL_MAX_SPEED = 150;
	private Vector2 mouseTail = Vector2.zero;
	private Vector2 mouseTailVel = Vector2.zero;
	/// <summary>
	/// Degrees added per unit of scaled mouse axis in mouse-only mode.
	/// </summary>
	public float mouseOnlychangeSpeed = 3;
	public bool useOnlyMouseX;
	public bool useOnlyMouseY;

    private string saveId;

    #region IPersistent implementation
    
    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {
        var dict = new Dictionary<string, string>();

        SaveManager.SavePersistentFloat(GetCompletionPercentage(), "CompletionPercentage", ref dict);

        return dict;
    }

    public void Load(Dictionary<string, string> data) {
        float newCompletion = SaveManager.LoadPersistentFloat("CompletionPercentage", ref data);
        // For a Minimum trigger the stored completion counts down from maxAngle, so it is flipped
        // back to a fraction from minAngle. Example: min 0, max 360, smoothed 90 saves
        // (360-90)/360 = 0.75; on load 1-0.75 = 0.25, and SetValue gives 90.
        if(trigger == Trigger.Minimum) {
            newCompletion = 1 - newCompletion;
        }

        SetValue(newCompletion);
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public void InitPersistent() {
        // Prefixes the object-derived ID so it is distinct from other persistent types' IDs.
        saveId = "wheelinteraction_" + SaveManager.CreateIDForStaticGameObject(gameObject);

        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    #endregion

    public override void Awake() {
        base.Awake();
    }

    protected override void Start () {
		base.Start ();
		if(targetTransform != null) {
			origEulerAngles = targetTransform.localEulerAngles;
		}
		else {
			origEulerAngles = transform.localEulerAngles;
		}
	}

    protected override void OnDestroy() {
        base.OnDestroy();
        SaveManager.RemovePersistentObject(this);
    }

    public override bool StartInteraction(Hand interactHand = null) {
        base.StartInteraction(interactHand);

        // Camera look is disabled while turning and restored in StopInteraction.
        SetPlayerCameraMovement(false);

        // Clears the previous session's tail motion and reference angle.
        cumulativeMousePos = Vector2.zero;
        mouseTail = Vector2.zero;
        mouseTailVel = Vector2.zero;
        prevAngle = 0;
        return true;
    }

    public override void Interact() {
        base.Interact();
        UpdateAngle();
    }
    
    public override void StopInteraction() {
        base.StopInteraction();
        SetPlayerCameraMovement(true);
    }

    public override float GetCompletionPercentage() {
        // A zero range would divide by zero, so it reports 0.
        if(maxAngle - minAngle == 0) {
            return 0;
        }

        float cumVal = 0;
        float maxAngVal = maxAngle - minAngle;

        // Example: min 0, max 180, smoothed 45: Maximum gives 45/180 = 0.25, and Minimum gives
        // 135/180 = 0.75.
        switch (trigger) {
            case Trigger.Maximum: {
                    cumVal = smoothedAngle - minAngle;
                }
                break;
            case Trigger.Minimum: {
                    cumVal = maxAngle - smoothedAngle;
                }
                break;
            default: {
                    cumVal = smoothedAngle - minAngle;
                }
                break;
        }

        return Mathf.Clamp01(cumVal / maxAngVal);
    }

    public void CopyState(WheelInteraction other, float angleOffset = 0) {
        cumulativeAngle = other.cumulativeAngle + angleOffset;
        smoothedAngle = other.smoothedAngle + angleOffset;
        prevSmoothedAngle = other.prevSmoothedAngle + angleOffset;

        // Only cumulativeAngle is clamped here; the copied smoothed values are then eased toward
        // it by Update.
        ClampAndCheckTriggers();
    }

    private void UpdateMouseOnly() {
        // If both flags are set, X takes precedence; this runs on every Interact alongside the
        // directional input.
        if(useOnlyMouseX) {
            float value = Input.GetAxis("Mouse X") * Player.instance.mouseXmultiplier;
            UpdateMouseAxis(value);
        }
        else if(useOnlyMouseY) {
            float value = Input.GetAxis("Mouse Y") * Player.instance.mouseYmultiplier;
            UpdateMouseAxis(value);
        }
    }

    private void UpdateMouseAxis(float value) {
        if(invert) {
            value *= -1;
        }
        cumulativeAngle += value * mouseOnlychangeSpeed;

        ClampAndCheckTriggers();
    }

    public bool isHorizontal;

    private void UpdateAngle() {
        if(stopped) {
            return;
        }
        
        // The tail's velocity acts as a virtual stick, so circular mouse motion sweeps the
        // direction angle.
        float axisX = mouseTailVel.x + cInput.GetAxis("Interact X");
        float axisY = mouseTailVel.y + cInput.GetAxis("Interact Y");

        UpdateMouseOnly();

        float speedMultiplier = 1;
        // A hand replaces the stick axes with signed offsets of the hand from the wheel's current
        // position; transform.parent must exist.
        if(hand != null) {
            startInteractionPos = transform.position;

            speedMultiplier = handSpeedMultiplier;
            // A component is zero where rotationEulerAngles is 1, so the rotation axis itself is
            // skipped. For (0,0,1), x and y offsets drive axisX and axisY.
            var nonZeroAngles = Vector3.one - rotationEulerAngles;

            axisX = axisY = 0;
            if(!Mathf.Approximately(0, nonZeroAngles.x)) {
                var vLocal = transform.parent.TransformVector(Vector3.right);
				var distancePos = Mathf.Abs(startInteractionPos.x - hand.transform.position.x);
				var dot = Vector3.Dot(vLocal, (hand.transform.position - startInteractionPos));
				// Magnitude is the world-space distance on that axis, and the sign comes from the
				// side of the parent's axis the hand is on.
				axisX = distancePos * (dot > 0 ? 1 : -1);

                Debug.DrawLine(startInteractionPos, startInteractionPos + vLocal, Color.red);
            }
            if(!Mathf.Approximately(0, nonZeroAngles.y)) {
                var vLocal = transform.parent.TransformVector(Vector3.up);
                var distancePos = Mathf.Abs(startInteractionPos.y - hand.transform.position.y);
				var dot = Vector3.Dot(vLocal, (hand.transform.position - startInteractionPos));
				axisY = distancePos * (dot > 0 ? 1 : -1);
                Debug.DrawLine(startInteractionPos, startInteractionPos + vLocal, Color.green);
            }
            // The forward offset fills whichever of axisX or axisY is still zero.
            if(!Mathf.Approximately(0, nonZeroAngles.z)) {
                if(Mathf.Approximately(0, axisX)) {
                    var vLocal = transform.parent.TransformVector(Vector3.forward);
					var distancePos = Mathf.Abs(startInteractionPos.z - hand.transform.position.z);
					var dot = Vector3.Dot(vLocal, (hand.transform.position - startInteractionPos));
					axisX = distancePos * (dot > 0 ? 1 : -1);
                    Debug.DrawLine(startInteractionPos, startInteractionPos + vLocal, Color.blue);
                }
                if(Mathf.Approximately(0, axisY)) {
                    var vLocal = transform.parent.TransformVector(Vector3.forward);
					var distancePos = Mathf.Abs(startInteractionPos.z - hand.transform.position.z);
					var dot = Vector3.Dot(vLocal, (hand.transform.position - startInteractionPos));
					axisY = distancePos * (dot > 0 ? 1 : -1);
                    Debug.DrawLine(startInteractionPos, startInteractionPos + vLocal, Color.blue);
                }
				
            }
        }

        // Zero input leaves the angle and prevAngle untouched.
        if(axisX != 0 || axisY != 0) {
            Vector2 nAxies;
            nAxies = new Vector2(axisX, axisY).normalized;

            // Measured clockwise from up: Vector2.Angle gives 0–180, and a leftward direction
            // (negative x, so positive cross z) maps to 180–360. Example: (-1,0) gives 90, which
            // becomes 270.
            float inputAngle = Vector2.Angle(Vector2.up, nAxies);
            Vector3 c = Vector3.Cross(Vector2.up, nAxies);
            if(c.z > 0) {
                inputAngle = 360 - inputAngle;
            }

            // Unwraps across 0/360: prev 350 and input 10 become prev -10, so the step is +20
            // rather than -340.
            if(prevAngle - inputAngle > 180) {
                prevAngle -= 360;
            }
            else if(prevAngle - inputAngle < -180) {
                prevAngle += 360;
            }

            float difference = 0;

            if(invert || (hand != null && invertHandUse)) {
                // Example: a 20° step with deltaTime 0.02, changeSpeed 30 and multiplier 1 adds
                // 12° (sign flipped when inverted).
                difference = -(inputAngle - prevAngle) * Time.deltaTime * changeSpeed * speedMultiplier;
            }
            else {
                difference = (inputAngle - prevAngle) * Time.deltaTime * changeSpeed * speedMultiplier;
            }

            cumulativeAngle += difference;

            ClampAndCheckTriggers();

            prevAngle = inputAngle;
        }
    }

    private void ClampAndCheckTriggers() {
		// Clamp angles and fire Trigger.Minimum or Trigger.Maximum if angles were exceeded
        if(unlimitedRotation == false) {
            if(cumulativeAngle < minAngle) {
                cumulativeAngle = minAngle;
                if(trigger == Trigger.MinAndMax || trigger == Trigger.Minimum) {
                    FireTrigger(Trigger.Minimum);
                }
            }
            else if(cumulativeAngle > maxAngle) {
                cumulativeAngle = maxAngle;
                if(trigger == Trigger.MinAndMax || trigger == Trigger.Maximum) {
                    FireTrigger(Trigger.Maximum);
                }
            }
        }
        else if(wrapAround) {
            // All three angles shift together, so smoothing does not spin the wheel back a full
            // turn; at most 360 is removed or added per call.
            if(cumulativeAngle > 360) {
                cumulativeAngle -= 360;
                smoothedAngle -= 360;
                prevSmoothedAngle -= 360;
            }

            if(cumulativeAngle < 0) {
                cumulativeAngle += 360;
                smoothedAngle += 360;
                prevSmoothedAngle += 360;
            }
        }

		// Fire Trigger.Always
        if(trigger == Trigger.Always) {
            FireTrigger(Trigger.Always);
        }
    }

    /// <summary>
    /// Sets current wheel value. Rotates wheel.
    /// </summary>
    /// <param name="value">New value</param>
    public void SetValue(float value) {
        // Maps a 0..1 fraction onto minAngle..maxAngle (0.5 of 0..360 gives 180). The smoothed
        // values shift by the same delta, so the wheel jumps without easing, and no trigger fires.
        value = Mathf.Clamp01(value);

        var previousAngle = cumulativeAngle;
        cumulativeAngle = minAngle + value * (maxAngle - minAngle);
        var angleDifference = cumulativeAngle - previousAngle;

        smoothedAngle += angleDifference;
        prevSmoothedAngle += angleDifference;
    }
    
    /// <summary>
    /// smoothedAngle before the latest easing step, for GetAngleChange.
    /// </summary>
    float prevSmoothedAngle;

    protected override void Update() {
        base.Update();

        // The tail simulation runs only in directional mode.
        if(IsInteracting() && !useOnlyMouseX && !useOnlyMouseY) {
            var mouseDelta = new Vector2(Input.GetAxis("Mouse X") * Player.instance.mouseXmultiplier, Input.GetAxis("Mouse Y") * Player.instance.mouseYmultiplier);

            if(mouseDelta.sqrMagnitude == 0) {
                // With the mouse still, position, tail and tail velocity all decay toward zero at
                // 300 units per second.
                cumulativeMousePos = Vector2.MoveTowards(cumulativeMousePos, Vector2.zero, Time.deltaTime * MOUSE_TAIL_MAX_SPEED * 2);
                mouseTail = Vector2.MoveTowards(mouseTail, cumulativeMousePos, Time.deltaTime * MOUSE_TAIL_MAX_SPEED * 2);
                mouseTailVel = Vector2.MoveTowards(mouseTailVel, Vector2.zero, Time.deltaTime * MOUSE_TAIL_MAX_SPEED * 2);
            }
            else {
                cumulativeMousePos += mouseDelta;

                var offset = cumulativeMousePos - mouseTail;
                // Beyond the slack, the tail accelerates by excess distance × 210 per second,
                // capped at 150.
                if(offset.sqrMagnitude > MOUSE_TAIL_DISTANCE * MOUSE_TAIL_DISTANCE) {
                    mouseTailVel += offset.normalized * (offset.magnitude - MOUSE_TAIL_DISTANCE) * 210 * Time.deltaTime;
                    if(mouseTailVel.magnitude > MOUSE_TAIL_MAX_SPEED) {
                        mouseTailVel = mouseTailVel.normalized * MOUSE_TAIL_MAX_SPEED;
                    }
                }
                else {
                    mouseTailVel = Vector2.MoveTowards(mouseTailVel, Vector2.zero, Time.deltaTime * MOUSE_TAIL_MAX_SPEED * 2);
                }

                mouseTail += mouseTailVel * Time.deltaTime;
            }
        }

        if(useVelocity) {
            if(IsInteracting()) {
                // While held, velocity follows the per-second angle change, limited to 800°/s², so
                // releasing keeps the momentum.
                velocity = Mathf.MoveTowards(velocity, GetAngleChange() / Time.deltaTime, 800 * Time.deltaTime);
            }
            else if(velocity != 0) {
                // After release, velocity decays by friction and keeps turning the wheel through
                // the normal clamp and trigger path.
                velocity = Mathf.MoveTowards(velocity, 0, friction * Time.deltaTime);
                cumulativeAngle += velocity * Time.deltaTime;

                ClampAndCheckTriggers();
            }
        }

        prevSmoothedAngle = smoothedAngle;
        // With deltaTime 0.02 and smoothingSpeed 5, each frame closes 10% of the gap to
        // cumulativeAngle.
        smoothedAngle = Mathf.Lerp(smoothedAngle, cumulativeAngle, Mathf.Clamp01(Time.deltaTime * smoothingSpeed));

        float finalAngle = smoothedAngle;

        // Each Euler component is its original value plus that axis weight times the smoothed
        // angle.
        Quaternion newRot = Quaternion.Euler(origEulerAngles.x + rotationEulerAngles.x * finalAngle, origEulerAngles.y + rotationEulerAngles.y * finalAngle, origEulerAngles.z + rotationEulerAngles.z * finalAngle);
        if(targetTransform == null) {
            transform.localRotation = newRot;
        }
        else {
            targetTransform.localRotation = newRot;
        }
    }

    public float smoothingSpeed = 5;

    /// <summary>
    /// Gets the angle change during the previous frame.
    /// </summary>
    /// <returns>Angle change (in degrees)</returns>
    public float GetAngleChange() {
        // Based on smoothed values, so the change lags input and keeps shrinking while the easing
        // settles.
        return smoothedAngle - prevSmoothedAngle;
    }
}
