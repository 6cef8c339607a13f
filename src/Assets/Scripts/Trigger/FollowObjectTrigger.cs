/*
 * Makes the follower copy the position, and optionally the rotation, of a collider that entered
 * the trigger. LateUpdate does the copying each frame, so it runs after the Update calls that
 * moved the target.
 */
using UnityEngine;

public class FollowObjectTrigger : TriggerBase
{
    public GameObject follower;
    public bool followRotation;
    public bool resetOnDisable;

    private Transform targetTransform;
    /// <summary>
    /// Captured in Awake, so follower must be assigned by then. It is restored on disable only when
    /// resetOnDisable is set.
    /// </summary>
    private Vector3 originalPos = Vector3.zero;

    public override void Awake()
    {
        base.Awake();
        originalPos = follower.transform.position;
    }

    private void OnDisable()
    {
        if (resetOnDisable)
        {
            follower.transform.position = originalPos;
        }
    }

    public override void TriggerEnter(Collider other)
    {
        // Later entries are ignored while a target is held, but any exit clears it.
        if (targetTransform == null)
        {
            targetTransform = other.transform;
        }
    }

    public override void TriggerExit(Collider other)
    {
        targetTransform = null;
    }

    void LateUpdate()
    {
        if (targetTransform != null)
        {
            follower.transform.position = targetTransform.position;

            if (followRotation)
            {
                follower.transform.rotation = targetTransform.rotation;
            }
        }
    }
}
