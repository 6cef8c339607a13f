/*
 * Sends one set of messages on enter and another on exit. Each target is paired with the message
 * at the same index.
 */
using UnityEngine;

public class MultiMessageTrigger : TriggerBase
{
    public GameObject[] enterTargets;
    public string[] enterMessages;
    public GameObject[] exitTargets;
    public string[] exitMessages;

    public override void TriggerEnter(Collider other)
    {
        if (enterTargets.Length > 0)
        {
            // Each message array needs at least as many entries as its target array, because both
            // are indexed by the target's position.
            for (int i=0; i<enterTargets.Length; i++)
            {
                enterTargets[i].SendMessage(enterMessages[i]);
            }
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (exitTargets.Length > 0)
        {
            for (int i = 0; i < exitTargets.Length; i++)
            {
                exitTargets[i].SendMessage(exitMessages[i]);
            }
        }
    }
}
