/*
 * Toggles a laser dot with the secondary use. While the laser is on, each frame places the dot
 * where a ray cast backwards along the item hits a surface.
 */
using UnityEngine;

public class DartUse : SecondaryUse
{
    public bool isLaserOn;

    public Transform laserDot;

    RaycastHit laserHit;

    public override void Awake()
    {
        isDefault = false;
    }

    void Start()
    {
        laserDot.gameObject.SetActive(isLaserOn);
    }

    public override void Use()
    {
        Sound.PlaySound(sound, gameObject);
        isLaserOn = !isLaserOn;
        laserDot.gameObject.SetActive(isLaserOn);
    }

    void Update()
    {
        if (!isLaserOn)
        {
            return;
        }

        // The ray starts 0.06 behind the pivot and points along -forward. When the ray misses, the
        // dot stays where it was.
        if (Physics.Raycast((transform.position + (-transform.forward * 0.06f)), -transform.forward, out laserHit))
        {
            // Offsets the dot 0.01 along the surface normal and turns it toward the hit point.
            laserDot.transform.position = laserHit.point + (laserHit.normal * 0.01f);
            laserDot.transform.LookAt(laserHit.point);
        }
    }
}
