/*
 * Pulls or pushes every registered Magnetic body whose bounds come within radius of this object,
 * using a static registry that Magnetic components join and leave on enable and disable. Each
 * physics step, unlike poles attract and like poles repel, with a force that grows with distance.
 * If the magnet has its own Rigidbody, it is made dynamic and pushed the opposite way. The first
 * body caught in range fires OnPickup once; that flag is saved and replayed on load.
 * RoomActivation pins or releases the bodies in range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Magnet : RoomBehaviour, IPersistent
{
    public float radius = 1f;
    public bool positive = true;
    public float force;
    private Rigidbody rb;
    public Rigidbody[] unfreezeOnPickUp;
    public GameObject[] deactivateOnPickUp;
    private bool pickedUpOnce;

    /// <summary>
    /// Shared by every Magnet, and null until the first Magnetic registers.
    /// </summary>
    private static List<Magnetic> magnetics;

    public static void AddMagnetic(Magnetic magnetic)
    {
        if (magnetics == null)
            magnetics = new List<Magnetic>();

        // The Contains check keeps each Magnetic listed once, even if OnEnable runs repeatedly.
        if (!magnetics.Contains(magnetic))
            magnetics.Add(magnetic);
    }

    public static void RemoveMagnet(Magnetic magnetic)
    {
        if (magnetics == null)
            return;

        if (magnetics.Contains(magnetic))
            magnetics.Remove(magnetic);
    }

    public void InitPersistent()
    {
        SaveManager.instance.AddPersistentObject(this);
    }

    public string GetUniqueID()
    {
        // The id is fixed, so all Magnet instances share one save entry.
        return "Magnet";
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        SaveManager.SavePersistentBool(pickedUpOnce, "pickedUpOnce", ref data);
        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        pickedUpOnce = SaveManager.LoadPersistentBool("pickedUpOnce", ref data);
        // Replays the pickup effects so that a loaded game matches the state after the first
        // catch.
        if (pickedUpOnce == true)
        {
            OnPickup();
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    protected override void Start()
    {
        base.Start();

        if (GetComponent<Rigidbody>() != null)
            this.rb = GetComponent<Rigidbody>();
    }

    public override void RoomActivation(bool enabled)
    {
        this.enabled = enabled;

        // This local shadows the field; it is compared against squared distance, which avoids a
        // square root.
        float radius = this.radius * this.radius;

        for (int i = 0; i < magnetics.Count; i++)
        {
            Magnetic item = magnetics[i];
            if (item == null) continue;
            Rigidbody rbAroundMe = item.GetComponent<Rigidbody>();
            Vector3 closestPoint = rbAroundMe.ClosestPointOnBounds(this.transform.position);
            float distanceSqrd = (closestPoint - this.transform.position).sqrMagnitude;
            
            // Enabling the room releases nearby bodies and disabling it pins them, through the
            // freezer when one is present and through isKinematic otherwise.
            if (distanceSqrd < radius)
            {
                var freezer = item.GetComponent<FreezeRigidbodyOnSleep>();
                if (freezer != null)
                {
                    if (enabled)
                    {
                        freezer.UnFreeze();
                    }
                    else
                    {
                        freezer.Freeze();
                    }
                }
                else
                {
                    Rigidbody rb = item.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = !enabled;
                    }
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (magnetics == null)
            return;

        float radiusSqr = this.radius * this.radius;

        for (int i = 0; i < magnetics.Count; i++)
        {
            Magnetic item = magnetics[i];
            if (item == null) continue;
            Rigidbody rbAroundMe = item.GetRigidbody();
            // The closest point on the body's bounds decides range, not its center, so a large
            // body is caught by its near edge.
            Vector3 closestPoint = rbAroundMe.ClosestPointOnBounds(this.transform.position);
            Vector3 itemPosition = item.transform.position;
            // directionVec is not normalized and runs from the magnet to the body's position, so
            // its length also scales the force.
            Vector3 directionVec = itemPosition - this.transform.position;
            float distanceSqrd = (closestPoint - this.transform.position).sqrMagnitude;
            
            if (distanceSqrd < radiusSqr)
            {
                var freezer = item.GetComponent<FreezeRigidbodyOnSleep>();
                if (freezer != null && freezer.IsFreezed())
                {
                    freezer.UnFreeze();
                }
                
                float distance = Mathf.Sqrt(distanceSqrd);
                float sign = (this.positive != item.positive) ? -1f : 1f;
                // Force grows with distance rather than falling off. For example, force 10, edge
                // distance 0.5 and center offset 2 give 10 × 0.5 × 2 = 10 in each of the two item
                // calls below.
                float forceVal = this.force * distance;
                if (this.rb != null)
                {
                    this.rb.isKinematic = false;
                    // forceVal is reassigned here, so halving it for the magnet's own reaction
                    // also halves the force applied to the item below.
                    forceVal *= 0.5f;
                    this.rb.AddForce(-sign * forceVal * directionVec);
                }

                if (!pickedUpOnce)
                {
                    OnPickup();
                    pickedUpOnce = true;
                }

                // The item gets this force twice per step: once at its closest point, which adds
                // torque, and once at its center of mass.
                rbAroundMe.AddForceAtPosition(sign * forceVal * directionVec, closestPoint);
                rbAroundMe.AddForce(sign * forceVal * directionVec);
            }
        }
    }

    private void OnPickup()
    {
        if (unfreezeOnPickUp != null)
        {
            foreach (Rigidbody rb in unfreezeOnPickUp)
            {
                // Lets the configured bodies fall or move freely once a body has first been
                // caught.
                rb.isKinematic = false;
            }
        }

        if (deactivateOnPickUp != null)
        {
            foreach (GameObject go in deactivateOnPickUp)
            {
                go.SetActive(false);
            }
        }
    }
}
