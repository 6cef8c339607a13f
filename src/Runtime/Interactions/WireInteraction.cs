/*
 * Lets the player drag a wire end inside a box and a reach limit around a root joint, snap it into
 * a slot and pull it back out, and saves that state. StartInteraction makes the body kinematic and
 * glides it toward pickUpPosition in a coroutine. While that runs, isTransition blocks both input
 * and FixedUpdate. After that, Interact turns input into targetPosition, and FixedUpdate moves the
 * body there each physics step. Once SetSlotTarget pins the wire, input only checks for a detach
 * pull.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class WireInteraction : NaturalInteraction, IPersistent {
	public bool useXasForward = true;
	/// <summary>
	/// Step size for wire movement.
	/// </summary>
	public float movementStep = 0.01f;
	public bool invertXInput, invertYInput;
	public Transform pickUpPosition;
	public BoxCollider moveArea;
	public Transform rootJoint;

	private Vector3 targetPosition = Vector3.zero;
	private float maxDistance;
	/// <summary>
	/// maxDistance is 93% of the starting distance to rootJoint: a distance of 1.0 at init allows
	/// moves up to 0.93 away.
	/// </summary>
	const float MAXDISTANCE_MULTIPLIER = 0.93f;
	/// <summary>
	/// Minimum detach input value which is required to detach this wire. Could be negative to detach with negative inputs.
	/// </summary>
	public float minDetachInput = 0.9f;
	private Rigidbody rb;
	/// <summary>
	/// Reapplied each physics step so that the kinematic moves never change the wire's orientation.
	/// </summary>
	private Quaternion originalRotation;
	private Vector3 rightDirection;
	private float holdTime = 0;
	private bool snapped;
	private bool isTransition;

	private string saveId;

	#region IPersistent implementation
	
	public string GetUniqueID() {
		return saveId;
	}
	
	public Dictionary<string, string> GetSaveData() {
		var dict = new Dictionary<string, string>();
		
		SaveManager.SavePersistentBool(snapped, "snapped", ref dict);
		SaveManager.SavePersistentVector3(targetPosition, "targetPosition", ref dict);
		SaveManager.SavePersistentBool(this.rb.isKinematic, "rb.isKinematic", ref dict);
		SaveManager.SavePersistentVector3(transform.position, "position", ref dict);

		return dict;
	}
	
	public void Load(Dictionary<string, string> data) {
		snapped = SaveManager.LoadPersistentBool("snapped", ref data);
		targetPosition = SaveManager.LoadPersistentVector3("targetPosition", ref data);
		this.rb.isKinematic = SaveManager.LoadPersistentBool("rb.isKinematic", ref data);
		transform.position = SaveManager.LoadPersistentVector3("position", ref data);
	}
	
	public MonoBehaviour GetMonoBehaviour() {
		return this;
	}
	
	protected override void Start () {
		
	}
	
	public void InitPersistent() {
		this.rb = GetComponent<Rigidbody>();
		
		// rb and maxDistance are set only here, so InitPersistent must run before any interaction.
		maxDistance = Vector3.Distance(transform.position, rootJoint.position) * MAXDISTANCE_MULTIPLIER;
		originalRotation = transform.rotation;
		if(useXasForward) {
			rightDirection = transform.right;
		}
		else {
			rightDirection = transform.forward;
		}
		
		// The ID depends only on the parent's name.
		saveId = "wireinteraction_" + transform.parent.name;
		
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	#endregion

	public override void Awake() {
		base.Awake();
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		SaveManager.RemovePersistentObject(this);
	}
	
	public override bool StartInteraction(Hand interactHand = null) {
		base.StartInteraction(interactHand);
		Player.instance.SetMouseLook(false);
		holdTime = 0;
		snapped = false;
		rb.isKinematic = true;
		// The glide target lies 80% of the way from the wire to pickUpPosition.
		targetPosition = Vector3.Lerp(transform.position, pickUpPosition.position, 0.8f);
		StartCoroutine("SmoothMoveToTarget");

		return true;
	}

	public override void StopInteraction() {
		base.StopInteraction();
		Player.instance.SetMouseLook(true);
		// An unsnapped wire is released to physics, and clearing targetPosition stops FixedUpdate
		// from steering it.
		if(snapped == false) {
			targetPosition = Vector3.zero;
			rb.isKinematic = false;
		}
		StopAllCoroutines();

		// Stopping the coroutine skips its final reset of isTransition, so the flag is cleared
		// here and the wire is dropped.
		if(isTransition) {
			isTransition = false;
			snapped = false;
			rb.isKinematic = false;
		}
	}
	
	public override void Interact () {
		base.Interact();
		holdTime += Time.deltaTime;
		if(isTransition == false) {
			float x = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2;
			float y = Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2;

			if(hand != null) {
				// With a hand, its world X and Y offset from the grab point replaces axis input
				// before inversion and clamping.
				y = hand.transform.position.y - startInteractionPos.y;
                x = hand.transform.position.x - startInteractionPos.x;
            }

			if(invertXInput) {
				x = -x;
			}
			if(invertYInput) {
				y = -y;
			}

			// Clamping limits each move to movementStep per axis.
			x = Mathf.Clamp(x, -1, 1);
			y = Mathf.Clamp(y, -1, 1);
			
			if(snapped == false) {
				// The vertical move is tested first. If the combined move below leaves the reach
				// or the box, the vertical move still stands.
				Vector3 deltaMove = Vector3.up * y * movementStep;
					var move = transform.position + deltaMove;
					if(Vector3.Distance(rootJoint.position, move) < maxDistance) {
						var bounds = moveArea.bounds;
						if(bounds.Contains(move)) {
							targetPosition = move;
						}
					}

				deltaMove += rightDirection * x * movementStep;
					var move2 = transform.position + deltaMove;
					if(Vector3.Distance(rootJoint.position, move2) < maxDistance) {
						if(moveArea.bounds.Contains(move2)) {
							targetPosition = move2;
						}
					}
			}
			else {
				// The sign of minDetachInput picks the pull direction: 0.9 detaches at x of 0.9 or
				// more, and -0.9 detaches at x of -0.9 or less.
				if(minDetachInput > 0) {
					if(x >= minDetachInput) {
						Detach();
					}
				}
				else {
					if(x <= minDetachInput) {
						Detach();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The snapped flag keeps FixedUpdate holding the wire at the slot, even if the slot position
	/// is Vector3.zero.
	/// </summary>
	public void SetSlotTarget(Vector3 slotTargetPosition) {
		targetPosition = slotTargetPosition;
		snapped = true;
		rb.isKinematic = true;
	}

	private void Detach() {
		snapped = false;
		targetPosition = Vector3.Lerp(transform.position, pickUpPosition.position, 0.8f);
		this.rb.isKinematic = true;
	}
	
	private void FixedUpdate() {
		// Vector3.zero means "no target" unless the wire is snapped.
		if(targetPosition != Vector3.zero || snapped) {
			if(isTransition == false) {
				this.rb.MovePosition(targetPosition);
				transform.rotation = originalRotation;
			}
		}
	}

	private IEnumerator SmoothMoveToTarget () {
		isTransition = true;

		while(Vector3.Distance(transform.position, targetPosition) > 0.001f) {
			// Speed eases off near the target and never drops below 0.1: at 0.2 units away it is
			// 1.1 units per second.
			var speed = 0.1f + Vector3.Distance(transform.position, targetPosition) * 5;
			transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);

			yield return null;
		}

		isTransition = false;
	}
}
