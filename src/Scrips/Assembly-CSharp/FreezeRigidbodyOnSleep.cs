/*
 * Swaps a sibling Rigidbody's constraints to a configured set on the physics step it is first
 * found asleep. Other code can restore the constraints captured at Start, or reapply the sleep
 * set, on demand; the freezed flag records which set this component applied last.
 */
using UnityEngine;

public class FreezeRigidbodyOnSleep : MonoBehaviour
{
    public RigidbodyConstraints constraintsOnSleep = RigidbodyConstraints.FreezeAll;

    private RigidbodyConstraints normalContraints;

    private bool freezed;

    private bool wasSleeping;

    private void Start()
    {
        if (GetComponent<Rigidbody>() == null)
        {
            Debug.Log(GetType() + " No rigidbody found!");
            Destroy(this);
        }

        // Captured only once, so UnFreeze restores this value and ignores constraint changes made
        // elsewhere after Start.
        normalContraints = GetComponent<Rigidbody>().constraints;
    }

    private void FixedUpdate()
    {
        bool isSleeping = GetComponent<Rigidbody>().IsSleeping();
        // Acts only on the awake-to-asleep edge, so a body that stays asleep is not frozen again
        // every step after UnFreeze.
        if (isSleeping && !wasSleeping)
        {
            GetComponent<Rigidbody>().constraints = constraintsOnSleep;
            freezed = true;
        }

        wasSleeping = isSleeping;
    }

    public void UnFreeze()
    {
        GetComponent<Rigidbody>().constraints = normalContraints;
        freezed = false;
    }

    public void Freeze()
    {
        GetComponent<Rigidbody>().constraints = constraintsOnSleep;
        freezed = true;
    }

    public bool IsFreezed()
    {
        return freezed;
    }
}
