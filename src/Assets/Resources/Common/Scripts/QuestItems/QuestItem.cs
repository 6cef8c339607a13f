/*
 * Turns a collectable into a quest item with an ID, a type and an inventory group. The first
 * instance's Awake registers every QuestItem under RoomManager, inactive ones too, in the static
 * ids and items sets. It removes the component from any later item whose ID was already seen, and
 * OnDestroy unregisters non-duplicates. Each item is also made kinematic, given an amber highlight
 * and given a looping ping-pong local-position animation. Picking it up sets StatsTracker flags
 * for keys, restores its scale and can play a discovery voice line.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestItem : Collectable
{

    public enum ID
    {
        UNDEFINED = 0,

        //Rama Gang
        RAMA_TOKEN_1 = 10,
        RAMA_TOKEN_2 = 11,
        RAMA_TOKEN_3 = 12,
        RAMA_TOKEN_4 = 13,
        RAMA_TOKEN_5 = 14,
        RAMA_TOKEN_6 = 15,
        RAMA_TOKEN_7 = 16,
        RAMA_TOKEN_8 = 17,
        RAMA_TOKEN_9 = 18,
        RAMA_TOKEN_10 = 19,
        RAMA_TOKEN_11 = 20,
        RAMA_TOKEN_12 = 21,

        //Lab Keys
        LAB_KEY_1 = 30,
        LAB_KEY_2 = 31,
        LAB_KEY_3 = 32,

        //Dorm Room Keys
        DORM_ROOM_KEY_TECHNICIAN = 50,
        DORM_ROOM_KEY_LEADER = 51,
        DORM_ROOM_KEY_DOCTOR = 52,
        DORM_ROOM_KEY_RESEARCHER = 53,
        DORM_ROOM_KEY_PHYSICIAN = 54,

        //Audio tapes
        AUDIO_TAPE_1 = 70,
        AUDIO_TAPE_3 = 72,
        AUDIO_TAPE_4 = 73,
        AUDIO_TAPE_5 = 74,
        AUDIO_TAPE_6 = 75,
        AUDIO_TAPE_7 = 76,
        AUDIO_TAPE_2 = 77,
        AUDIO_TAPE_8 = 78,
        AUDIO_TAPE_9 = 79,
        AUDIO_TAPE_10 = 80,
        AUDIO_TAPE_11 = 81,
        AUDIO_TAPE_12 = 82,
        AUDIO_TAPE_13 = 83,

        //Projector cassette
        PROJECTOR_CASETTE_1 = 90,
        PROJECTOR_CASETTE_2 = 91,
        PROJECTOR_CASETTE_3 = 92,
        PROJECTOR_CASETTE_4 = 93,
        PROJECTOR_CASETTE_5 = 94,

        //Panel guides
        PANEL_GUIDE = 100,

        //Door controls etc.
        DOOR_CONTROL_PANEL = 101,
        CRUDE_MAP = 102,

        //Light versions of the audio tapes.
        AUDIO_TAPE_LIGHT_1 = 110,
        AUDIO_TAPE_LIGHT_2 = 111,
        AUDIO_TAPE_LIGHT_3 = 112,
        AUDIO_TAPE_LIGHT_4 = 113,
        AUDIO_TAPE_LIGHT_5 = 114,
        AUDIO_TAPE_LIGHT_6 = 115,
        AUDIO_TAPE_LIGHT_7 = 116,
        AUDIO_TAPE_LIGHT_8 = 117,
        AUDIO_TAPE_LIGHT_9 = 118,
        AUDIO_TAPE_LIGHT_10 = 119,
        AUDIO_TAPE_LIGHT_11 = 120,
        AUDIO_TAPE_LIGHT_12 = 121,
        AUDIO_TAPE_LIGHT_13 = 122,
    }

    /// <summary>
    /// OnPickup uses this to choose which StatsTracker flags to test.
    /// </summary>
    public enum Type
    {
        UNDEFINED = 0,
        RAMA_TOKEN = 10,
        LAB_KEY = 20,
        DORM_ROOM_KEY = 30,
        AUDIO_TAPE = 40,
        PROJECTOR_CASSETTE = 50
    }

    public enum InventoryGroupId
    {
        NO_GROUP,
        RAMA_TOKENS,
        PROJECTOR_CASSETTES,
        KEYCARDS,
        LAB_KEYS,
        AUDIO_TAPES_DARK,
        AUDIO_TAPES_LIGHT
    }

    public ID questItemID;
    public Type questItemType;
    public InventoryGroupId inventoryGroup;

    public bool isInventoryItem = true;
    public float meanDistanceInInventoryGroup = 0.1f;

    public bool used;
    /// <summary>
    /// Gates the discovery voice line in OnPickup. Nothing in this class clears it.
    /// </summary>
    public bool notYetStashed = true;

    public bool saveGameOnPickup;

    /// <summary>
    /// OnPickup restores this scale onto the transform.
    /// </summary>
    public Vector3 originalScale = Vector3.one;

    /// <summary>
    /// Marks an instance whose ID was already registered, so that its OnDestroy leaves the first
    /// holder's entry in the sets.
    /// </summary>
    private bool duplicate;

    // Keeps track of quest items that has been checked for duplicate ids
    public static HashSet<ID> ids = new HashSet<ID>();
    public static HashSet<QuestItem> items = new HashSet<QuestItem>();
    /// <summary>
    /// Only an Awake that runs while this is false performs the registry scan.
    /// </summary>
    public static bool isInited = false;

    [HideInInspector]
    public InventoryStashAnimation stashAnimaion;

    [HideInInspector]
    public AnimateLocalPosition localPosAnim;

    [HideInInspector]
    public Vector3 pickupPosition = new Vector3();

    /// <summary>
    /// QuestItemSlot.HandAction writes this when the item is placed by hand.
    /// </summary>
    [HideInInspector]
    public float lastHandControlDistance = 0.0f;

    public override void Awake()
    {
        // The item type is set before base.Awake runs.
        itemType = ITEMTYPE.QUEST;

        base.Awake();

        // Outside play mode only the type and base setup run. The registry, physics and animation
        // changes below are skipped.
        if (!Application.isPlaying)
        {
            return;
        }



        if (!isInited)
        {
            // Passing true includes inactive objects. For example, if two objects both carry
            // LAB_KEY_1, the one earlier in this array is registered and the later one is logged,
            // flagged and has its component destroyed.
            var questItems = RoomManager.instance.GetComponentsInChildren<QuestItem>(true);
            for (int i = 0; i < questItems.Length; i++)
            {
                if (ids.Contains(questItems[i].questItemID))
                {
                    Debug.LogError("Duplicate quest item! " + questItems[i].questItemID + "(" + questItems[i].gameObject.name + ")", questItems[i].gameObject);
                    questItems[i].duplicate = true;
                    // Only the QuestItem component is destroyed, not its GameObject. Its OnDestroy
                    // sees duplicate set and skips the removal.
                    Destroy(questItems[i]);
                }
                else
                {
                    ids.Add(questItems[i].questItemID);
                    items.Add(questItems[i]);
                }
            }

            isInited = true;
        }

        SetHighlightSettings(new Color(1f, 0.75f, 0.2f));

        // Quest items start kinematic, and any RigidbodySleep is removed.
        GetComponent<Rigidbody>().isKinematic = true;
        if (GetComponent<RigidbodySleep>())
        {
            Destroy(GetComponent<RigidbodySleep>());
        }

        //Animate
        stashAnimaion = GetComponent<InventoryStashAnimation>();

        localPosAnim = GetComponent<AnimateLocalPosition>();
        if (localPosAnim == null)
        {
            // An animator added here gets smooth, looping ping-pong defaults. One already on the
            // object keeps its own settings.
            localPosAnim = gameObject.AddComponent<AnimateLocalPosition>();

            localPosAnim.type = SimpleAnimator.AnimationType.PING_PONG;
            localPosAnim.loop = true;
            localPosAnim.smooth = true;
            localPosAnim.startSmoothMode = SimpleAnimator.SmoothMode.QUADRATIC;
            localPosAnim.endSmoothMode = SimpleAnimator.SmoothMode.QUADRATIC;
        }
    }

    void OnEnable()
    {
        UpdateRenderers();
    }

    protected override void Start()
    {
        base.Start();

        // With the inventory active, inventory quest items cannot be thrown.
        if (Inventory.instance != null && Inventory.instance.inventoryEnabled && isInventoryItem)
        {
            throwable = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (!duplicate)
        {
            ids.Remove(questItemID);
            items.Remove(this);
        }
    }

    public override void SetParentRoom(Room room, bool makeParentChildConnection = true)
    {
        // While the inventory is enabled and already holds this ID, room reassignment is ignored.
        if (Inventory.instance.inventoryEnabled == false || !Inventory.instance.HasItem(questItemID))
        {
            base.SetParentRoom(room, makeParentChildConnection);
        }
    }

    public override bool UseInventory()
    {
        return isInventoryItem;
    }

    public override void OnPickup()
    {
        if (questItemType == QuestItem.Type.LAB_KEY) // Lab key gang
        {
            if (questItemID == ID.LAB_KEY_1) { StatsTracker.key_red = true; }
            if (questItemID == ID.LAB_KEY_2) { StatsTracker.key_green = true; }
            if (questItemID == ID.LAB_KEY_3) { StatsTracker.key_blue = true; }
        }

        if (questItemType == QuestItem.Type.DORM_ROOM_KEY) // Dorm R00m Key Gang
        {
            if (questItemID == ID.DORM_ROOM_KEY_DOCTOR) { StatsTracker.keycard_doc = true; }
            if (questItemID == ID.DORM_ROOM_KEY_LEADER) { StatsTracker.keycard_leader = true; }
            if (questItemID == ID.DORM_ROOM_KEY_PHYSICIAN) { StatsTracker.keycard_physican = true; }
            if (questItemID == ID.DORM_ROOM_KEY_RESEARCHER) { StatsTracker.keycard_researcher = true; }
            if (questItemID == ID.DORM_ROOM_KEY_TECHNICIAN) { StatsTracker.keycard_technican = true; }
        }

        base.OnPickup();

        //Unstash the item
        transform.localScale = originalScale;

        // Records where the item was when it was picked up.
        pickupPosition = transform.position;

        //Check if it's the first time it's picked up
        if (notYetStashed)
        {
            //Play the player voice
            PlayerVoice.Play(
                Global.isFemale ? "female_quest_item_discovered" : "male_quest_item_discovered", 0.3f,
                0.4f);
        }
    }

    /// <summary>
    /// Inspector overrides win. Otherwise the quest open hand is used for targeting and the closed
    /// hand for use.
    /// </summary>
    public override void InitializeIcons()
    {
        //Set icons
        if (overrideTargetIcon != Crosshair.HandIconType.undefined)
        {
            targetIcon = overrideTargetIcon;
        }
        else
        {
            targetIcon = Crosshair.HandIconType.handOpenQuest;
        }


        if (overrideUseIcon != Crosshair.HandIconType.undefined)
        {
            useIcon = overrideUseIcon;
        }
        else
        {
            useIcon = Crosshair.HandIconType.handClosed;
        }
    }


}
