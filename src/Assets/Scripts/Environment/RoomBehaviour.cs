using UnityEngine;

public class RoomBehaviour : MonoBehaviour
{
    // Use this for initialization
	protected virtual void Start ()
	{
		if (Application.isPlaying)
		{
			SendMessageUpwards("AddRoomCallback", this, SendMessageOptions.DontRequireReceiver);
		}
	}

    // OnDestroy get called before Start if destroyed during awake!
	// See: http://docs.unity3d.com/Documentation/ScriptReference/Object.Destroy.html
	protected virtual void OnDestroy()
	{
		if (Application.isPlaying)
		{
			SendMessageUpwards("RemoveRoomCallback", this, SendMessageOptions.DontRequireReceiver);
		}
	}

    // Override this to handle roomdeactivation
	public virtual void RoomActivation(bool enabled)
	{
		this.enabled = enabled;
	}
}
