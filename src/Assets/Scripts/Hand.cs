/*
 * Drives one VR hand. Each frame it finds interactions and collectables, either through a pointing
 * ray or through its trigger contacts, and then picks objects up, uses them, throws them or
 * stashes them. Update runs these steps in order: the scene check, slot insertion, ray picking,
 * UpdateInteraction, the grab and release handling, and finally the icon drawing. FixedUpdate
 * watches the grab joint and drops the object once it is pulled away from the hand. A held object
 * is tied to the hand by the FixedJoint on the PropPos child. The GrabPos child is reparented onto
 * that object, so the distance between GrabPos and the hand shows how far the joint is stretched.
 * ClearHand resets the shared state: the interacted latch, the pointed and targeted references and
 * the carriedObject record.
 */
using UnityEngine;

/* The Hand class renders the hand model and picks up the Collectable. */
public class Hand : MonoBehaviour {

    /// <summary>
    /// Selects which controller this hand reads from PlayerInput and HandControls. UpdateHandIcon
    /// treats 0 as the left hand, and only hand 1 handles the localize button.
    /// </summary>
    public int handID;
    /// <summary>
    /// Child found in Start. It carries the FixedJoint that holds objects, and teleported pickups
    /// are placed at its position plus an offset.
    /// </summary>
    private Transform propPos; // for thrown object
    /// <summary>
    /// In PickUp this is placed at the hand and parented onto the carried object, so it follows the
    /// object. UpdateCarriedObject measures its distance from the hand to decide when to break the
    /// hold.
    /// </summary>
    private Transform grabPos;
    /// <summary>
    /// Counts solid, non-Player colliders touching the hand's trigger. While it is above zero, the
    /// pointing ray stays off. OnTriggerExit clamps it at zero and OnDisable resets it.
    /// </summary>
    private int handCollisions = 0;

    /// <summary>
    /// The object this hand holds, or null when the hand is empty. IsCarrying and GetCollectable
    /// read it, and so does the other hand.
    /// </summary>
    private Collectable collectable;
    /// <summary>
    /// Targeted references come from trigger contact in OnTriggerEnter. Pointed references come
    /// from the ray in Update. The collectable references are stored as PlayerInteraction.
    /// </summary>
    private PlayerInteraction targetedInteraction;
    private PlayerInteraction pointedInteraction;
    private PlayerInteraction targetedCollectable;
    private PlayerInteraction pointedCollectable;

    /// <summary>
    /// Set only when a NaturalInteraction accepts this hand through StartInteraction. While it is
    /// set, UpdateInteraction returns early and holding grab calls Interact every frame.
    /// </summary>
    private NaturalInteraction naturalInteraction;

    /// <summary>
    /// Records the held rigidbody, the original layer, the radius and the carry time. Drop uses the
    /// record to restore the object, and ClearHand empties it.
    /// </summary>
    private Player.CarriedObject carriedObject = new Player.CarriedObject();

    /// <summary>
    /// True from the end of PickUp until ClearHand. While it is true, the controller model is
    /// hidden and releasing grab calls Drop.
    /// </summary>
    private bool isInHand = false;
    /// <summary>
    /// Latches once the grab axis passes INTERACT_MAX and unlatches when the axis falls below
    /// INTERACT_MIN, so one squeeze triggers a single action.
    /// </summary>
    private bool interacted = false;

    public MeshRenderer meshRenderer;
    public Transform rayParent;
    public MeshRenderer rayRenderer;
    private Color defaultColor;
    public Color pickUpColor;

    public Hand otherHand;
    public MeshRenderer handRenderer;

    private FixedJoint joint;
    /// <summary>
    /// Drop happens only after the hand-to-GrabPos distance has stayed above minBreakDistance
    /// (0.08) for longer than jointReleseTime (0.05 s). Any frame back within range pushes the
    /// deadline forward again.
    /// </summary>
    private float jointReleaseTimer = 0;
    private float jointReleseTime = 0.05f;
    private float minBreakDistance = 0.08f;

