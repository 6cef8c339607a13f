/*
 * Toggles the assigned Light on each secondary use and plays the sound when one is set. Without a
 * light, nothing happens.
 */
using UnityEngine;

public class LanternUse : SecondaryUse
{
    public Light lanternLight;

    public override void Awake()
    {
        isDefault = false;
    }

    public override void Use()
    {
        if (lanternLight != null)
        {
            lanternLight.enabled = !lanternLight.enabled;
            if (sound != null)
            {
                Sound.PlaySound(sound, gameObject);
            }
        }
    }
}
