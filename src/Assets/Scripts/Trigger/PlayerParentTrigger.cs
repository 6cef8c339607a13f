/*
 * Parents the player to a transform while inside the trigger, so the player moves with it, and
 * unparents the player on exit.
 */
using UnityEngine;

public class PlayerParentTrigger : TriggerBase
{
    public Transform parentToSet;

    protected override void Start()
    {
        base.Start();

        // Without an assigned parent, the trigger's own transform is used.
        if (parentToSet == null)
        {
            parentToSet = transform;
        }
    }

    public override void TriggerEnter(Collider other)
    {
        if (Player.instance != null)
        {
            // World rotation is saved and reapplied, so reparenting leaves the player's facing
            // unchanged.
            Quaternion rot = Player.instance.transform.rotation;
            Player.instance.transform.parent = parentToSet;
            Player.instance.transform.rotation = rot;
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (Player.instance != null)
        {
            Quaternion rot = Player.instance.transform.rotation;
            Player.instance.transform.parent = null;
            Player.instance.transform.rotation = rot;
        }
    }
}
