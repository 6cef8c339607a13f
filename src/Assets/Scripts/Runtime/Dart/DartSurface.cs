/*
 * Catches darts that hit this object. A hit from an active dart that is not already stuck turns
 * off collision between the dart's colliders and this collider and stops both bodies. The dart is
 * then made kinematic, parented here and added to darts. RemoveFromSurface turns collision back on
 * at once but delays the unlinking: one second later, RemoveLastDart takes the oldest queued dart
 * out of darts.
 */
using UnityEngine;
using System.Collections.Generic;

public class DartSurface : MonoBehaviour
{
    private Rigidbody myRb;
    private Collider myCol;
    public List<Dart> darts = new List<Dart>();
    private int dartToRemove;
    /// <summary>
    /// Each RemoveFromSurface call enqueues one dart and schedules one RemoveLastDart, so the
    /// delayed calls pair with the darts first in, first out.
    /// </summary>
    private Queue<Dart> dartsToRemove = new Queue<Dart>();

    void Start()
    {
        myCol = GetComponent<Collider>();

        if (GetComponent<Rigidbody>() != null)
        {
            myRb = GetComponent<Rigidbody>();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        Rigidbody rb = collision.rigidbody;
        if (rb != null && rb.GetComponent<Dart>() != null)
        {
            Dart dart = rb.GetComponent<Dart>();
            // This skips a dart that is already stuck here or elsewhere, so it is never added to
            // darts twice.
            if (!dart.active || dart.dartSurface != null)
            {
                return;
            }

            dart.active = false;

            SetDartCollision(dart, false);

            //resets velocity figures
            if (myRb != null)
            {
                myRb.velocity = Vector3.zero;
                myRb.angularVelocity = Vector3.zero;
            }

            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;

            dart.transform.parent = transform;

            dart.dartSurface = this;
            darts.Add(dart);
        }
    }

    public void RemoveFromSurface(Dart dart)
    {
        SetDartCollision(dart, true);
        dart.active = true;
        dart.myScore = 0;
        dartsToRemove.Enqueue(dart);
        Invoke("RemoveLastDart", 1);
    }

    void RemoveLastDart()
    {
        Dart dart = dartsToRemove.Dequeue();
        // If the dart is no longer in darts, its dartSurface link is left untouched.
        if (this.darts.Remove(dart))
        {
            dart.dartSurface = null;
        }
    }

    void SetDartCollision(Dart dart, bool isColliding)
    {
        Collectable c = dart.GetComponent<Collectable>();
        for (int i = 0; i < c.colliders.Length; ++i)
        {
            // The third argument means "ignore", so passing false for isColliding disables
            // collision between the pair.
            Physics.IgnoreCollision(c.colliders[i], myCol, !isColliding);
        }
    }
}
