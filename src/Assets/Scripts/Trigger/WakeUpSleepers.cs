/*
 * Sends WakeUp to every non-static collider's object within radius, and upward through its
 * ancestors. Objects without a receiver are ignored.
 */
using UnityEngine;

public class WakeUpSleepers : MonoBehaviour {

    public float radius;

    public void WakeUp()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, radius);

        for (int i=0; i< cols.Length; i++)
        {
            if (cols[i].gameObject.isStatic == false)
            {
                Debug.Log(cols[i] + " wake up!");
                cols[i].SendMessage("WakeUp", SendMessageOptions.DontRequireReceiver);
                cols[i].SendMessageUpwards("WakeUp", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
