/*
 * Sets the helmet visor on or off when a qualifying object enters.
 */
using UnityEngine;

public class VisorTrigger : TriggerBase
{
    public bool setVisorOn = true;

	public override void TriggerEnter(Collider other)
    {
        Helmet.instance.SetVisorOn(setVisorOn, true);
    }
}
