/*
 * Base behaviour for objects the player works on over several frames: StartInteraction records the
 * hand and the starting completion, Interact is called while held, and StopInteraction clears that
 * state. It can also turn the screen camera toward lookAtTransform, with a head-bob coroutine. At
 * configured moments FireTrigger sends SendMessage calls to listed objects and then invokes a
 * callback. Subclasses and the collision handlers share the stopped and interacting flags to
 * decide whether a stop is still needed.
 */
using UnityEngine;
using System.Collections;

public class NaturalInteraction : PlayerInteraction {

    public Trigger trigger = Trigger.Never;
    public TriggerMessage[] triggerMessages;
	
	public bool disableWhenOutsideCollider = false;
	public bool disableWhenDone = false;
	public bool disableWhenHitCollider = false;
    protected bool smoothCameraDisable = false;
	public TriggerCallback triggerCallback;
	public CommonLightState[] lightStates;

	/// <summary>
	/// StopInteraction sets this before it fires triggers, so the stop check inside FireTrigger
	/// does not run StopInteraction a second time.
	/// </summary>
	protected bool stopped = false;

    public string beginInteractionSound;

    private bool interacting = false;

	[HideInInspector] public Hand hand;
	[HideInInspector] public Vector3 startInteractionPos;

    //camera stuff:
	public Transform lookAtTransform;
    public float lookAtTransformRange = 0.0025f;
	private Quaternion originalCameraRotation;
	private Vector3 lookDirection;
	private Quaternion targetRotation;
	private float interactionCameraLerp;
	private const float interactionCameraLerpSpeed = 3.5f;
    /// <summary>
    /// Completion at start; Interact turns the camera only after completion moves more than
    /// lookAtTransformRange away from it. The base GetCompletionPercentage returns 0, and 0 never
    /// leaves the 0.0025 band, so the camera never turns unless a subclass overrides it.
    /// </summary>
    private float interactionStartCompletion;
	private float bob = 0;

    public void SetSmoothCameraDisable(bool isDisabled) {
        smoothCameraDisable = isDisabled;
    }

	public bool IsInteracting() {
		return interacting;
	}

    //override this if for whatever reason you're not using the mouse to control the interaction
    public virtual bool StartInteraction(Hand interactHand = null) {

        // A second start while already interacting is refused with false and changes nothing.
        if (interacting) {

            return false;

        }

        if (interactHand == null) {

            Debug.Log("Start interaction: No hand");

        } else {

            Debug.Log("Start interaction: " + interactHand.name);

        }

        if(trigger == Trigger.StartInteraction) {
            FireTrigger(Trigger.StartInteraction);
        }

        if(lookAtTransform != null && Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
            lookDirection = lookAtTransform.position - Player.instance.GetActiveCamera().transform.position;
            targetRotation = Quaternion.LookRotation(lookDirection);
            originalCameraRotation = Player.instance.GetActiveCamera().transform.rotation;
            interactionCameraLerp = 0;
            // Started by name so that StopInteraction can end it with StopCoroutine using the same
            // string.
            StartCoroutine("AnimateInteractionTargerHeadBob", 0.01f);
        }

        hand = interactHand;
        if (hand != null) {
            startInteractionPos = hand.transform.position;
        }

        interactionStartCompletion = GetCompletionPercentage();

		smoothCameraDisable = false;

		stopped = false;

        interacting = true;

		if (beginInteractionSound != null && beginInteractionSound.Length > 0) {
			Sound.PlaySound(beginInteractionSound, this.gameObject);
		}

		return true;

	}

