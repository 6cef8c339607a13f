/*
 * Makes the Rigidbody of anything entering this trigger kinematic, which stops it where it is.
 */
using UnityEngine;

public class StopRigidbodyFall : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        other.attachedRigidbody.isKinematic = true;
    }
}
