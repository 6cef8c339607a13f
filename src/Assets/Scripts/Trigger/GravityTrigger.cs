/*
 * Switches the global gravity mode to modeToSet whenever a qualifying object enters.
 */
using UnityEngine;

public class GravityTrigger : TriggerBase {

    public Gravity.Mode modeToSet = Gravity.Mode.EARTH;

    public override void TriggerEnter(Collider other)
    {
        Gravity.SetMode(modeToSet, false);
    }
}
