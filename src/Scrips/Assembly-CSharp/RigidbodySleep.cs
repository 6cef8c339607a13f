/*
 * Holds a Rigidbody asleep until its transform moves or it is hit, then disables itself. Each
 * instance that finds a body joins a static list. Gravity calls GravityWillChange then
 * GravityChanged on that list, so bodies that slept before a gravity change are put back to sleep.
 * Disabling and re-enabling the component keeps a sleeping or kinematic body asleep. Sleep does
 * nothing while PhysicsState.instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class RigidbodySleep : MonoBehaviour
{
    public static List<RigidbodySleep> rbsList = new List<RigidbodySleep>();

    public static List<RigidbodySleep> rbsMarked = new List<RigidbodySleep>();

    [HideInInspector]
    public Rigidbody rb;

    public bool sleepInEnable;

    private bool wasSleepingInDisable;

    private bool isSleeping;

    private void Awake()
    {
        if (rb == null)
        {
            rb = this.GetComponent<Rigidbody>();
        }

        if (rb == null)
        {
            Destroy(this);
            return;
        }

        this.Sleep();
        rbsList.Add(this);
    }

    private void Start()
    {
        // Repeating Sleep in Start clears transform.hasChanged again after any movement during
        // other components' Awake.
        this.Sleep();
    }

    private void OnEnable()
    {
        if (rb != null && this.wasSleepingInDisable)
        {
            this.Sleep();
        }
    }

    private void OnDisable()
    {
        if (rb != null)
        {
            // Kinematic counts as sleeping here, so such bodies are sent back to sleep when
            // re-enabled.
            wasSleepingInDisable = rb.IsSleeping() || rb.isKinematic;
        }
    }

    public static void GravityWillChange()
    {
        // Only bodies asleep before the change are marked; awake ones are left to react to the new
        // gravity.
        rbsMarked.Clear();
        foreach (var rbs in rbsList)
        {
            if (rbs.rb != null && rbs.rb.IsSleeping())
            {
                rbsMarked.Add(rbs);
            }
        }
    }

    public static void GravityChanged()
    {
        foreach (var rbs in rbsMarked)
        {
            if (rbs != null && rbs.rb != null)
            {
                rbs.rb.Sleep();
            }
        }

        rbsMarked.Clear();
    }

    public void RigidbodyChanged()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void Sleep()
    {
        if (PhysicsState.instance != null)
        {
            return;
        }

        this.isSleeping = true;
        // Clearing hasChanged lets FixedUpdate treat any later transform change as a cue to wake
        // up.
        this.transform.hasChanged = false;
    }

    public void WakeUp()
    {
        this.isSleeping = false;
        // Disabling stops FixedUpdate, so rb.Sleep is no longer forced each step.
        this.enabled = false;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (rb.IsSleeping() || rb.isKinematic)
        {
            WakeUp();
        }
    }

    void FixedUpdate()
    {
        if (transform.hasChanged)
        {
            WakeUp();
        }

        if (isSleeping && rb != null)
        {
            rb.Sleep();
        }
    }
}
