/*
 * Pushes rigidbodies that stay inside this trigger, adding localForceToAdd, turned from local into
 * world space, as a velocity change on every OnTriggerStay, so mass does not matter. A collider
 * without its own Rigidbody pushes the one found in a parent.
 */
using UnityEngine;

public class PushRigidbodies : MonoBehaviour
{
    public Vector3 localForceToAdd = Vector3.forward;

    private void Start()
    {
    }

    private void OnTriggerStay(Collider other)
    {
        // Unity still sends trigger messages to a disabled component, so this check stops the push
        // while it is switched off.
        if (enabled)
        {
            if (other.GetComponent<Rigidbody>())
            {
                other.GetComponent<Rigidbody>().AddForce(transform.TransformDirection(localForceToAdd), ForceMode.VelocityChange);
            }
            else if (other.GetComponentInParent<Rigidbody>())
            {
                other.GetComponentInParent<Rigidbody>().AddForce(transform.TransformDirection(localForceToAdd), ForceMode.VelocityChange);
            }
        }
    }
}
