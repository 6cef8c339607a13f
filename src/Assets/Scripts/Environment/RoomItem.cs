using UnityEngine;

// A RoomItem is a toplevel object that should be deactivated and activated when its room is deactivated and activated respectively.
public class RoomItem : MonoBehaviour
{
    // Deactivates or actives this object based on the room it is in. 
    public virtual void SetEnable(bool enabled)
    {
        gameObject.SetActive(enabled);
    }
    // returns true if this object has been deactivated because of the room it is in
    public virtual bool IsEnabled()
    {
        return gameObject.activeSelf;
    }
}
