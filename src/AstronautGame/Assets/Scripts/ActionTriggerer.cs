/*
 * Calls the named method on the assigned script, through zero-delay Invoke, whenever a collider
 * holding a Player enters this trigger.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ActionTriggerer : MonoBehaviour {
	public MonoBehaviour script;
	public string methodName;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.GetComponent<Player>() != null)
        {
			if (script != null)
				script.Invoke(methodName,0);
        }
    }
}
