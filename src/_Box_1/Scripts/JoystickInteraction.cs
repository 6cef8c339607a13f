/*
 * Turns mouse, gamepad or tracked-hand movement into two clamped angles, xRot and zRot, adds them
 * to a transform's starting Euler angles and reports them as normalized stick readings.
 * StartInteraction freezes camera movement and cancels any running return; Interact updates the
 * angles on each call; StopInteraction restores the camera and, if returnToCenter is set, starts
 * ResetAngle to ease both angles back to zero. Start must run first, since it caches the original
 * rotation and the two world directions used to read hand motion.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class JoystickInteraction : NaturalInteraction
{
    public enum Axis
    {
        XAxis,
        YAxis,
        ZAxis
    }

    public Transform targetTransform;

    public bool xAxis = true;
    public bool zAxis = true;

    /// <summary>
    /// These pick which local Euler component each angle is added to, through RouteAngle.
    /// </summary>
    public Axis xTarget;
    public Axis zTarget = Axis.ZAxis;

    public float xRange;
    public float zRange;
    public float sensitivity = 30f;
    public bool returnToCenter = true;
    public float returnSpeed = 60f;
    public bool swapAxisInput = false;
    public bool swapAxisOutput = false;
    public bool isCircular = false;

    public bool swapHandAxisVert = false;
    public bool swapHandAxisHori = false;
    public bool swapHandAxis = false;

    /// <summary>
    /// Current deflection in degrees, kept within ±xRange and ±zRange.
    /// </summary>
    private float xRot;
    private float zRot;
    private Vector3 origEuler;

    private Vector3 forwBackVector;
    private Vector3 rightLeftVector;

    protected override void Start()
    {
        base.Start();
        origEuler = targetTransform != null ? targetTransform.localEulerAngles : transform.localEulerAngles;

        // Built from a one-hot vector, so zTarget ZAxis gives the parent's local (0,0,1) in world
        // space; requires a parent.
        forwBackVector = transform.parent.TransformVector(new Vector3(zTarget == Axis.XAxis ? 1f : 0f, zTarget == Axis.YAxis ? 1f : 0f, zTarget == Axis.ZAxis ? 1f : 0f));
        rightLeftVector = transform.parent.TransformVector(new Vector3(xTarget == Axis.XAxis ? 1f : 0f, xTarget == Axis.YAxis ? 1f : 0f, xTarget == Axis.ZAxis ? 1f : 0f));
    }

    public float GetHorizontal()
    {
        // A zero range keeps the angle at 0 and 0/0 is NaN, which is reported as 0.
        float ret = swapAxisOutput ? zRot / zRange : xRot / xRange;
        return float.IsNaN(ret) ? 0f : ret;
    }

    public float GetVertical()
    {
        float ret = swapAxisOutput ? xRot / xRange : zRot / zRange;
        return float.IsNaN(ret) ? 0f : ret;
    }

    public override bool StartInteraction(Hand interactHand = null)
    {
        base.StartInteraction(interactHand);
        SetPlayerCameraMovement(false);
        // Stops a running return so it does not pull against new input.
        StopCoroutine("ResetAngle");
        return true;
    }

    public override void Interact()
    {
        base.Interact();
        UpdateAngle();
    }

    public override void StopInteraction()
    {
        base.StopInteraction();
        SetPlayerCameraMovement(true);

        if (returnToCenter)
            StartCoroutine("ResetAngle");
    }

    void UpdateAngle()
    {
        float inputX = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2f; ;
        float inputY = Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2f;

        if (hand != null)
        {
            
            // Vertical input takes its size from world X distance and its sign from the projection
            // onto forwBackVector; horizontal uses world Z distance and rightLeftVector.
            float dist = Mathf.Abs(startInteractionPos.x - hand.transform.position.x);

            float val = Vector3.Dot(forwBackVector, hand.transform.position - startInteractionPos);
            inputY = dist * (val > 0f ? 1f : -1f);

            dist = Mathf.Abs(startInteractionPos.z - hand.transform.position.z);

            val = Vector3.Dot(rightLeftVector, hand.transform.position - startInteractionPos);
            inputX = dist * (val > 0f ? 1f : -1f);

            // multiplier for a better feel
            inputY *= 8f;
            inputX *= 8f;

            // Based on being placed in wall or ground
            inputY *= (swapHandAxisVert) ? -1f : 1f;
            inputX *= (swapHandAxisHori) ? -1f : 1f;

            // The swap comes after the sign flips, so each flip acts on its unswapped channel.
            if (swapHandAxis)
            {
                float temp = inputY;
                inputY = inputX;
                inputX = temp;
            }
        }
        else if(Singleton<ControlMethod>.instance.lastControllerUsed == ControlMethod.Controller.JOYPAD && inputX<=0.1f && inputX >= -0.1f && inputY<=0.1f && inputY >= -0.1f)
        {
            // With a joypad and both inputs within ±0.1, the angles recentre while held, e.g.
            // returnSpeed 60 at a 0.02 s frame moves 1.2 degrees.
            xRot = TowardsZero(xRot, returnSpeed * Time.deltaTime);
            zRot = TowardsZero(zRot, returnSpeed * Time.deltaTime);
        }

        // Runs after hand handling, so it applies to every input source.
        if (swapAxisInput)
        {
            float t = inputX;
            inputX = inputY;
            inputY = t;
        }
        // E.g. sensitivity 30, input 1 and a 0.02 s frame add 0.6 degrees, capped at the range.
        if (xAxis)
            xRot = Mathf.Clamp(xRot + inputX * sensitivity * Time.deltaTime, -xRange, xRange);
        if (zAxis)
            zRot = Mathf.Clamp(zRot + inputY * sensitivity * Time.deltaTime, -zRange, zRange);

        float xAngle = xRot;
        float zAngle = zRot;

        if (isCircular)
        {
            // Caps the normalized pair at unit length: ranges 20 with both angles 20 give (1,1),
            // length 1.414, scaled to 14.14 degrees each and stored back.
            Vector2 vec = new Vector2((xRot / xRange), (zRot / zRange));
            if (vec.magnitude > 1f)
                vec.Normalize();
            xAngle = xRot = xRange * vec.x;
            zAngle = zRot = zRange * vec.y;
        }

        SetAngle(xAngle, zAngle);
    }

    void SetAngle(float xr, float zr)
    {
        Vector3 angle = Vector3.zero;
        angle += RouteAngle(xr, xTarget);
        angle += RouteAngle(zr, zTarget);

        // Offsets are added to the cached original angles, so each call sets an absolute pose
        // rather than accumulating.
        Vector3 eu = origEuler + angle;

        if (targetTransform != null)
        {
            targetTransform.localEulerAngles = eu;
        }
        else
        {
            transform.localEulerAngles = eu;
        }
    }

    Vector3 RouteAngle(float angle, Axis axis)
    {
        Vector3 res = Vector3.zero;

        switch (axis)
        {
            case Axis.XAxis:
                res.x += angle;
                break;
            case Axis.YAxis:
                res.y += angle;
                break;
            case Axis.ZAxis:
                res.z += angle;
                break;
            default:
                break;
        }

        return res;
    }

    IEnumerator ResetAngle()
    {
        // Ends only at exactly zero, which TowardsZero reaches because it clamps at 0; one step
        // per frame.
        while (xRot != 0 || zRot != 0)
        {
            xRot = TowardsZero(xRot, returnSpeed * Time.deltaTime);
            zRot = TowardsZero(zRot, returnSpeed * Time.deltaTime);
            SetAngle(xRot, zRot);

            yield return null;
        }
    }

    /// <summary>
    /// Moves v toward zero by val without crossing it, e.g. v -0.5, val 1.2 gives 0.
    /// </summary>
    float TowardsZero(float v, float val)
    {
        if (v < 0)
            v = Mathf.Min(v + val, 0f);
        else
            v = Mathf.Max(v - val, 0f);
        return v;
    }

    public override float GetCompletionPercentage()
    {
        // Ranges from 0 to 2; a full circular diagonal gives about 1.41.
        return Mathf.Abs(GetHorizontal()) + Mathf.Abs(GetVertical());
    }
}
