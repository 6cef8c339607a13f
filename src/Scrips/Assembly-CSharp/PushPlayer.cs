/*
 * Applies a constant world-space push, scaled by frame time, to the player each frame they stay in
 * this trigger. Entering turns off head-bob's use of actual velocity and leaving turns it back on.
 * All three events are skipped while the component is disabled or the player reports a
 * physics-matrix update.
 */
using UnityEngine;

public class PushPlayer : MonoBehaviour
{
    public Vector3 force = Vector3.zero;

    private void OnTriggerEnter(Collider other)
    {
        if (base.enabled && other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix())
        {
            FirstPersonHeadBob.useActualVel = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (base.enabled && other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix())
        {
            FirstPersonHeadBob.useActualVel = true;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (base.enabled && other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix())
        {
            Player.instance.Push(this.force * Time.deltaTime);
        }
    }
}
