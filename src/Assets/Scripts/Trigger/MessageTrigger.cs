/*
 * Sends one named message to the target object. This happens on enter by default, or on exit
 * instead when triggerOnExit is set.
 */
using UnityEngine;

public class MessageTrigger : TriggerBase {
    public GameObject target;
    public string message;
    public bool triggerOnExit;

    public override void TriggerEnter(Collider other)
    {
        if (triggerOnExit == false)
        {
            target.SendMessage(message);
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (triggerOnExit)
        {
            target.SendMessage(message);
        }
    }
}
