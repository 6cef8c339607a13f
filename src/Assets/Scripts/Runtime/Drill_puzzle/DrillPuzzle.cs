/*
 * Using the handle frees the broken bit, which becomes selectable and physical, turns on its snap
 * position, and makes the handle unselectable.
 */
using UnityEngine;

public class DrillPuzzle : MonoBehaviour {
    public CollectableSnapPosition drillSnapPos;
    public Collectable brokenBit;
    public GeneralInteraction handle;
	
    public void UseHandle()
    {
        drillSnapPos.enabled = true;
        brokenBit.selectable = true;
        brokenBit.GetComponent<Rigidbody>().isKinematic = false;
        brokenBit.GetComponent<RigidbodySleep>().enabled = false;
        handle.selectable = false;
    }
}
