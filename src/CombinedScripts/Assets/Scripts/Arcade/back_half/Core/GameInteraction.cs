/*
 * Acts as a push button for an arcade game. While it is held, it sits pressed in and stops the
 * game's clockwise player rotation. When it is released, it slides back and rotation resumes.
 */
using UnityEngine;

public class GameInteraction : NaturalInteraction {
    public ArcadeGame arcadeGame;

    private Vector3 startPosition;
    private Vector3 endPosition;
    public float pressDepth = 0.1f;
    public float unpressSpeed = 0.1f;

    public override void Awake() {
        base.Awake();

        startPosition = transform.position;
        // Both positions are fixed in world space at Awake. The pressed position is pressDepth
        // units against the object's local right axis.
        endPosition = transform.position - transform.right * pressDepth;
    }

    public override void Interact() {
        base.Interact();

        arcadeGame.isPlayerRotatingCW = false;
    }

    protected override void Update() {
        base.Update();
        if (!IsInteracting()) {
            arcadeGame.isPlayerRotatingCW = true;
            // The lerp factor unpressSpeed * deltaTime is the fraction of the remaining gap
            // covered each frame, e.g. 0.1 * 0.02 = 0.002, so the button eases back slowly.
            transform.position = Vector3.Lerp(transform.position, startPosition, unpressSpeed * Time.deltaTime);
        }
        else {
            transform.position = endPosition;
        }
    }

    public override bool StartInteraction(Hand interactHand = null) {
        base.StartInteraction(interactHand);

        // Tell the arcade game to identify with the user
        arcadeGame.StartInteract();
        return true;
    }

    
}
