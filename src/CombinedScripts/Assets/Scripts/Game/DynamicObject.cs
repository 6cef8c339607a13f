/*
 * Lets a room switch this whole GameObject on or off, unless useRoomActivation is cleared.
 */
using UnityEngine;

public class DynamicObject : RoomBehaviour {

    public bool useRoomActivation = true;

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    public override void RoomActivation(bool enabled) {
        if(useRoomActivation) {
            gameObject.SetActive(enabled);
        }
    }

}
