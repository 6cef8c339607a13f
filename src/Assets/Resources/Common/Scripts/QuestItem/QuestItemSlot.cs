/*
 * Lets the player put a matching quest item into a slot. Action and HandAction check the carried
 * item's ID against validQuestItems and call UseSlot, which passes the ID to the inventory and
 * starts AnimateInteraction. That coroutine snaps the item to targetTransform, moves it along a
 * spline with a temporary SplineWalker, fires base.Action and any per-item callback message, then
 * leaves the item parented here and hidden or pickable as the flags say. The animating flag blocks
 * a second use while this runs, and SetUsedItem puts an item straight into its finished pose
 * without animating.
 */
using UnityEngine;
using System.Collections;

public class QuestItemSlot : PlayerInteraction
{

    /// <summary>
    /// IDs this slot accepts. With hasMultipleSplines, the position i of the used item's ID also
    /// selects targetTransforms[i] and splines[i], and callBackMessages[i] when that array is long
    /// enough.
    /// </summary>
    public QuestItem.ID[] validQuestItems;

    /// <summary>
    /// Item last placed here. UseSlot or SetUsedItem sets it, and the coroutine, GetUsedItem and
    /// OnEnable read it.
    /// </summary>
    private GameObject usedItem;

    public Transform targetTransform;
    public CurvySpline spline;
    public float targetSnapSpeed = 10.0f;
    public float splineSpeed = 10.0f;
    public bool splineSetsOrientation = true;
    public bool deactivateItemWhenDone = true;

    public bool hasMultipleSplines = false;
    public Transform[] targetTransforms;
    public CurvySpline[] splines;
    public string[] callBackMessages;

    public bool canBePickedUp = false;

    /// <summary>
    /// True from the start to the end of AnimateInteraction. While it is set, Action and HandAction
    /// will not use the slot again.
    /// </summary>
    private bool animating = false;

    public Room overrideParentRoom;

    /// <summary>
    /// Copied onto the item's lastHandControlDistance when it is placed through HandAction.
    /// </summary>
    public float handControlDistance = 0.33f;

    protected override void Start()
    {
        base.Start();

        // Keeps the slot targetable while the player holds something, which is the normal case
        // because the item to insert is carried.
        usableWhenCarryingItem = true;
        gameObject.layer = LayerMask.NameToLayer("InteractiveObject");
    }

