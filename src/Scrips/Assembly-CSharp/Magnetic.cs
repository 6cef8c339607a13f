/*
 * Marks a Rigidbody as affected by magnets: the component is in the shared Magnet registry only
 * while enabled, and it caches its Rigidbody on first request.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Magnetic : MonoBehaviour
{
    public bool positive = false;

    private Rigidbody rb;

    private void OnEnable()
    {
        Magnet.AddMagnetic(this);
    }

    private void OnDisable()
    {
        Magnet.RemoveMagnet(this);
    }

    public Rigidbody GetRigidbody()
    {
        return rb ?? (rb = GetComponent<Rigidbody>());
    }
}
