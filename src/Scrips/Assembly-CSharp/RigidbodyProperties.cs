/*
 * Snapshot of a Rigidbody's settings, taken in the constructor and written back by Apply to the
 * same or another Rigidbody. It keeps no reference to the source body, so later changes to that
 * body are not reflected.
 */
using UnityEngine;

public class RigidbodyProperties
{
    private float angularDrag;
    private Vector3 centerOfMass;
    private CollisionDetectionMode collisionDetectionMode;
    private RigidbodyConstraints constraints;
    private bool detectCollisions;
    private float drag;
    private bool freezeRotation;
    private RigidbodyInterpolation interpolation;
    private bool isKinematic;
    private float mass;
    private float maxAngularVelocity;
    private float maxDepenetrationVelocity;
    private float sleepThreshold;
    private int solverIterationCount;
    private bool useGravity;

    /// <summary>
    /// Captures configuration only; velocity, angular velocity, position and rotation are not part
    /// of the snapshot.
    /// </summary>
    public RigidbodyProperties(Rigidbody rb)
    {
        angularDrag = rb.angularDrag;
        centerOfMass = rb.centerOfMass;
        collisionDetectionMode = rb.collisionDetectionMode;
        constraints = rb.constraints;
        detectCollisions = rb.detectCollisions;
        drag = rb.drag;
        freezeRotation = rb.freezeRotation;
        interpolation = rb.interpolation;
        isKinematic = rb.isKinematic;
        mass = rb.mass;
        maxAngularVelocity = rb.maxAngularVelocity;
        maxDepenetrationVelocity = rb.maxDepenetrationVelocity;
        sleepThreshold = rb.sleepThreshold;
        solverIterationCount = rb.solverIterations;
        useGravity = rb.useGravity;
    }

    public void Apply(Rigidbody rb)
    {
        rb.angularDrag = angularDrag;
        // Writing centerOfMass fixes it to the captured local-space value instead of leaving it
        // computed from the colliders.
        rb.centerOfMass = centerOfMass;
        rb.collisionDetectionMode = collisionDetectionMode;
        rb.constraints = constraints;
        rb.detectCollisions = detectCollisions;
        rb.drag = drag;
        rb.freezeRotation = freezeRotation;
        rb.interpolation = interpolation;
        rb.isKinematic = isKinematic;
        rb.mass = mass;
        rb.maxAngularVelocity = maxAngularVelocity;
        rb.maxDepenetrationVelocity = maxDepenetrationVelocity;
        rb.sleepThreshold = sleepThreshold;
        rb.solverIterations = solverIterationCount;
        rb.useGravity = useGravity;
    }
}
