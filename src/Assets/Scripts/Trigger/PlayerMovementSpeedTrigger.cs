/*
 * Applies a walking speed multiplier to the player while inside the zone and restores 1 on exit.
 */
using UnityEngine;

public class PlayerMovementSpeedTrigger : TriggerBase
{
    public bool onlyWithForwardDir;
    public float movementMultiplier = 0.5f;

    public override void TriggerStay(Collider collider)
    {
        // With onlyWithForwardDir set, the multiplier applies only while walking along the
        // trigger's forward axis (positive dot product). Otherwise it is reset to 1.
        if (!onlyWithForwardDir || Vector3.Dot(transform.forward, Player.instance.GetWalkingVelocity()) > 0.0f)
        {
            Player.instance.SetMovementMultiplier(movementMultiplier);
        }
        else
        {
            Player.instance.SetMovementMultiplier(1.0f);
        }
    }

    public override void TriggerExit(Collider other)
    {
        Player.instance.SetMovementMultiplier(1.0f);
    }
}
