/*
 * Lets a hinged body be pushed only once it has swung open or its child handle is nearly complete.
 * Update measures the unsigned angle from the rotation cached in Awake and sets selectable from
 * it. Interact first adjusts the hinge's lower limit, then, while open, turns horizontal pointer
 * or stick input into a force along forceDirection and an optional torque.
 */
using UnityEngine;

public class HandleInteraction : PhysicsForceInteraction
{
    HingeJoint hinge;

    public float openAngleLimit = 3f;
    public float requiredHandlePercentage = 0.9f;

    private GeneralInteraction handle;
    private float openAngle;
    private Quaternion startRotation;

    public override void Awake()
    {
        base.Awake();

        handle = GetComponentInChildren<GeneralInteraction>();
        hinge = GetComponent<HingeJoint>();
        startRotation = transform.rotation;
    }

    protected override void Update()
    {
        base.Update();

        // Quaternion.Angle is unsigned, so swinging either way from the start rotation counts as
        // opening.
        openAngle = Quaternion.Angle(startRotation, transform.rotation);
        if (IsOpen())
            selectable = true;
        else
            selectable = false;
    }

    public override void Interact()
    {
        // Past the handle threshold the hinge minimum drops to 0; otherwise, once openAngle
        // exceeds openAngleLimit, the minimum is raised to that limit, e.g. limit 3, angle 5,
        // handle 0.5 gives min 3.
        if (handle.GetCompletionPercentage() > requiredHandlePercentage)
        {
            var limits = hinge.limits;
            limits.min = 0f;
            hinge.limits = limits;
        }
        else if (openAngle > openAngleLimit)
        {
            var limits = hinge.limits;
            limits.min = openAngleLimit;
            hinge.limits = limits;
        }

        if (IsOpen())
        {
            highlightPower += 10f * Time.deltaTime;

            float inputX = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2f; ;
            float inputY = Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2f;

            if (invertXInput)
                inputX = -inputX;
            if (invertYInput)
                inputY = -inputY;

            // Force scales with horizontal input alone and can be negative, pushing the body the
            // other way.
            float forceAmt = inputX;
            Vector3 force = !directionIsLocal ? forceDirection : transform.TransformDirection(forceDirection);

            GetComponent<Rigidbody>().AddForce(force * forceAmt * forceMultiplier);

            // Eventually start force interractions
            if (torqueForce.sqrMagnitude > 0f)
            {
                GetComponent<Rigidbody>().AddRelativeTorque(torqueForce * Time.deltaTime * forceAmt);
            }
        }
    }

    bool IsOpen()
    {
        // Uses 90% of the limit, so the default 3 reports open from 2.7 degrees, before Interact
        // raises the hinge minimum at 3.
        return openAngle > openAngleLimit*0.9f || handle.GetCompletionPercentage() > requiredHandlePercentage;
    }
}
