/*
 * Drives a lifter whose grabbers carry an object up and down. Awake parents the grabbed object
 * under the grabbers so it follows their animated position. Ascend and Descend each start the
 * animation only from their own rest end.
 */
using UnityEngine;

public class GFCLifter : MonoBehaviour {

    public AnimateLocalPosition grabbers;
    public Transform grabbedObject;

    private void Awake() {

        if(grabbedObject != null) {

            if(grabbedObject.gameObject.isStatic) {
                Debug.LogError("Invalid grabbed object in GFC Lifter: The object can't be static.", gameObject);
            }
            if(grabbedObject.GetComponent<Rigidbody>() == null) {
                Debug.LogError("Invalid grabbed object in GFC Lifter: The object doesn't have a rigidbody.", gameObject);
            }

            grabbedObject.parent = grabbers.transform;

        }

    }

    #region Animations

    public void Ascend() {

        // Ascend runs only when the grabbers are idle with phase at most 0.01. Mid-travel or at
        // the other end, it only plays the call sound.
        if(!grabbers.IsAnimating() && grabbers.GetAnimationPhase() <= 0.01f) {

            grabbers.StartAnimating(false);
            Sound.PlaySound("cargo_crate_lifter_up", grabbers.gameObject);
            
        } else {

            Sound.PlaySound("elevator_call", grabbers.gameObject);

        }

    }

    public void Descend() {

        // Mirrors Ascend: the grabbers must be idle with phase at least 0.99.
        if(!grabbers.IsAnimating() && grabbers.GetAnimationPhase() >= 0.99f) {

            grabbers.StartAnimating(true);
            Sound.PlaySound("cargo_crate_lifter_down", grabbers.gameObject);
            
        } else {

            Sound.PlaySound("elevator_call", grabbers.gameObject);

        }

    }

    #endregion Animations

}
