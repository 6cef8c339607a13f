/*
 * Enables every listed reverb zone when a qualifying object enters and disables them all again on
 * exit.
 */
using UnityEngine;

public class ReverbZoneTrigger : TriggerBase
{
    public AudioReverbZone[] zones;

    public override void TriggerEnter(Collider other)
    {
        foreach (AudioReverbZone zone in zones)
        {
            zone.enabled = true;
        }
    }

    public override void TriggerExit(Collider other)
    {
        foreach (AudioReverbZone zone in zones)
        {
            zone.enabled = false;
        }
    }
}
