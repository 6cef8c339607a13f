/*
 * Each physics step, brakes a Rigidbody that is above maxSpeed with an opposing impulse equal to
 * the excess speed. It also raises drag in proportion to the excess, and restores the original
 * drag once the body is under the limit.
 */
using UnityEngine;

public class LimitRigidbodyVelocity : MonoBehaviour
{
    public float maxSpeed = 1f;
    public float dragMultiplier = 10f;

    private Rigidbody rb;
    private float normalDrag;

    private void Awake()
    {
        this.rb = GetComponent<Rigidbody>();

        if (this.rb == null)
        {
            Debug.LogError("LimitRigidbodyVelocity: no rigidbody found!");
            Destroy(this);
        }
        else
            this.normalDrag = this.rb.drag;
    }

    private void FixedUpdate()
    {
        Vector3 velocity = this.rb.velocity;
        if (velocity.sqrMagnitude > this.maxSpeed * this.maxSpeed)
        {
            float tooMuchSpeed = this.rb.velocity.magnitude-this.maxSpeed;
            // An impulse equal to the excess changes velocity by excess/mass. For example, speed
            // 3, max 1 and mass 2 slow the body by 1 and set drag to the normal drag plus 20.
            this.rb.AddForce(-this.rb.velocity.normalized * tooMuchSpeed, ForceMode.Impulse);
            this.rb.drag = this.normalDrag + tooMuchSpeed * this.dragMultiplier;
        } 
        else
            this.rb.drag = this.normalDrag;
    }
}
