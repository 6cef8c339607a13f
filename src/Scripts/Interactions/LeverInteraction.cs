/*
 * Rotates a target transform as the player drags, keeping the lever angle in cumulativeValue
 * between minAngle and maxAngle. Start, which SetCompletion also calls if needed, records the
 * resting rotation and the hand direction, applies initialAngle, and marks the lever initialized.
 * Each Interact calls UpdateAngle. It reads either hand movement or the mouse and "Interact" axes,
 * clamps the angle, rotates targetTransform, and fires the configured trigger at either limit.
 */
using UnityEngine;
/// <summary>
/// Lever interaction
/// </summary>
public class LeverInteraction : NaturalInteraction {
	
	/// <summary>
	/// Lever direction.
	/// </summary>
	public enum LeverDirection {
		Horizontal,
		Vertical,
		HorizontalAndVertical,
	}
	
	/// <summary>
	/// If lever is being pushed, this direction will cause the lever to move
	/// </summary>
	public LeverDirection leverDirection;
	public bool invertXInput, invertYInput;
	
	public float maxAngle = 90.0f;
	public float speed = 3.0f;
	public Transform targetTransform;
	/// <summary>
	/// Per-axis scale for the angle: (0,1,0) with an angle of 45 rotates 45 degrees about local Y.
	/// </summary>
	public Vector3 rotationEulerAngles;
	public bool applyOriginalRotation;
	public float minAngle;
	public float initialAngle = 0;
	private Vector3 origEulerAngles;
	private float cumulativeValue;
	private float startInteractionValue;

	/// <summary>
	/// Initiates lever cumulative value on Start.
	/// </summary>
	protected override void Start () {
		if(isInited) {
			return;
		}

		base.Start();
		
		if(Application.isPlaying && targetTransform == null) {
		    targetTransform = transform;
        }
		
		if(targetTransform) {
		    origEulerAngles = targetTransform.localEulerAngles;
        }

		if(Application.isPlaying) {
		    // otL and ttL fix, at start, the world direction of handRotationVector that hand
		    // movement is measured against.
		    otL = transform.position;
		    ttL = transform.TransformPoint(handRotationVector);
            Debug.DrawLine(otL, ttL, Color.blue, 1000000);
        }
        
        initialAngle = Mathf.Clamp(initialAngle, minAngle, maxAngle);
	    cumulativeValue = initialAngle;
        UpdateAngle();

	    isInited = true;
	}
	
    public void SetCompletion(float angle) {
        if (!isInited) {
            Start();
        }

        cumulativeValue = Mathf.Clamp(angle, minAngle, maxAngle);
        UpdateAngle();
    }
    
    bool isInited = false;

    Vector3 otL, ttL;

    public Vector3 handRotationVector;

    public override bool StartInteraction(Hand interactHand = null) {
        base.StartInteraction(interactHand);
				
        // Hand drags are measured from the angle held when the grab started.
        startInteractionValue = cumulativeValue;
		
		SetPlayerCameraMovement(false);

		return true;
	}
	
	public override void Interact () {
        base.Interact();
        UpdateAngle();
	}
	
	public override void StopInteraction () {
		base.StopInteraction();
		SetPlayerCameraMovement(true);
	}
	
	public override float GetCompletionPercentage() {

	    // Maps the angle to 0..1: 45 between 0 and 90 gives 0.5.
	    return (cumulativeValue - minAngle) / (maxAngle- minAngle);
	}
	
	private void UpdateAngle() {
		// stopped comes from the base class and freezes the lever.
		if(stopped) {
			return;
		}
		
		float pullValue = 0;

        if (hand != null) {
            Vector3 localVector = ttL - otL;
			
			Debug.DrawLine(otL, ttL, Color.blue);

			Debug.DrawLine(startInteractionPos, hand.transform.position, Color.cyan);
			Debug.DrawLine(hand.transform.position, hand.transform.position + localVector, Color.green);

			// The hand's distance from the grab point, times 100 and speed, becomes the angle
			// offset. Its sign depends on whether the hand moved along handRotationVector: 0.05
			// units with speed 3 gives 15 degrees.
			float distancePos = Vector3.Distance(startInteractionPos, hand.transform.position);
			distancePos *= 100 * speed;
			float dot = Vector3.Dot(localVector, (hand.transform.position - startInteractionPos));
			float movement = startInteractionValue + distancePos * (dot > 0 ? 1 : -1);

			Debug.Log("Dist: " + distancePos + " Movement: " + movement + ", CumVal: " + cumulativeValue);
			cumulativeValue = movement;
        }
		else {
            float inputX = 0, inputY = 0;
            if (Application.isPlaying) {
                inputX = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2;
                // Mouse Y is negated here, before invertYInput is applied.
                inputY = -(Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2);
            }

            
            if(invertXInput) {
                inputX *= -1;
            }
            if(invertYInput) {
                inputY *= -1;
            }
                		
    		
    		if(leverDirection == LeverDirection.Horizontal) {
    			pullValue = inputX;
    		}
    		else if(leverDirection == LeverDirection.Vertical) {
    			pullValue = inputY;
    		}
    		else if(leverDirection == LeverDirection.HorizontalAndVertical) {
    			pullValue = inputX + inputY;
    		}
		
    		// Axis input adds up each update: a pullValue of 0.5 with speed 3 adds 1.5 degrees.
    		cumulativeValue += pullValue * speed;
        }
        cumulativeValue = Mathf.Clamp(cumulativeValue, minAngle, maxAngle);


		// After the clamp, this lerp returns cumulativeValue itself.
		float moveToAngle = Mathf.Lerp(minAngle, maxAngle, (cumulativeValue - minAngle) / ( maxAngle- minAngle));
		
		Quaternion newRot = Quaternion.Euler(rotationEulerAngles.x * moveToAngle, rotationEulerAngles.y * moveToAngle, rotationEulerAngles.z * moveToAngle);
		// Adds the resting Euler angles so the lever turns from its scene pose instead of from
		// zero.
		if(applyOriginalRotation) {
			newRot = Quaternion.Euler(origEulerAngles.x + rotationEulerAngles.x * moveToAngle, origEulerAngles.y + rotationEulerAngles.y * moveToAngle, origEulerAngles.z + rotationEulerAngles.z * moveToAngle);
		}
		
		if(targetTransform) {
			targetTransform.localRotation = newRot;
		}
		
		// Because of the clamp, these branches run only when the lever sits exactly at a limit.
		// FireTrigger is called again on each update while it stays there.
		if(moveToAngle <= minAngle)
		{
			moveToAngle = minAngle;
			if(trigger == Trigger.MinAndMax || trigger == Trigger.Minimum) {
				FireTrigger(Trigger.Minimum);
			}
		}
		else if(moveToAngle >= maxAngle)
		{
			moveToAngle = maxAngle;
			if(trigger == Trigger.MinAndMax || trigger == Trigger.Maximum) {
				FireTrigger(Trigger.Maximum);
			}
		}
	}
}