    /// <summary>
    /// Length of the pointing ray. The grab axis must pass INTERACT_MIN to show the ray and
    /// INTERACT_MAX to act. INTERACT_MIN is also passed as an argument to every Vibrate call here.
    /// </summary>
    private const float PICKUP_DISTANCE = 2.0f;
    private const float INTERACT_MIN = 0.05f;
    private const float INTERACT_MAX = 0.9f;

    /// <summary>
    /// Alpha of the hand icon. It rises by 3 per second and drops by a further 6 per second when
    /// nothing is targeted, and it is clamped to 0..1 at the start of each UpdateHandIcon.
    /// </summary>
    private float crosshairValue = 0.0f;
    /// <summary>
    /// Candidate picked up when grab is pressed. OnTriggerEnter or a ray hit sets it, and PickUp,
    /// Drop, ClearHand and OnTriggerExit clear it.
    /// </summary>
    private Collectable newCollectable;
    private Vector3 lastValidPos;
    private Quaternion lastValidRot;

    private Player.CarriedObject GetCarriedObject() {
        return carriedObject;
    }

    void Start () {
        // Caches the ray's starting colour so it can be restored after the pickUpColor highlight.
        defaultColor = meshRenderer.material.color;

        propPos = transform.FindChild("PropPos");
        grabPos = transform.FindChild("GrabPos");

        // ClearHand calls Start when this joint is still null, because OnEnable can run before
        // Start.
        joint = propPos.GetComponent<FixedJoint>();
    }

    void OnEnable() {
        Debug.Log("Hand enabled");
        // Makes a re-enabled hand start empty, with the joint and GrabPos detached.
        ClearHand();
    }

    void OnDisable() {
        // Contacts counted before the hand was disabled would otherwise keep the ray suppressed
        // after it is re-enabled.
        handCollisions = 0;
    }

    bool GetGrab() {
        // GetGrab stays true while interact is held, whereas GetGrabDown is true only on the frame
        // of the press.
        if(Singleton<PlayerInput>.instance.GetInteract(handID)) {
            return true;
        }
        return false;
    }

