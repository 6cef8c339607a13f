/*
 * Pushes a Rigidbody while an interaction is held, and saves its pose between sessions. With a
 * tracked hand the body is pulled by the hand's offset from the grab point. Otherwise mouse and
 * "Interact" axes push it along forceDirection and can twist it by torqueForce. InitPersistent
 * caches rb, builds the save ID and registers with SaveManager, so it must run before Interact.
 * OnDisable and OnEnable swap the local rotation between the live pose, which is kept in
 * startRotation, and the pose captured at init.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
public class PhysicsForceInteraction : NaturalInteraction, IPersistent {
	/// <summary>
	/// Force direction.
	/// </summary>
	public Vector3 forceDirection = Vector3.forward;
	/// <summary>
	/// Torque force.
	/// </summary>
	public Vector3 torqueForce = Vector3.zero;
	/// <summary>
	/// Force multiplier.
	/// </summary>
	public float forceMultiplier = 1.0f;
	/// <summary>
	/// Whether direction is in local or world coordinates.
	/// </summary>
	public bool directionIsLocal = true;

	/// <summary>
	/// When set, InitPersistent moves the center of mass to the local origin, so forces act about
	/// the transform pivot.
	/// </summary>
	public bool setRigidbodyCenterToPivot;
	public bool invertYInput = true;
	public Vector3 startRotation = Vector3.zero;
	public bool invertXInput;
	
	/// <summary>
	/// Local Euler angles captured in InitPersistent before startRotation is applied; OnDisable
	/// puts them back.
	/// </summary>
	private Vector3 originalStartRotation;

    private string saveId;

    #region IPersistent implementation

    private Rigidbody rb;

    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {
        var dict = new Dictionary<string, string>();

        SaveManager.SavePersistentVector3(transform.position, "Position", ref dict);
        SaveManager.SavePersistentQuaternion(transform.rotation, "Rotation", ref dict);
        SaveManager.SavePersistentVector3(startRotation, "StartRotation", ref dict);

        return dict;
    }

    public void Load(Dictionary<string, string> data) {
        if(rb == null) {
            rb = GetComponent<Rigidbody>();
        }
        // The body is kinematic while the transform is moved, so physics does not act on the
        // teleport. Its velocities are then cleared so it starts the loaded pose at rest.
        var wasKinematic = rb.isKinematic;
        rb.isKinematic = true;
        transform.position = SaveManager.LoadPersistentVector3("Position", ref data);
        transform.rotation = SaveManager.LoadPersistentQuaternion("Rotation", ref data);
        startRotation = SaveManager.LoadPersistentVector3("StartRotation", ref data);
        rb.isKinematic = wasKinematic;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public void InitPersistent() {
        // Normalized so that forceMultiplier alone sets the push strength in Interact.
        forceDirection.Normalize();
        rb = GetComponent<Rigidbody>();
        if(setRigidbodyCenterToPivot) {
            GetComponent<Rigidbody>().centerOfMass = Vector3.zero;
        }

        // The ID comes from a hash of the hierarchy path, so it stays the same while the object
        // keeps its place in the scene.
        saveId = "physics_force_interaction_" + Utils.GetFullPathToObject(gameObject, ".").GetStableHashCode();

        originalStartRotation = transform.localEulerAngles;
        // A zero vector means no saved rotation, and the scene pose is kept.
        if(startRotation != Vector3.zero) {
            transform.localEulerAngles = startRotation;
        }

        Singleton<SaveManager>.instance.AddPersistentObject(this);

    }

    #endregion

    public override void Awake() {
        base.Awake();
    }

    private void OnDisable() {
        if(Application.isPlaying) {
            // The live pose goes into startRotation for OnEnable and saving, while the transform
            // reverts to its init-time rotation.
            startRotation = transform.localEulerAngles;
            transform.localEulerAngles = originalStartRotation;
        }
    }

    private void OnEnable() {
        if(Application.isPlaying && startRotation != Vector3.zero) {
            transform.localEulerAngles = startRotation;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        SaveManager.RemovePersistentObject(this);
    }

    public override bool StartInteraction(Hand interactHand = null) {
        base.StartInteraction(interactHand);
        Singleton<Vibration>.instance.Vibrate(0.0f, 0.1f, 0.1f, 0);
        SetPlayerCameraMovement(false);

        return true;
    }
    
    public override void Interact() {
        base.Interact();

        if(hand != null) {
            // A 0.1 unit hand offset with forceMultiplier 1 gives a force of 2, applied at the
            // hand's position so the body can also turn.
            var distancePos = hand.transform.position - startInteractionPos;

            var localPosFrc = (distancePos * 20) * forceMultiplier;

            rb.AddForceAtPosition(localPosFrc, hand.transform.position);
        }
        else {
            // Both axes feed one scalar. For example, Mouse X 0.3 and Mouse Y 0.2 with the default
            // Y inversion give 0.3 - 0.2 = 0.1 along the direction.
            float positiveAxis = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2;
            float negativeAxis = Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2;

            if(invertXInput) {
                positiveAxis = -positiveAxis;
            }
            if(invertYInput) {
                negativeAxis = -negativeAxis;
            }

            Vector3 correctedDirection = directionIsLocal ? transform.TransformDirection(forceDirection) : forceDirection;
            
            rb.AddForce(correctedDirection * (positiveAxis + negativeAxis) * forceMultiplier);

            // Torque uses only the horizontal axis, scaled by frame time and applied in the body's
            // local axes.
            if(torqueForce.sqrMagnitude > 0) {
                rb.AddRelativeTorque(torqueForce * Time.deltaTime * positiveAxis);
            }
        }
    }

    public override void StopInteraction() {
        base.StopInteraction();
        Singleton<Vibration>.instance.Vibrate(0.0f, 0.1f, 0.1f, 0);
        SetPlayerCameraMovement(true);
    }
}
