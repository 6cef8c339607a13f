/*
 * Lifts the player up box-shaped stairs. All StairTrigger instances share one static
 * highestActiveStair, and only that stair changes the player's velocity. Entering a stair whose
 * top is higher takes the claim over. Leaving the owning stair zeroes vertical velocity unless the
 * player is jumping, and ends climbing. Each frame, the owning stair checks whether the bottom of
 * the player's capsule touches its bounds and pushes the player upward until the foot is above the
 * box top.
 */
using UnityEngine;

public class StairTrigger : TriggerBase
{
    public float climbSpeed = 0.5f;

    private BoxCollider box;

    private static StairTrigger highestActiveStair;

    protected override void Start()
    {
        base.Start();
        box = GetComponent<BoxCollider>();

        if (box == null)
        {
            Debug.LogError("StairTrigger requires a BoxCollider!");
            Destroy(this);
        }
    }

    /// <summary>
    /// Releases the shared claim so that a disabled stair cannot keep the others from climbing.
    /// </summary>
    void OnDisable()
    {
        if (highestActiveStair == this)
        {
            highestActiveStair = null;
        }
    }

    public override void TriggerEnter(Collider other)
    {
        if (highestActiveStair == null || highestActiveStair.GetTop() < GetTop())
        {
            highestActiveStair = this;
            Player.instance.SetClimbingStairs(true);
            Player.instance.PlayFootStepSound(true, 1.1f); // play step sound while climbing
        }
    }

    public override void TriggerStay(Collider collider)
    {
        // Claim climbing if no stair currently holds it
        if (highestActiveStair == null)
        {
            highestActiveStair = this;
            Player.instance.SetClimbingStairs(true);
        }

        // Only climb the highest stair
        if (highestActiveStair != this)
            return;

        float radius = Player.instance.GetPlayerCapsule().GetRadius();
        // Center of the capsule's lower hemisphere, which the radius test below treats as the
        // foot.
        Vector3 footPos = Player.instance.transform.position - Vector3.up * (Player.instance.GetPlayerCapsule().GetHeight() * 0.5f - radius);
        Vector3 closestPoint = box.ClosestPointOnBounds(footPos);

        bool footCollided = Vector3.Distance(footPos, closestPoint) < radius;

        if (footCollided)
        {
            Vector3 vel = Player.instance.GetVelocity();
            float vel_y = vel.magnitude;

            if (footPos.y < GetTop())
            {
                // Example: with velocity (3,0,0), climbSpeed 0.5 and no running, y becomes 0.5.
                // The vector is then rescaled to length min(3, 0.5) = 0.5 in that new direction.
                vel.y = Mathf.Max(vel.y, Player.instance.IsRunning() ? (climbSpeed * Player.instance.GetRunSpeedMultiplier()) : climbSpeed);
                vel = vel.normalized * Mathf.Min(vel_y, climbSpeed);
                Player.instance.SetVelocity(vel);
            }
            else
            {
                // Standing above the top, vertical motion is cancelled so the player does not keep
                // rising, unless a jump is under way.
                if (!Player.instance.IsJumping())
                {
                    vel.y = 0;
                    Player.instance.SetVelocity(vel);
                }
            }
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (highestActiveStair == this)
        {
            if (!Player.instance.IsJumping())
            {
                Vector3 vel = Player.instance.GetVelocity();
                vel.y = 0;
                Player.instance.SetVelocity(vel);
            }
            Player.instance.SetClimbingStairs(false);
            highestActiveStair = null;
        }
    }

    public float GetTop()
    {
        Vector3 triggerPos = box.transform.position;
        // Example: position y 2, center y 0.5 and size y 1 give a top of 2 + 0.5 + 0.5 = 3.
        return (triggerPos.y + box.center.y) + box.size.y * 0.5f;
    }
}