    bool GetGrabDown() {
        if(Singleton<PlayerInput>.instance.GetInteractDown(handID)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ray pickups pass teleportToHand with pickUpOffset set to the object's position minus the hit
    /// point, so the point that was hit lands on PropPos. For example, an object centred at (0,1,2)
    /// hit at (0,1,1.8) gets the offset (0,0,0.2).
    /// </summary>
    void PickUp(Collectable newCol, Vector3 pickUpOffset, bool teleportToHand = false) {
        Singleton<HandControls>.instance.Vibrate(handID, 0.3f, INTERACT_MIN);
        // If the other hand holds this object, it drops it first, so that one object has only one
        // holder.
        if(otherHand.collectable == newCol) {
            otherHand.Drop();
        }
        collectable = newCol;
        newCollectable = null;

        if(collectable is QuestItem && collectable.UseInventory() && Singleton<Inventory>.instance.inventoryEnabled) {
            QuestItem questItem = collectable as QuestItem;
            if(!Singleton<Inventory>.instance.HasItem(questItem.questItemID)) {
                Singleton<Inventory>.instance.AddItem(questItem, false);
            }
        }

        // An open inventory is closed. A quest item taken from it first gets its render queue
        // reset.
        if(Singleton<Inventory>.instance.IsShowing()) {
            if(collectable is QuestItem && collectable.UseInventory()) {
                Singleton<Inventory>.instance.ResetRenderQueue(collectable.transform);
            }
            Singleton<Inventory>.instance.Hide();
        }

        Debug.Log(transform.name + " Pick up: " + collectable.name, gameObject);

        carriedObject.originalLayer = collectable.gameObject.layer;
        carriedObject.originalParent = collectable.transform.parent;

        // Without a Rigidbody, the block below is skipped and carriedObject stays empty, so a
        // later Drop returns at its first check.
        Rigidbody rb = collectable.GetComponent<Rigidbody>();

        // The room is assigned first and the parent is then cleared, which leaves the object free
        // in world space for the joint to drive.
        collectable.SetParentRoom(Player.instance.GetCurrentRoom(), true);

        collectable.transform.localScale = Vector3.one;
        collectable.gameObject.SetActive(true);

        collectable.transform.parent = null;

        if(rb != null) {
            // Sweeps 0.35 units upward from the object. Each rigidbody found is woken and given a
            // random impulse torque of 30 to 50, so things resting on the object get knocked loose
            // when it is lifted.
            RaycastHit[] rbHits = rb.SweepTestAll(Vector3.up, 0.35f);
            if(rbHits != null && rbHits.Length > 0) {
                for(int i = 0; i < rbHits.Length; i++) {
                    RaycastHit hit = rbHits[i];

                    if(hit.rigidbody != null) {
                        RigidbodySleep rigidSleep = hit.rigidbody.GetComponent<RigidbodySleep>();
                        if(rigidSleep != null) {
                            rigidSleep.WakeUp();
                        }

                        hit.rigidbody.AddTorque((30f + 20f * Random.value) * Random.onUnitSphere, ForceMode.Impulse);
                    }
                }
            }

            // Clears leftover motion and turns gravity off. The body stays non-kinematic so that
            // the FixedJoint can move it through physics.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;

            rb.constraints = RigidbodyConstraints.None;
            rb.useGravity = false;
            rb.detectCollisions = true;
            rb.isKinematic = false;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            carriedObject.rigidbody = rb;

            carriedObject.go = collectable.gameObject;
            carriedObject.collectable = collectable;
            carriedObject.collectable.inHand = this;

            carriedObject.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

            // Objects lifted from the UI or VRUI layers are given the Collectable layer when they
            // are dropped.
            if(collectable.gameObject.layer == LayerMask.NameToLayer("UI") || collectable.gameObject.layer == LayerMask.NameToLayer("VRUI")) {
                carriedObject.originalLayer = LayerMask.NameToLayer("Collectable");
            }
            else {
                carriedObject.originalLayer = collectable.gameObject.layer;
            }

            carriedObject.carryTime = 0f;

            // Moves the whole hierarchy onto ObjectInHands, except for the layers returned by
            // GetExcludeCarryLayers. Drop reverts this using originalLayer.
            Utils.ChangeLayerForObjectAndChildren(carriedObject.go, "ObjectInHands", Player.instance.GetExcludeCarryLayers());

            carriedObject.radius = collectable.GetBoundingRadius();
            // A radius of zero is replaced by 1.
            if(carriedObject.radius == 0.0f) {
                carriedObject.radius = 1.0f;
            }

            // Ray pickups and every QuestItem jump to PropPos. Any other object keeps its current
            // pose, and the joint holds it at that offset.
            if(teleportToHand || carriedObject.collectable is QuestItem) { // Teleport QuestItems to the hand position
                carriedObject.rigidbody.transform.position = propPos.position + pickUpOffset;
                Debug.Log("Teleported into the hand");
            }

            if(carriedObject.collectable is QuestItem && (carriedObject.collectable as QuestItem).questItemID == QuestItem.ID.PANEL_GUIDE) // Harcoded rotation correction for panel hint
                carriedObject.rigidbody.transform.Rotate(Vector3.up * 75, Space.World);

            // GrabPos starts at the hand and then follows the object. While the joint holds firm,
            // the distance between them stays near zero.
            grabPos.position = this.transform.position;
            grabPos.parent = carriedObject.collectable.transform;

            // The body is connected only after it has been positioned, so the joint locks in the
            // final offset.
            joint.connectedBody = carriedObject.rigidbody;
            Debug.DrawLine(carriedObject.rigidbody.transform.position, this.transform.position, Color.blue, 1000f);
        }

        // Any FreezeLocalRotation component is removed, so the held object can rotate freely.
        FreezeLocalRotation freeze = collectable.gameObject.GetComponent<FreezeLocalRotation>();
        if(freeze != null) {
            Destroy(freeze);
        }

        collectable.OnPickup();

        isInHand = true;
        Singleton<HandControls>.instance.UpdateLocalizeIcon();
    }


    /// <summary>
    /// Called from FixedUpdate, so carryTime accumulates fixed steps. A Use press on this hand
    /// calls SecondaryUse on the held object.
    /// </summary>
    void UpdateCarriedObject() {
        if(carriedObject.go != null) {
            carriedObject.collectable.SetParentRoom(Player.instance.GetCurrentRoom(), false);

            carriedObject.carryTime += Time.deltaTime;

            if(Singleton<PlayerInput>.instance.GetUseDown(handID)) {
                carriedObject.collectable.SecondaryUse();
            }

            float distance = Vector3.Distance(this.transform.position, grabPos.position);
            // The hold breaks only when the distance exceeds 0.08, no crouch change is in progress
            // and carryTime has passed Time.maximumDeltaTime. For example, the hand stays in range
            // at t=1.00 s and the timer becomes 1.05. If the object is then pulled away, Drop
            // fires on the first step after 1.05 s.
            if(distance > minBreakDistance && !Player.instance.IsInCrouchChange() && carriedObject.carryTime > Time.maximumDeltaTime) {
                if(Time.time > jointReleaseTimer)
                    Drop();
            }
            else {
                jointReleaseTimer = Time.time + jointReleseTime;
            }
        }
    }

    /// <summary>
    /// Detaches the joint and GrabPos first. It then either stashes the object or throws it, calls
    /// OnDrop, restores the layers and finally calls ClearHand.
    /// </summary>
    public void Drop() {
        if(carriedObject.collectable == null) {
            return;
        }

        // An object that is not droppable stays held even after grab is released. Update keeps
        // calling Drop every frame, and each call returns here.
        if(!carriedObject.collectable.droppable) {
            return;
        }

        newCollectable = null;

        Debug.Log(transform.name + " Drop: " + carriedObject.go.name, gameObject);

        Singleton<HandControls>.instance.Vibrate(handID, 0.3f, INTERACT_MIN);

        Player.instance.HideObjectLocalization();

        joint.connectedBody = null;

        grabPos.parent = transform;
        grabPos.localPosition = Vector3.zero;

        carriedObject.collectable.inHand = null;

        carriedObject.rigidbody.isKinematic = false;
        carriedObject.rigidbody.constraints = RigidbodyConstraints.None;

        // Inventory quest items are parented to the player, moved to the hand, activated and
        // stashed. While the inventory is using an item, they are returned to the current room
        // instead.
        if(Singleton<Inventory>.instance.inventoryEnabled && carriedObject.collectable is QuestItem && carriedObject.collectable.UseInventory()) {
            Singleton<Inventory>.instance.Hide();
            if(!Singleton<Inventory>.instance.IsUsingItem()) {
                carriedObject.collectable.transform.parent = Player.instance.transform;
                carriedObject.collectable.transform.position = this.transform.position;
                carriedObject.collectable.gameObject.SetActive(true);
                Singleton<Inventory>.instance.StashItem(carriedObject.collectable as QuestItem);
            }
            else {
                carriedObject.collectable.SetParentRoom(Player.instance.GetCurrentRoom(), true);
            }
        }
        else { // Throwing Physics
            carriedObject.collectable.SetParentRoom(Player.instance.GetCurrentRoom(), true);

            carriedObject.rigidbody.useGravity = true;

            // Player velocity is scaled by 1.5, or set to zero when the rig is not attached.
            Vector3 playerVelocity = Player.instance.GetVelocity() * 1.5f;

            if(!Player.instance.GetFirstPersonCharacter().rigAttached)
                playerVelocity = Vector3.zero;

            Vector3 throwVelocity;
            // The controller velocity is converted from rig space into world space through the rig
            // of the current camera mode, then doubled. For example, a hand moving at 1 m/s
            // forward on an unrotated rig, with the player still, gives the object 2 m/s forward.
            if(Player.instance.GetCameraMode() != Player.CameraMode.OCULUS_RIFT)
                throwVelocity = Player.instance.steamVRRig.transform.TransformDirection(Singleton<HandControls>.instance.GetVelocity(handID)) * 2;
            else
                throwVelocity = Player.instance.vrRig.transform.TransformDirection(Singleton<HandControls>.instance.GetVelocity(handID)) * 2;

            carriedObject.rigidbody.AddForce(playerVelocity + throwVelocity, ForceMode.VelocityChange);

            // Spin is copied from the controller only when the throw speed exceeds 0.2, so gentle
            // releases keep the object from spinning.
            if(throwVelocity.magnitude > 0.2f) {
                Vector3 angularVelocity = Singleton<HandControls>.instance.GetAngularVelocity(handID);
                carriedObject.rigidbody.angularVelocity = angularVelocity;
            }
        }

        carriedObject.collectable.OnDrop();
        // Layers are restored after OnDrop, using the layer recorded in PickUp.
        Utils.ChangeLayerForObjectAndChildren(carriedObject.go, carriedObject.originalLayer, Player.instance.GetExcludeCarryLayers());

        ClearHand();
    }

    /// <summary>
    /// Empties the hand's state without touching the object's layer or physics. OnEnable, Drop and
    /// slot insertion all call it.
    /// </summary>
    void ClearHand() {
        if(joint == null)
            Start();

        joint.connectedBody = null;

        grabPos.parent = transform;
        grabPos.localPosition = Vector3.zero;

        carriedObject.Clear();

        targetedCollectable = null;
        pointedCollectable = null;
        collectable = null;
        newCollectable = null;
        // Returns PropPos to the hand's origin and zero rotation.
        propPos.localPosition = Vector3.zero;
        propPos.localRotation = Quaternion.identity;
        Singleton<HandControls>.instance.UpdateLocalizeIcon();

        isInHand = false;
    }

    void Update () {
        UnityEngine.SceneManagement.Scene activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // The hand does nothing on the SceneChangeText scene.
        if(activeScene.name == "SceneChangeText") { // Skip hand update while on SceneChangeText scene
            return;
        }

        UpdateSlots();

        // Draw Pointing Ray
        Vector3 pointDirection = GetPointDirection();
        // The ray is aimed every frame, even while it is hidden.
        rayParent.transform.forward = pointDirection;

        // Pick Point against InteractiveObjects layer of the scene ( Press E to interact with objects)
        if(!isInHand && Singleton<HandControls>.instance.GetGrabValue(handID) > INTERACT_MIN && collectable == null &&
            targetedInteraction == null && handCollisions <= 0 && !interacted) {
            if(!rayRenderer.enabled)
                rayRenderer.enabled = true;

            pointedInteraction = null;
            pointedCollectable = null;

            RaycastHit hit;
            // Only the interaction layer mask is tested, up to PICKUP_DISTANCE.
            if(Physics.Raycast(transform.position, pointDirection, out hit, PICKUP_DISTANCE, Player.GetInteractionLayerMask())) {
                rayRenderer.material.color = defaultColor;
                PlayerInteraction pi = PlayerInteraction.GetInteractionForCollider(hit.collider);
                if(pi != null) {
                    rayRenderer.material.color = pickUpColor;
                    if(pi is Collectable) {
                        // Pressing past INTERACT_MAX on a collectable picks it up at once, with
                        // teleport. An unselectable one reverts the ray colour and is not picked
                        // up.
                        if(Singleton<HandControls>.instance.GetGrabValue(handID) > INTERACT_MAX) {
                            newCollectable = (Collectable)pi;
                            if(newCollectable.selectable) {
                                PickUp(newCollectable, newCollectable.transform.position - hit.point, true);
                                interacted = true;
                            }
                            else {
                                rayRenderer.material.color = defaultColor;
                                newCollectable = null;
                            }
                        }
                        // The pointed collectable is recorded even during a pickup, so
                        // UpdateHandIcon can show its icon.
                        if(pi.selectable) {
                            pointedCollectable = pi;
                        }
                    }
                    else {
                        pointedInteraction = pi;
                    }
                }
                float dist = Vector3.Distance(transform.position, hit.point);
                // The ray visual is stretched along its z axis to the hit distance, or to the full
                // PICKUP_DISTANCE when nothing is hit.
                rayParent.transform.localScale = new Vector3(1f, 1f, dist);
            }
            else {
                rayParent.transform.localScale = new Vector3(1f, 1f, PICKUP_DISTANCE);
                rayRenderer.material.color = defaultColor;
            }
        }
        else {
            // Pointed references are kept while the latch is set, so the icon of the used
            // interaction stays visible until grab is released.
            if(!interacted) {
                pointedInteraction = null;
                pointedCollectable = null;
            }
            if(rayRenderer.enabled)
                rayRenderer.enabled = false;
        }

        UpdateInteraction();

        // While grab is held, an active natural interaction keeps running and stops once it
        // becomes unselectable. Otherwise a new press picks up the touched candidate without
        // teleport, although QuestItems still jump to the hand.
        if(GetGrab()) {
            if(naturalInteraction != null) {
                naturalInteraction.Interact();
                if(naturalInteraction != null && !naturalInteraction.selectable) {
                    StopInteraction();
                }
            }
            else if(interacted && naturalInteraction == null) {
                StopInteraction();
            }
            else if(GetGrabDown() && newCollectable != null && !isInHand) {
                PickUp(newCollectable, Vector3.zero);
            }
        }
        else if(naturalInteraction != null && !GetGrab()) {
            StopInteraction();
        }
        else if(isInHand) {
            Drop();
        }

        // Only hand 1 reads the localize button. It hides the localization if shown; otherwise it
        // shows the key of this hand's object, or of the other hand's object when this hand is
        // empty.
        if(Singleton<PlayerInput>.instance.GetLocalizeDown() && handID == 1) {
            if(Player.instance.IsLocalizationShown()) {
                Player.instance.HideObjectLocalization();
            }
            else {
                if(collectable != null) {
                    if(collectable.GetComponent<LocalizeObject>() != null)
                        Player.instance.ShowCollectableLocalization(collectable.GetComponent<LocalizeObject>().key);
                }
                else {
                    if(otherHand.GetCollectable() != null && otherHand.GetCollectable().GetComponent<LocalizeObject>() != null)
                        Player.instance.ShowCollectableLocalization(otherHand.GetCollectable().GetComponent<LocalizeObject>().key);
                }
            }
        }

        UpdateHandIcon();
        // The controller model is hidden while an object is held.
        Singleton<HandControls>.instance.SetModelVisibility(handID, !isInHand);
    }

    void UpdateHandIcon() {
        // The icon renderer is chosen by camera mode and hand, and the method returns when none
        // exists.
        if(Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR)
            handRenderer = handID == 0 ? Singleton<HandControls>.instance.leftSteamVRButtons.handRenderer : Singleton<HandControls>.instance.rightSteamVRButtons.handRenderer;
        else
            handRenderer = handID == 0 ? Singleton<HandControls>.instance.leftOVRButtons.handRenderer : Singleton<HandControls>.instance.rightOVRButtons.handRenderer;

        if(handRenderer == null)
            return;

        handRenderer.enabled = false;


        crosshairValue = Mathf.Clamp01(crosshairValue);
        Color rendererColour = handRenderer.material.GetColor("_Color");
        rendererColour.a = crosshairValue;
        handRenderer.material.SetColor("_Color", rendererColour);

        // The renderer is off while the alpha is about 0. The 3 per second rise is added after the
        // alpha is applied.
        handRenderer.enabled = !Mathf.Approximately(crosshairValue, 0f);
        crosshairValue += 3.0f * Time.deltaTime;

        // Icon priority runs from pointed interaction to targeted interaction, then pointed
        // collectable, then targeted collectable. The use icon appears once interacted is set;
        // otherwise the target icon appears with a light vibration.
        if(interacted) {
            if(pointedInteraction != null) {
                handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(pointedInteraction.useIcon));
            }
            else if(targetedInteraction != null) {
                handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(targetedInteraction.useIcon));
            }
            else if(pointedCollectable != null) {
                handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(pointedCollectable.useIcon));
            }
            else if(targetedCollectable != null) {
                handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(targetedCollectable.useIcon));
            }
        }
        else if(pointedInteraction != null) {
            Singleton<HandControls>.instance.Vibrate(handID, 0.09f, INTERACT_MIN);
            handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(pointedInteraction.targetIcon));
        }
        else if(targetedInteraction != null) {
            Singleton<HandControls>.instance.Vibrate(handID, 0.09f, INTERACT_MIN);
            handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(targetedInteraction.targetIcon));
        }
        else if(pointedCollectable != null) {
            Singleton<HandControls>.instance.Vibrate(handID, 0.09f, INTERACT_MIN);
            handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(pointedCollectable.targetIcon));
        }
        else if(targetedCollectable != null) {
            Singleton<HandControls>.instance.Vibrate(handID, 0.09f, INTERACT_MIN);
            handRenderer.material.SetTexture("_HandTex", Crosshair.GetTextureFromIconType(targetedCollectable.targetIcon));
        }
        else {
            handRenderer.material.SetTexture("_HandTex", Crosshair.lastUsedIcon);
            // The rise of 3 and the drop of 6 give a net fall of 3 per second, so a fully visible
            // icon fades out in about a third of a second.
            crosshairValue -= 6.0f * Time.deltaTime;
        }
    }

    /// <summary>
    /// Runs only while this hand holds an object. It inserts the held QuestItem into a
    /// QuestItemSlot within 1 unit on the InteractiveObject layer when the hand gets close enough.
    /// </summary>
    void UpdateSlots() { //special function for manually pressing QuestItemSlots
        if(collectable == null || !isInHand) {
            return;
        }

        foreach(Collider col in Physics.OverlapSphere(transform.position, 1.0f,(1 << LayerMask.NameToLayer("InteractiveObject")))) {
            PlayerInteraction pi = PlayerInteraction.GetInteractionForCollider(col);
            if(pi is QuestItemSlot && collectable is QuestItem) {
                QuestItemSlot qis = (QuestItemSlot)pi;
                QuestItem qi = (QuestItem)collectable;

                // We need to update State of the collectable holding distance from the hand.
                // Example: We arrive with QuestItem too close to Slot - distance is greater than required , we can put it, but only once.
                // we put it, drop it - distance from the hand is still small, and inserted again. so it will try to move it again and again.
                // That's why we need to update a flag about last distance collectable traveled from the hand.
                // once that distance is greater than required by slot- we enable slot interaction once again.
                //
                // Example:
                // We arrive with QuestItem too close to Slot - distance is greater , we can put it, but only once. --> drop it --> pickup --> insert.

                // Debug
                Debug.DrawLine(transform.position, qi.pickupPosition, Color.yellow);

                // QuestItem change
                if(Vector3.Distance(transform.position, qi.pickupPosition) > qi.lastHandControlDistance * 1.01f) {
                    // #Forrcing item initial distance to maximum, so slots will be able to insert it :)
                    qi.lastHandControlDistance = 100.0f;
                }
                else
                {
                    // QuestItemSlot change
                    if(qi.lastHandControlDistance <= qis.handControlDistance) {
                        continue;
                    }

                    // We can insert?
                    if(Vector3.Distance(transform.position, qis.transform.position) < qis.handControlDistance && !qis.disabled) {
                        // A successful HandAction empties the hand through ClearHand rather than
                        // Drop. Drop's layer restore, OnDrop call and throw physics are therefore
                        // not run here.
                        if(qis.HandAction(this)) {
                            ClearHand();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On the first frame grab passes INTERACT_MAX, it acts on the targeted and pointed
    /// interactions. Each field is cleared by InteractionHandling returning null, and the latch is
    /// then set.
    /// </summary>
    void UpdateInteraction() { // INTERACTION HANDLING FOR TARGETING aka READY TO PICK UP
        if(naturalInteraction != null) { // Do no grab collectables while interacting naturally
            return;
        }

        if(Singleton<HandControls>.instance.GetGrabValue(handID) > INTERACT_MAX && !interacted) {
            if(targetedInteraction != null) {
                targetedInteraction = InteractionHandling(targetedInteraction);
            }
            if(pointedInteraction != null) {
                pointedInteraction = InteractionHandling(pointedInteraction);
            }

            interacted = true;
        }

        if(naturalInteraction == null) {
            // To free interactions
            if(Singleton<HandControls>.instance.GetGrabValue(handID) < INTERACT_MIN) {
                interacted = false;
            }
            else if(Singleton<HandControls>.instance.GetGrabValue(handID) > INTERACT_MAX) // to use it again
            {
                interacted = true;
            }
        }
    }

    // Will verify if pi is a NaturalInteraction and try to start interaction, else just act on pi
    PlayerInteraction InteractionHandling(PlayerInteraction pi) {
        if(pi.selectable && !pi.disabled) {

            if(pi is NaturalInteraction) { // Re-target the interaction to be natural interaction, if failed then "normal" action
                Debug.Log("Natural interaction start try: " + transform.name);
                naturalInteraction = (NaturalInteraction)pi;
                if(!naturalInteraction.StartInteraction(this)) {
                    naturalInteraction = null;
                }
                else {
                    Debug.Log("Hand" + handID + ": Start natural interaction: " + naturalInteraction.name);
                }
            }

            pi.Action();
            Singleton<HandControls>.instance.Vibrate(handID, 0.3f, INTERACT_MIN);
        }
        return null;
    }

    /// <summary>
    /// The joint-break check runs at the physics rate, matching the joint it watches.
    /// </summary>
    void FixedUpdate () {
        UpdateCarriedObject();
    }

    /// <summary>
    /// A selectable collectable becomes both the touched target and the pickup candidate, while an
    /// unselectable one is ignored. Any other interaction becomes targetedInteraction. Colliders
    /// without an interaction count as obstructions unless they are triggers or on the Player
    /// layer.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        PlayerInteraction pi = PlayerInteraction.GetInteractionForCollider(col);

        if(pi != null) {
            if(pi is Collectable) {
                if(pi.selectable) {
                    targetedCollectable = pi;
                    newCollectable = (Collectable)pi;
                }
                else {
                    pi = null;
                }
            }
            else {
                targetedInteraction = pi;
            }
        }
        else if(!col.isTrigger && col.gameObject.layer != LayerMask.NameToLayer("Player")) { // Do not collide with player
            handCollisions++;
        }

    }

    void OnTriggerExit(Collider col)
    {
        // Leaving any interaction clears all three touch references, whichever collider was
        // exited.
        PlayerInteraction pi = PlayerInteraction.GetInteractionForCollider(col);

        if(pi != null) {

            if(newCollectable != null)
                newCollectable = null;

            if(targetedCollectable != null)
                targetedCollectable = null;


            if(targetedInteraction != null)
                targetedInteraction = null;
        }
        else if(!col.isTrigger && col.gameObject.layer != LayerMask.NameToLayer("Player")) { // Do not collide with player
            handCollisions--;
            if(handCollisions < 0) {
                handCollisions = 0; // Limit
            }
        }

    }

    /// <summary>
    /// Returns false while an object is held.
    /// </summary>
    public bool IsInteracting() {
        if(collectable != null)
            return false;

        return interacted;
    }

    /// <summary>
    /// Returns false once the latch is set. Otherwise it returns true for any of the four touched
    /// or pointed references.
    /// </summary>
    public bool IsTargeting(PlayerInteraction pi) {
        if(interacted)
            return false;

        if(targetedCollectable == pi || pointedCollectable == pi ||
            targetedInteraction == pi || pointedInteraction == pi) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops the natural interaction (used by keyboard only at the moment)
    /// </summary>
    public void StopInteraction() {
        if(naturalInteraction != null) {
            Debug.Log("Hand" + handID + ": Stop natural interaction: " + naturalInteraction.name);
            Singleton<HandControls>.instance.Vibrate(handID, 0.3f, INTERACT_MIN);
            naturalInteraction.StopInteraction();
            interacted = false;
            naturalInteraction = null;
        }
    }

    /// <summary>
    /// Gets the carried collectable from the hand
    /// </summary>
    /// <returns>The one of collectables being carried in this hand</returns>
    public Collectable GetCollectable() {
        return collectable;
    }

    public bool IsCarrying() {
        return collectable != null;
    }

    public Vector3 GetPointDirection() {
        if(Player.instance.GetCameraMode() == Player.CameraMode.STEAM_VR) {//Use the down 30 degrees direction for steamvr
            // In local space (0,-1,0.5) points about 63 degrees below the controller's forward
            // axis, or 26.6 degrees from its down axis.
            Vector3 dir = new Vector3(0f, -1f, 0.5f);
            return transform.TransformDirection(dir);
        }
        else // OVR and keyboard use normal controller facing forward direction
        {
            return transform.forward;
        }
    }

}
