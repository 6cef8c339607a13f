/*
 * Each frame, varies a fluid volume's emitter force with layered sines and damages the player
 * while they stand near an open portal, scaled by the closer of the two portals.
 */
using UnityEngine;
using Fluidity.Volume;

[RequireComponent(typeof(FluidVolume))]
public class HydroFireAnimator : MonoBehaviour
{
    private FluidVolume volume;
    private float t;
    public RoomPortal portal1;
    public RoomPortal portal2;

    // Use this for initialization
    void Start ()
    {
        volume = GetComponent<FluidVolume>();
        // Disables itself when no volume is found.
        if(volume == null)
        {
            enabled = false;
        }
    }
    
    // Update is called once per frame
    void Update ()
    {
        if(volume == null)
        {
            return;
        }

        // Advances by a fixed 1/60 per frame rather than by Time.deltaTime, so the animation speed
        // follows the frame rate.
        t+= 1.0f / 60.0f;
        float mult = 0.1f + 0.3f * Mathf.Sin(t + Mathf.Sin(t * 3.242f) + Mathf.Sin(t*1.29386f)) + 0.05f * Mathf.Sin(t * 2.23f + Mathf.Sin(t * 4.3f));
        // Before this line the value lies in roughly [-0.25, 0.45]; the absolute value keeps the
        // force within [0, 0.45].
        mult = Mathf.Abs(mult);
        volume.Simulation.emitterForce = mult;

        float dmg = Mathf.Max(CheckPortalDamage(portal1), CheckPortalDamage(portal2));
        
        if(dmg > 0)
        {
            // Damage per second runs from 0.12 to 0.17 as dmg goes from 0 to 1.
            Player.instance.TakeDamage((0.12f + 0.05f*dmg) * Time.deltaTime, playDamageSound: true);
        }
    }
   
    float CheckPortalDamage(RoomPortal portal)
    {
        if(portal == null || portal.open == false)
        {
            return 0;
        }

        Vector3 d = portal.transform.position - Player.instance.transform.position;
        d.y = 0;
        float dist = d.magnitude;

        // Uses horizontal distance only: the result is 1 at 2 units or closer and falls linearly
        // to 0 at 4; for example, a distance of 3 gives 0.5.
        return Mathf.Clamp01(2f-dist*0.5f);
    }
}
