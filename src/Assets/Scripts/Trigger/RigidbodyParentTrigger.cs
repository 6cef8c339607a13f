/*
 * Carries Collectable or Punchable rigidbodies along with a moving object. While such a body stays
 * inside the trigger, it is parented to parentToSet. It is also made kinematic whenever it is at
 * rest and the trigger moved during the last frame. Update records that per-frame movement into
 * move, which TriggerStay reads. TriggerExit clears the kinematic flag only on bodies this trigger
 * froze, then reparents them under the trigger's own parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class RigidbodyParentTrigger : TriggerBase
{
    public List<Rigidbody> rbs = new List<Rigidbody>();
    /// <summary>
    /// Bodies that this trigger itself made kinematic; they still pass IsValidRigidbody, so they
    /// can be unfrozen on exit.
    /// </summary>
    private HashSet<Rigidbody> frozen = new HashSet<Rigidbody>();

    public Transform parentToSet;

    Vector3 prevPos;

    Vector3 move;

    protected override void Start()
    {
        base.Start();
        if (parentToSet == null)
        {
            parentToSet = transform;
        }

        prevPos = transform.position;
    }

    public override void TriggerStay(Collider other)
    {
        if (IsValidRigidbody(other))
        {
            if (!rbs.Contains(other.attachedRigidbody))
            {
                rbs.Add(other.attachedRigidbody);
            }
            other.attachedRigidbody.transform.parent = parentToSet;

            other.attachedRigidbody.isKinematic = other.attachedRigidbody.velocity.sqrMagnitude == 0.0f && move.sqrMagnitude > 0;
            if (other.attachedRigidbody.isKinematic) frozen.Add(other.attachedRigidbody); else frozen.Remove(other.attachedRigidbody);
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (IsValidRigidbody(other))
        {
            rbs.Remove(other.attachedRigidbody);
            if (frozen.Remove(other.attachedRigidbody))
            {
                other.attachedRigidbody.isKinematic = false;
            }
            other.attachedRigidbody.transform.parent = transform.parent;
        }
    }

    private bool IsValidRigidbody(Collider c)
    {
        return c.attachedRigidbody != null && (!c.attachedRigidbody.isKinematic || frozen.Contains(c.attachedRigidbody)) && (c.attachedRigidbody.GetComponent<Collectable>() != null || c.attachedRigidbody.GetComponent<Punchable>() != null);
    }

    void Update()
    {
        // Displacement since the previous frame, which stays zero while the trigger is still.
        move = (transform.position - prevPos);
        prevPos = transform.position;
    }
}
