/*
 * Acts as a socket that a wire can plug into. While the socket is free, any wire inside its
 * trigger is snapped to targetPosition and the socket is marked reserved. When that wire leaves,
 * the socket is freed. A plug or unplug plays a sound and sends the same message to messageObject.
 * Only the reserved flag is saved.
 */
using UnityEngine;
using System.Collections.Generic;

public class WireTarget : MonoBehaviour, IPersistent {
    public Transform targetPosition = null;

    bool reserved = false;
    WireInteraction connectedWire = null;
    public GameObject messageObject = null;
    public string message = null;
    public WireInteraction initialConnectedWire = null;

    string saveId;

    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {
        Dictionary<string, string> data = new Dictionary<string, string>();

        SaveManager.SavePersistentBool(reserved, "reserved", ref data);

        return data;
    }

    public void Load(Dictionary<string, string> data) {
        reserved = SaveManager.LoadPersistentBool("reserved", ref data);
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public void InitPersistent() {
        GetComponent<BoxCollider>().enabled = false;
        // Invoke finds EnableCollisions by its name, so renaming that method breaks this re-enable
        // three seconds later.
        Invoke("EnableCollisions", 3f);

        // The id depends on the object's full hierarchy path, so moving or renaming the object
        // changes it.
        saveId = "wiretarget_" + Utils.GetFullPathToObject(this.gameObject, ".").GetStableHashCode();
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    void EnableCollisions() {
        GetComponent<BoxCollider>().enabled = true;
    }

    void Start() {
        if(initialConnectedWire != null) {
            initialConnectedWire.SetSlotTarget(targetPosition.position);
            connectedWire = initialConnectedWire;
            reserved = true;
        }
    }

    void OnDestroy() {
        SaveManager.RemovePersistentObject(this);
    }

    /// <summary>
    /// Because this uses stay rather than enter, a wire already inside the trigger plugs in once
    /// the socket becomes free.
    /// </summary>
    void OnTriggerStay(Collider other) {
        if(!reserved && other.GetComponent<WireInteraction>() != null) {
            other.GetComponent<WireInteraction>().SetSlotTarget(targetPosition.position);

            connectedWire = other.GetComponent<WireInteraction>();
            reserved = true;

            Sound.PlaySound("wire_puzzle_plug_cord", gameObject, 0.3f);

            messageObject.SendMessage(message);
        }
    }

    void OnTriggerExit(Collider other) {
        WireInteraction wire = other.GetComponent<WireInteraction>();
        // After Load sets reserved with no connected wire, any wire leaving the trigger frees the
        // socket.
        if(wire != null && (connectedWire == null || wire == connectedWire)) {
            connectedWire = null;
            reserved = false;

            Sound.PlaySound("wire_puzzle_unplug_cord", gameObject, 0.3f);

            messageObject.SendMessage(message);
        }
    }
    
    public bool IsReserved() {
        return reserved;
    }
}
