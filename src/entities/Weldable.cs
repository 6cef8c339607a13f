/*
 * Marks an object as welded and, if it has a Rigidbody, freezes its rotation and gravity.
 */
using UnityEngine;

public class Weldable : MonoBehaviour {
    public bool welded = false;

    void Awake() {

    }

    public void Weld() {
        welded = true;

        if(GetComponent<Rigidbody>()) {
            GetComponent<Rigidbody>().freezeRotation = true;
            GetComponent<Rigidbody>().useGravity = false;
        }
    }
}
