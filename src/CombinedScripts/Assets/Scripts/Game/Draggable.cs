/*
 * Turns mouse and left-stick input into physics forces on this object's Rigidbody while the player
 * holds it, in the player's own right and forward frame. StartInteraction and StopInteraction
 * switch player mouse look around the drag. Interact is called while held, and it ends the drag
 * itself once the object is farther than letGoDistance from the player.
 */
using UnityEngine;

public class Draggable : NaturalInteraction {

    private Rigidbody rb;

    public bool invertXInput;
    public bool invertYInput;
    public bool enableMouseLook = false;

    public float letGoDistance = 2;
    public float force = 500;
    public float yForce = 50;
    public float maxVelocity = 5;
	
	protected override void Start () {

        base.Start();
		rb = GetComponent<Rigidbody>();
	
	}

    /// <summary>
    /// A non-default override icon wins; otherwise the open and closed drag icons are used.
    /// </summary>
    public override void InitializeIcons() {
        if(overrideTargetIcon != Crosshair.HandIconType.defaultCrosshair) {
            Debug.Log("Overriding target icon.", this);
            targetIcon = overrideTargetIcon;
        } else {
            targetIcon = Crosshair.HandIconType.dragOpen;
        }
        if(overrideUseIcon != Crosshair.HandIconType.defaultCrosshair) {
            Debug.Log("Overriding use icon.", this);
            useIcon = overrideUseIcon;
        } else {
            useIcon = Crosshair.HandIconType.dragClosed;
        }
    }

    public override bool StartInteraction(Hand interactHand = null) {

        base.StartInteraction(interactHand);

        Player.instance.SetMouseLook(enableMouseLook);

        return true;

    }

    public override void StopInteraction() {

        base.StopInteraction();

        Player.instance.SetMouseLook(true);

    }

    public override void Interact() {

        // Checked before base.Interact, so a drag that ends here applies no highlight or force on
        // this call.
        if(Vector3.Distance(transform.position, Player.instance.transform.position) > letGoDistance) {

            StopInteraction();
            return;

        }

        base.Interact();

        float x = Input.GetAxis("Mouse X") + Singleton<PlayerInput>.instance.GetLeftStickX();
        float y = Input.GetAxis("Mouse Y") + Singleton<PlayerInput>.instance.GetLeftStickY();

        // Mouse and stick are summed, so clamping caps both together at full scale: 0.3 plus 0.9
        // gives 1, which is 500 along the player's right with the default force.
        x = Mathf.Clamp(x, -1, 1);
        y = Mathf.Clamp(y, -1, 1);

        if(invertXInput) {
            x = -x;
        }

        if(invertYInput) {
            y = -y;
        }

        float playerVelocityMagnitude = force * x;
        float forwardVelocityMagnitude = force * y;
        Vector3 playerVelocity = playerVelocityMagnitude * Player.instance.transform.right;
        playerVelocity += forwardVelocityMagnitude * Player.instance.transform.forward;
        // Lift uses the absolute value, so pushing forward and pulling back both raise the object.
        playerVelocity += Vector3.up * Mathf.Abs(y) * yForce;

        if(rb != null) {

            // Force is skipped, not scaled down, once speed reaches maxVelocity.
            if(rb.velocity.magnitude < maxVelocity) {
                rb.AddForce(playerVelocity);
            }

        }

    }
}
