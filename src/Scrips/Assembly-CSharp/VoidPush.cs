/*
 * Pushes the player along this object's forward axis while they stay in the trigger, starting a
 * short delay after entry. The push starts at 500 and grows by 100000 per second spent inside, and
 * entering also plays two sounds at the player.
 */
using UnityEngine;

public class VoidPush : MonoBehaviour
{
    private float startForce = 500;
    private float currentForce = 0;
    public float delay = 0.6f;

    private float timer = 0;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject && Time.time > timer)
        {
            // The force grows before it is used, so the first push is 500 plus one step's
            // increase, for example 500 + 0.02 × 100000 = 2500 at a 0.02 s step.
            currentForce += Time.deltaTime * 100000;
            Player.instance.Push(transform.forward * currentForce);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject)
        {
            currentForce = startForce;
            timer = Time.time + delay;

            Sound.PlaySound("reactor_rod_far", Player.instance.transform.position);

            Sound.PlaySound("amb_light_base_detail", Player.instance.transform.position, 1f, 1.7f);
        }
    }
}
