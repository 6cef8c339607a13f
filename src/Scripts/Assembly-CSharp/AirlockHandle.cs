/*
 * Locks a handle after it is used, sets its value back to 0 ten seconds later, and makes it
 * selectable again only once the door has stopped animating and is closed; Update polls for that
 * while the waiting flag is set.
 */
using UnityEngine;

public class AirlockHandle : MonoBehaviour {
    public GeneralInteraction handleInteraction;
    public DoorInteraction door;

    bool waitingForEnabling = false;

	public void DisableHandle()
    {
        handleInteraction.selectable = false;
        waitingForEnabling = true;
        // Invoke finds the method by its name string, so renaming MoveHandleBack silently stops
        // the reset.
        Invoke("MoveHandleBack", 10f);
    }

    void MoveHandleBack()
    {
        handleInteraction.SetValue(0);
    }

	void Update () {
	    if(waitingForEnabling == false)
        {
            return;
        }

        // Both checks are needed: a closed flag alone could re-enable the handle while the door is
        // still moving.
        if(!door.animating && door.closed)
        {
            handleInteraction.selectable = true;
            waitingForEnabling = false;
        }
	}
}