	public virtual void Interact() {
        
        if(GetCompletionPercentage() > interactionStartCompletion + lookAtTransformRange || GetCompletionPercentage() < interactionStartCompletion - lookAtTransformRange) {

            if(lookAtTransform != null && Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {

                SlerpCameraRotation(interactionCameraLerpSpeed);

            }
        }

		// Grows by 10 per second of holding.
		highlightPower += 10f * Time.deltaTime;

	}

	public virtual void StopInteraction() {

		hand = null;

		stopped = true;

        interacting = false;

        // StopAndMax also fires here, but receivers are given the StopInteraction type.
        if (trigger == Trigger.StopInteraction || trigger == Trigger.StopAndMax) {
            FireTrigger(Trigger.StopInteraction);
        }

        StopCoroutine("AnimateInteractionTargerHeadBob");

    }

    private void SlerpCameraRotation(float amount) {
        
        // Eases toward 1 by a fraction of the remaining gap each frame: with 0.02 s frames and
        // speed 3.5 it goes 0, 0.07, then 0.1351.
        interactionCameraLerp += (1 - interactionCameraLerp) * amount * Time.deltaTime;
        interactionCameraLerp = Mathf.Clamp01(interactionCameraLerp);
        Player.instance.bodyRotator.SetLookDir(lookDirection);
        Player.instance.headRotator.SetLookDir(lookDirection);
        // Subtracting bob pulls the camera back toward its original rotation; Quaternion.Lerp
        // clamps the resulting t to 0..1.
        Player.instance.GetActiveCamera().transform.rotation = Quaternion.Lerp(originalCameraRotation, targetRotation, interactionCameraLerp - bob);
    }

    private void InteractionTargetHeadBob(float force) {

        force *= FirstPersonHeadBob.maxTotalHeadBobAmount;

        // One minus sine keeps bob between 0 and twice the scaled force.
        bob = force - Mathf.Sin(Time.time) * (force);

        Player.instance.GetActiveCamera().transform.rotation = Quaternion.Lerp(originalCameraRotation, targetRotation, interactionCameraLerp - bob);
    }

    private System.Collections.IEnumerator AnimateInteractionTargerHeadBob(float force) {

        // Runs once per frame until StopInteraction stops it.
        while(true) {

            InteractionTargetHeadBob(force);
            yield return null;

        }

    }

    public virtual float GetCompletionPercentage() {
		return 0;
	}

	public bool DisableWhenOutsideCollider() {
		return disableWhenOutsideCollider;
	}

    protected void SetPlayerCameraMovement(bool enabled) {

        // Defers the change until the Interact button is no longer held.
        if(smoothCameraDisable) {

            StartCoroutine(EnableAfterNoInteract(enabled));

        } else {

            EnableCameraMovement(enabled);

        }

    }

    public void SetLightStates(CommonLightState.LightState state) {

		if (lightStates == null)
			return;
		
		foreach (CommonLightState lightState in lightStates) {
			lightState.SetState(state);
		}

	}

    protected void FireTrigger(Trigger baseTriggerType) {

		// Finishing disables selection, makes later camera changes wait for button release, and
		// stops the interaction unless it is already stopped.
		if (disableWhenDone) {
			selectable = false;
            smoothCameraDisable = true;
			if (!stopped) {
				StopInteraction();
			}
		}

        if(triggerMessages != null) {

            foreach(TriggerMessage t in triggerMessages) {

                if(t == null) {

                    Debug.LogError("null TriggerMessage in NaturalInteraction. NaturalInteraction=" + this);

                } else {

                    if(t.go == null) {

                        Debug.LogError("null TriggerMessage target object. NaturalInteraction=" + this);

                    } else {

                        // Only one argument is sent, chosen in this order: completion, then
                        // trigger type, then this component, otherwise none. DontRequireReceiver
                        // means a target without the method is skipped without an error.
                        if(t.passCompletionPercentage) {

                            t.go.SendMessage(t.message, GetCompletionPercentage(), SendMessageOptions.DontRequireReceiver);

                        } else if(t.passTrigger) {

                            t.go.SendMessage(t.message, baseTriggerType, SendMessageOptions.DontRequireReceiver);

                        } else if(t.passComponent) {

                            t.go.SendMessage(t.message, this, SendMessageOptions.DontRequireReceiver);
                        
                        } else {
                            t.go.SendMessage(t.message, SendMessageOptions.DontRequireReceiver);
                        }

                    }

                }

            }

        }

        // The callback runs after all messages and receives this component.
        if(triggerCallback != null) {
			triggerCallback(this);
		}

    }

    private System.Collections.IEnumerator EnableAfterNoInteract(bool enable) {

        while(cInput.GetButton("Interact")) {
            yield return null;
        }

        EnableCameraMovement(enable);

    }

    private void EnableCameraMovement(bool enabled) {

        Player.instance.SetMouseLook(enabled);

    }
	
	public void OnCollisionEnter(Collision collision) {
		if(disableWhenHitCollider && !stopped) {
			StopInteraction();
			if(collision.collider.attachedRigidbody != null) {
				// Replaces the other body's velocity with 0.1 units per second along the reverse
				// of the first contact normal.
				collision.collider.attachedRigidbody.velocity = 0.1f * -collision.contacts[0].normal;
			}
		}
	}

	public void OnCollisionStay(Collision collision) {
		if(disableWhenHitCollider && !stopped) {
			// Also covers a contact that already existed when the interaction began.
			StopInteraction();
		}
	}

	public bool IsStopped() {
		return stopped;
	}

    [System.Serializable]
    public class TriggerMessage {
        public GameObject go;
        public string message;
		public bool passCompletionPercentage = false;
        public bool passTrigger = false;
        public bool passComponent = false;
    }

	/// <summary>
	/// This class tests only StartInteraction, StopInteraction and StopAndMax.
	/// </summary>
	public enum Trigger {
		Never,
		Always,
		Minimum,
		Maximum,
		MinAndMax,
        StopInteraction,
        StopAndMax,
        StartInteraction
	}

	public delegate void TriggerCallback(NaturalInteraction c);

}
