/*
 * Keeps a collectable leg frozen and unselectable until PickUp releases it, and saves whether it
 * has been released. InitPersistent locks the leg and registers it for saving; PickUp acts only
 * while the leg is still unselectable, making it selectable and non-kinematic and setting a stats
 * flag; Load restores selectability and sets kinematic from it.
 */
using UnityEngine;

public class FallenComputer : MonoBehaviour, IPersistent {

    public Collectable leg;

    public void InitPersistent()
    {
        leg.GetComponent<Rigidbody>().isKinematic = true;
        leg.selectable = false;
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    public void PickUp() {
        if (!leg.selectable) {
            leg.selectable = true;
            leg.GetComponent<Rigidbody>().isKinematic = false;
            StatsTracker.freePegLeg = true;
        }
    }

    public string GetUniqueID()
    {
        return "Lab_LegSelectable";
    }

    public System.Collections.Generic.Dictionary<string, string> GetSaveData()
    {
        System.Collections.Generic.Dictionary<string, string> retDict = new System.Collections.Generic.Dictionary<string, string>();
        SaveManager.SavePersistentBool(leg.selectable, "leg.selectable", ref retDict);
        return retDict;
    }

    public void Load(System.Collections.Generic.Dictionary<string, string> data)
    {
        leg.selectable = SaveManager.LoadPersistentBool("leg.selectable", ref data);
        // Kinematic is always the inverse of selectable, matching the locked and released states.
        leg.GetComponent<Rigidbody>().isKinematic = !leg.selectable;
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;

    }

}
