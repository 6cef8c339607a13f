/*
 * Activates the room on enter and deactivates it on exit. Both happen only when Utils.IsInFront
 * reports the object is not in front of this trigger.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoomEnablerTrigger : TriggerBase
{
    public Room room;

    public override void TriggerEnter(Collider other)
    {
        if (room != null && !Utils.IsInFront(transform, other.transform))
        {
            room.Activate(true);
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (room != null && !Utils.IsInFront(transform, other.transform))
        {
            room.Activate(false);
        }
    }
}
