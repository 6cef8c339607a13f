/*
 * Pulls this object along x to stay within 30 units of the player, and sets its z to the player's
 * z while leaving its height alone.
 */
using UnityEngine;

public class WorldEaterAudio : MonoBehaviour
{
    private void Update()
    {
        if (Player.instance != null)
        {
            Vector3 diff = Player.instance.transform.position - transform.position;
            diff.y = 0f;
            diff.z = 0f;

            Vector3 pos = transform.position;

            if (diff.magnitude > 30f)
            {
                pos += diff.normalized * (diff.magnitude - 30f);
            }

            pos.z = Player.instance.transform.position.z;

            transform.position = pos;
        }
    }
}
