/*
 * Turns a box trigger into a climbable ladder. While the player is inside, OnTriggerStay uses
 * facing, input and velocity to start climbing or switch to landing. Entering zeroes the player's
 * velocity. Exiting ends the climb and, when the player is rising and pushing toward the ladder,
 * adds a boost over the top. Save data records whether the player was on this ladder so Load can
 * put them back on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ladder : MonoBehaviour, IPersistent {
    public float climbSpeed = 1.2f;
    public float climbDensity = 3.8f; //how many seconds/rungs in the sound loop
    public string ladderSound = "walk_titan_metal";
    public GeneralInteraction disableInteraction;
    public bool stopAtMax = false;
    private BoxCollider box;

    void Awake() {

        // Without a box collider the component destroys itself, which Unity carries out at the end
        // of the frame.
        box = GetComponent<BoxCollider>();

        if(box == null) {

            Debug.LogError("Couldn't find a box collider for ladder: " + Utils.GetFullPathToObject(gameObject, "."));
            Destroy(this);

        }

    }

    public BoxCollider GetBoxCollider() {
        return box;
    }

    public void InitPersistent() {
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    void OnTriggerStay(Collider other) {
        if (other.tag == "Player") {
            // Horizontal unit vector from the player to the ladder, used by every facing test
            // below.
            Vector3 ladderOffset = (transform.position - Player.instance.transform.position);
            ladderOffset.y = 0;
            ladderOffset.Normalize();

            // Dot(ladderOffset, forward) < 0 places the player on the ladder's forward side. Input
            // and facing must both be within about 41 degrees (cosine 0.75) of the ladder
            // direction.
            bool landingFacingDirectionOfMovement = ((Player.instance.GetMovementInput().magnitude > 0) && Vector3.Dot(ladderOffset, transform.forward) < 0 && (Vector3.Dot(Player.instance.GetMovementInput().normalized, ladderOffset) > 0.75f) && Vector3.Dot(Player.instance.transform.forward, ladderOffset) > 0.75f);
            // True when the player moves or pushes away from the ladder by more than 0.1 along the
            // offset.
            bool landingStopping = Vector3.Dot(ladderOffset, Player.instance.GetVelocity()) < -0.1f || Vector3.Dot(ladderOffset, Player.instance.GetMovementInput()) < -0.1f;

            if(landingFacingDirectionOfMovement) {
                Player.instance.SetLadderLanding(false);
            }

            if(Player.instance.IsGrounded()) {

                if(landingStopping) {
                    Player.instance.SetLadderLanding(true);
                }

            }

            

            // Climbing starts only when the player is not already climbing or landing, and is
            // either walking into the ladder face or falling faster than 0.3.
            if(!landingStopping && !Player.instance.IsLaddering() && !Player.instance.IsLadderLanding()) {

                if(landingFacingDirectionOfMovement || (!Player.instance.IsGrounded() && Player.instance.GetVelocity().y < -0.3f)) {
                    SetLaddering();
                }

            }
        }
    }

    private void SetLaddering() {
        Player.instance.SetLaddering(true, this, climbSpeed, climbDensity, ladderSound);
        if(disableInteraction != null) {
            disableInteraction.selectable = false;
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix()) {
            // Exit resets climb speed and density to 1 and sets the default sound.
            Player.instance.SetLaddering(false, null, 1f, 1f, "walk_titan_metal");
            Player.instance.SetLadderLanding(false);
            if(disableInteraction != null) {
                disableInteraction.selectable = true;
            }
            //get direction
            Vector3 heightOffset = (transform.position - Player.instance.transform.position);
            heightOffset.y = 0;
            heightOffset.Normalize();

            Vector3 vel = Player.instance.GetVelocity();
            // A player leaving upward while pushing toward the ladder gets 0.5 up and 1 unit
            // toward it, carrying them over the top.
            if(vel.y > 0) {
                if(Player.instance.GetMovementInput().sqrMagnitude > 0 &&
                    Vector3.Dot(Player.instance.GetMovementInput(), heightOffset) > 0) {
                    Player.instance.SetVelocity(Player.instance.GetVelocity() +
                        Vector3.up * 0.5f + heightOffset * 1);
                }
            }
        }
    }

    void OnTriggerEnter(Collider other) {
        if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix()) {
            // Zeroing velocity on contact drops any fall or jump speed before climbing.
            Player.instance.SetVelocity(Vector3.zero);
            if(!Player.instance.IsGrounded()) {
                Sound.PlaySound(ladderSound, Player.instance.transform.position);
            }
        }
    }

    #region Save/load

    public string GetUniqueID() {

        // The ID is the parent's name, so each ladder needs a distinctly named parent to save
        // separately.
        return transform.parent.name;

    }

    public Dictionary<string, string> GetSaveData() {

        Dictionary<string, string> data = new Dictionary<string, string>();

        // True only if this ladder is the player's current ladder and the player is climbing.
        bool isPlayerLaddering = Player.instance.GetLadder() == this && Player.instance.IsLaddering();

        SaveManager.SavePersistentBool(isPlayerLaddering, "IsPlayerLadderingThis", ref data);

        return data;

    }

    public void Load(Dictionary<string, string> data) {

        if(SaveManager.LoadPersistentBool("IsPlayerLadderingThis", ref data)) {

            // SetLaddering is called directly, bypassing the trigger checks.
            SetLaddering();

        }

    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    #endregion Save/load

}
