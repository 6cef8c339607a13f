/*
 * Pushes the player directly away from this object every frame they are inside its trigger. The
 * push is flattened to the horizontal plane by default and scaled by power and frame time.
 */
using UnityEngine;

public class PushBackPlayer : MonoBehaviour
{
    public float power = 1;

    public bool horizontal = true;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject)
        {
            this.PushPlayer();
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (Player.instance != null && other.gameObject == Player.instance.gameObject)
        {
            this.PushPlayer();
        }
    }

    void PushPlayer()
    {
        Vector3 dir = Player.instance.transform.position - transform.position;
        if (horizontal)
            dir.y = 0;

        // When the offset is zero, Normalize leaves it zero, so a player exactly at this position,
        // or straight above it when horizontal is set, is not pushed.
        dir.Normalize();

        Player.instance.Push(dir * power * Time.deltaTime);
    }
}