    /// <summary>
    /// When a stored item is flagged as not used in game and deactivateItemWhenDone is on,
    /// re-enabling the slot turns off the slot's own colliders and hides the item again.
    /// </summary>
    void OnEnable()
    {
        //Hack to hide item if storage state of item is in a deactivated state
        if (deactivateItemWhenDone && usedItem != null && !usedItem.GetComponent<QuestItem>().isUsedInGame)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }
            usedItem.gameObject.SetActive(false);
        }
    }

    public override void DrawHighlight(float highlightPower)
    {
        // There are three cases while the slot is targeted. Holding a valid item shows the yes
        // hand and highlights. Empty hands show the yes hand only if the inventory holds any
        // accepted ID, with no highlight. Holding anything else shows the no hand but still
        // highlights.
        if (playerTargeting)
        {
            if (PlayerIsHoldingCorrectItem())
            {
                Crosshair.ShouldShowThisFrame();
                Crosshair.SetHandIconType(Crosshair.HandIconType.inventoryYes);
                ForceDrawHighlight(true);
            }
            else if (!Player.instance.IsCarryingObject())
            {
                Crosshair.ShouldShowThisFrame();

                var showQuestOpenHand = false;
                for (int i = 0; i < validQuestItems.Length; i++)
                {
                    if (Inventory.instance.HasItem(validQuestItems[i]))
                    {
                        showQuestOpenHand = true;
                        break;
                    }
                }
                Crosshair.SetHandIconType(showQuestOpenHand ? Crosshair.HandIconType.inventoryYes : Crosshair.HandIconType.inventoryNo);

                ForceDrawHighlight(false);
            }
            else
            {
                Crosshair.SetHandIconType(Crosshair.HandIconType.inventoryNo);
                ForceDrawHighlight(true);
            }
        }
        else
        {
            ForceDrawHighlight(false);
        }
    }

    /// <summary>
    /// Returns true only when the slot was actually used, and false for every rejected or shaking
    /// case.
    /// </summary>
    public bool HandAction(Hand hand)
    {
        //Do nothing if not enabled, not selectable, or disabled
        if (!this.enabled || !selectable || disabled)
        {
            return false;
        }

        // This is the collectable in this particular hand. If it is not a QuestItem, the "as" cast
        // yields null and the ID check fails.
        Collectable c = hand.GetCollectable();

        //If player has a correct quest item carried
        if (PlayerIsHoldingCorrectItem(c as QuestItem) && animating == false)
        {
            QuestItem q = (QuestItem)c;
            q.lastHandControlDistance = handControlDistance;
            UseSlot(c as QuestItem);
            return true;
        }

        //Shake if you have something in your hands while you are carrying a non-quest item
        //Do not shake if the distance is long as this will lead to the player releasing the item when they just want to interact with a faraway object.
        if (Player.instance.HasCarriedCollectable() && Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
        {
            for (int i = 0; i < Player.instance.GetCarriedCollectables().Length; i++)
            {
                if (Player.instance.GetCarriedCollectables()[i] != null)
                {
                    Sound.PlaySound("cloth_move", Player.instance.GetCarriedCollectables()[i].gameObject, 1, null);

                    Player.instance.GetCarriedCollectables()[i].ShakeInHands();
                }
            }
        }
        return false;
    }

    public override void Action()
    {
        // Input within half a second of picking something up is ignored, so the same press does
        // not both grab and insert.
        if (Player.instance.GetCarriedObject() != null && Player.instance.GetObjectCarryTime() < 0.5f)
        {
            return;
        }

        //If player has a correct quest item carried
        if (PlayerIsHoldingCorrectItem() && animating == false)
        {
            UseSlot(Player.instance.GetCarriedQuestItem());
        }
        else
        {
            //Else flash used items
            if (!Player.instance.IsCarryingObject())
            {
                Inventory.instance.ItemNeeded(validQuestItems);
            }
            else
            {
                //Shake if you have something in your hands while you are carrying a non-quest item
                if (Player.instance.HasCarriedCollectable() && Player.instance.GetCarriedCollectable() != null)
                {
                    Sound.PlaySound("cloth_move", Player.instance.GetCarriedCollectable().gameObject, 1, null);
                    Player.instance.GetCarriedCollectable().ShakeInHands();
                }
            }
        }
    }

    /// <summary>
    /// Puts an item directly into its finished state with no animation. Its physics are frozen, its
    /// colliders follow canBePickedUp, and it is posed at the spline's last control point.
    /// </summary>
    public void SetUsedItem(QuestItem qi)
    {
        usedItem = qi.gameObject;
        // This is the same value AnimateInteraction sets at its end, and OnEnable hides the item
        // based on it.
        qi.isUsedInGame = !deactivateItemWhenDone;
        usedItem.SetActive(!deactivateItemWhenDone);

        usedItem.GetComponent<Rigidbody>().useGravity = false;
        usedItem.GetComponent<Rigidbody>().velocity = Vector3.zero;
        usedItem.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        usedItem.GetComponent<Rigidbody>().isKinematic = true;
        usedItem.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;

        if (canBePickedUp)
        {
            usedItem.GetComponent<QuestItem>().EnableColliders(true);
        }
        else
        {
            usedItem.GetComponent<QuestItem>().EnableColliders(false);
        }

        //Set end position for when it's shown later using setUsed
        var spl = GetSplineForItem(usedItem.GetComponent<QuestItem>());
        // An empty control point list gets one hierarchy refresh. If the list is still empty, the
        // item keeps its current pose and only a warning is logged.
        if (spl.ControlPointCount == 0)
        {
            spl._RefreshHierarchy();
        }
        if (spl.ControlPointCount > 0)
        {
            usedItem.transform.position = spl.ControlPoints[spl.ControlPointCount - 1].transform.position;
            usedItem.transform.rotation = spl.ControlPoints[spl.ControlPointCount - 1].transform.rotation;
        }
        else
        {
            Debug.LogWarning("QuestItemSlot: " + name + ". Can't find spline end for setting item position for: " + usedItem);
        }
        // The item is parented to the slot's parent here, whereas AnimateInteraction parents it to
        // the slot itself.
        usedItem.transform.parent = transform.parent;
    }

    void UseSlot(QuestItem questItem)
    {
        // The highlight is cleared before the null check, so it goes off even when the call is
        // rejected.
        ForceDrawHighlight(false);

        if (questItem == null)
        {
            Debug.LogError("Trying to use a null quest item on slot.");
            return;
        }

        // usedItem must be set before the coroutine starts, because GetUsedItem and every step of
        // AnimateInteraction read it.
        usedItem = questItem.gameObject;
        Inventory.instance.UseItem(questItem.questItemID);
        StartCoroutine(AnimateInteraction());
    }

    public QuestItem GetUsedItem()
    {
        if (usedItem != null)
        {
            return usedItem.GetComponent<QuestItem>();
        }
        else
        {
            return null;
        }
    }

    public bool IsAnimating()
    {
        return animating;
    }

    /// <summary>
    /// With multiple splines, the entry of splines at the used item's ID position overwrites the
    /// spline field and is returned. Otherwise the single spline field is returned unchanged.
    /// </summary>
    CurvySpline GetSplineForItem(QuestItem qi)
    {
        if (hasMultipleSplines)
        {
            for (int i = 0; i < validQuestItems.Length; i++)
            {
                if (validQuestItems[i] == GetUsedItem().questItemID)
                {
                    spline = splines[i];
                }
            }
        }
        return spline;
    }

    IEnumerator AnimateInteraction()
    {
        int interactionIndex = -1;
        animating = true;

        //If the slot has different splines depending on which item you are using. Select appropriate spline.
        if (hasMultipleSplines)
        {
            // The first match wins, and its index drives the target, the spline and the callback
            // message below.
            for (int i = 0; i < validQuestItems.Length; i++)
            {
                if (validQuestItems[i] == GetUsedItem().questItemID)
                {
                    interactionIndex = i;
                    break;
                }
            }
            targetTransform = targetTransforms[interactionIndex];
            spline = splines[interactionIndex];
        }

        // The item is shown and its colliders are turned off for the whole animation. They come
        // back only at the end, and only if canBePickedUp is set.
        usedItem.SetActive(true);
        usedItem.GetComponent<QuestItem>().EnableColliders(false);

        //First, snap it into position
        while (Vector3.Distance(usedItem.transform.position, targetTransform.position) > 0.01f)
        {
            // Each frame closes a fraction of the remaining gap of deltaTime times
            // targetSnapSpeed. At 60 fps with speed 10 that is about 0.167, so 1 m shrinks by a
            // factor of 0.833 per frame and drops under 0.01 after about 26 frames. A fraction of
            // 1 or more makes Lerp snap at once.
            usedItem.transform.position = Vector3.Lerp(usedItem.transform.position, targetTransform.position, Time.deltaTime * targetSnapSpeed);
            usedItem.transform.rotation = Quaternion.Slerp(usedItem.transform.rotation, targetTransform.rotation, Time.deltaTime * targetSnapSpeed);

            yield return null;
        }
        // The loop stops up to 0.01 away, so the exact pose is set before the spline walk starts
        // from it.
        usedItem.transform.position = targetTransform.position;
        usedItem.transform.rotation = targetTransform.rotation;

        //Second, animate it down the slot
        SplineWalker splineWalker;
        // A fresh walker is added for each use and destroyed afterwards, so none is left on the
        // item.
        usedItem.AddComponent<SplineWalker>();
        splineWalker = usedItem.GetComponent<SplineWalker>();
        splineWalker.Spline = spline;
        splineWalker.Speed = splineSpeed;
        splineWalker.SetOrientation = splineSetsOrientation;
        // The loop ends only when TF equals 1f exactly.
        while (splineWalker.TF != 1f)
        {
            yield return null;
        }
        Destroy(splineWalker);

        // The slot's own interaction event fires only after the item has finished its path.
        base.Action(); //Perform the player actual event

        if (hasMultipleSplines && callbacks != null)
        {
            // The length check keeps a short callBackMessages array from throwing. Receivers
            // without that method are ignored.
            if (callBackMessages.Length > interactionIndex)
            {
                foreach (GameObject obj in callbacks)
                {
                    obj.SendMessage(callBackMessages[interactionIndex], SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        //Set the item to a child of this object for convenience of deactivating etc.
        usedItem.transform.parent = transform;

        var qi = usedItem.GetComponent<QuestItem>();
        qi.isUsedInGame = !deactivateItemWhenDone;

        //Deactivate usedItem
        if (deactivateItemWhenDone)
        {
            // The item stays a hidden child of the slot, which is what OnEnable and SetUsedItem
            // rely on later.
            usedItem.SetActive(false);
        }

        //Enable item colliders back again
        if (canBePickedUp)
        {
            // A pickable item is handed to overrideParentRoom if one is set, or else to the room
            // found for the slot.
            if (overrideParentRoom != null)
            {
                qi.SetParentRoom(overrideParentRoom);
            }
            else
            {
                qi.SetParentRoom(Utils.GetParentRoomForObject(gameObject));
            }
            qi.enabled = true;
            qi.EnableColliders(true);
        }

        // Cleared only when the coroutine runs to the end, so an interrupted coroutine leaves the
        // slot blocked.
        animating = false;
    }

    /// <summary>
    /// This overload checks whatever quest item the player is carrying.
    /// </summary>
    bool PlayerIsHoldingCorrectItem()
    {
        QuestItem item = Player.instance.GetCarriedQuestItem();
        return PlayerIsHoldingCorrectItem(item);
    }

    /// <summary>
    /// Returns whether or not the item corresponds with a usable quest item on this slot.
    /// </summary>
    bool PlayerIsHoldingCorrectItem(QuestItem qi)
    {
        if (qi != null)
        {
            for (int i = 0; i < validQuestItems.Length; i++)
            {
                if (validQuestItems[i] == qi.questItemID)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
