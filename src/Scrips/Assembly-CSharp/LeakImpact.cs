/*
 * Makes a collectable body spray particles and get pushed by a wobbling force for leakTime seconds
 * after a hard enough hit inside a chosen collider. InitPersistent has to run before physics
 * events, because it caches the Rigidbody and randomizes the leak direction that FixedUpdate uses.
 * A collision sets the leaking flag, FixedUpdate pushes while it is set, and a delayed StopLeak
 * clears it. Only the leaked flag is saved, and a loaded true value blocks further leaks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeakImpact : MonoBehaviour, IPersistent
{
    public ParticlePlayground.PlaygroundParticlesC leakParticles;
    public Collider leakArea;
    public float leakForce;
    public float requiredVelocityMagnitude = 5f;
    public Vector3 leakDirection = new Vector3(0f, -1f, 0f);
    public float leakTime = 15f;
    public bool onlyOnce = true;
    private Rigidbody rb;
    private bool leaking;
    private bool leaked;
    private string saveId;

    public void InitPersistent()
    {
        Collectable collectableComponent = GetComponent<Collectable>();
        if (collectableComponent != null)
        {
            // The id is the collectable id plus a fixed suffix, for example "bottle7" gives
            // "bottle7_leak_impact".
            this.saveId = collectableComponent.collectableId + "_leak_impact";

            SaveManager.instance.AddPersistentObject(this);
        }
        else
        {
            Debug.LogWarning(Utils.GetFullPathToObject(gameObject, ".") + ". No Collectale! No saving...");
        }

        rb = GetComponent<Rigidbody>();
        // A random rotation of the default down vector, then y forced to be non-positive, so the
        // local-space leak always points at or below the horizontal.
        this.leakDirection = UnityEngine.Random.rotation * this.leakDirection;
        this.leakDirection.y = -Mathf.Abs(this.leakDirection.y);
        this.leakDirection.Normalize();
        this.leakParticles.Emit(false);
    }

    private void OnCollisionEnter(Collision other)
    {
        if (leaking || leaked)
            return;

        for (int i = 0; i < other.contacts.Length; i++)
        {
            // Bounds is the axis-aligned box of leakArea, so a contact can count even if it lies
            // outside the collider's actual shape.
            if (this.leakArea.bounds.Contains(other.contacts[i].point))
            {
                if (other.relativeVelocity.magnitude > this.requiredVelocityMagnitude)
                {
                    if (!this.leakParticles.emit)
                    {
                        this.leakParticles.Emit(true);
                        this.leakParticles.transform.up = this.leakDirection;
                    }
                    this.leaking = true;

                    if (this.onlyOnce)
                    {
                        this.leaked = true;
                    }

                    Invoke("StopLeak", this.leakTime);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (!this.leaking) return;

        // The multiplier ranges from about 0.5 to 1.7: the sine term swings by ±0.5 at 5 rad/s and
        // the random term adds 0 to 0.2. For example, a sine of 1 and a random value of 0.1 give
        // 1.6.
        float num = 1f + 0.5f * Mathf.Sin(Time.fixedTime * 5f) + 0.2f * UnityEngine.Random.value;
        // Acceleration mode ignores mass, and applying the force at the leak area's position also
        // spins the body.
        this.rb.AddForceAtPosition(base.transform.TransformDirection(this.leakDirection) * (num * this.leakForce), this.leakArea.transform.position, ForceMode.Acceleration);
    }

    private void StopLeak()
    {
        this.leakParticles.Emit(false);
        this.leaking = false;
    }

    public string GetUniqueID() 
    {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("Leaked", leaked.ToString());

        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        // Compares against bool.TrueString, which matches what bool.ToString wrote in GetSaveData.
        if (data["Leaked"] == bool.TrueString)
        {
            leaked = true;
        }
        else
        {
            leaked = false;
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    private void OnDrawGizmos()
    {
        Vector3 start = this.leakArea.transform.position;
        // Starting one unit back means the drawn ray ends at the leak area, pointing along the
        // push.
        Vector3 dir = this.transform.TransformDirection(this.leakDirection);
        Gizmos.color = Color.white;
        Gizmos.DrawRay(start-dir, dir);
    }
}
