/*
 * Damages the player on each stay callback while they are alive inside the trigger. Damage scales
 * by frame time and, optionally, by distance from the trigger's centre. A sound plays at most once
 * per damageSoundInterval.
 */
using UnityEngine;

public class TakeDamageTrigger : TriggerBase
{
    public float damagePerSecond = 1;

    public bool reduceDamagePerDistance = true;

    public bool playDamageSound;

    public float damageSoundInterval = 1.0f;

    Collider col;

    float lastDamageSound;

    public override void TriggerStay(Collider other)
    {
        if (Player.instance != null && Player.instance.IsAlive())
        {
            // The collider is looked up once, lazily. If none is found, the component disables
            // itself.
            if (col == null)
            {
                col = GetComponent<Collider>();
                if (col == null)
                {
                    Debug.LogError("TakeDamageTrigger couldn't find a collider.");
                    enabled = false;
                    return;
                }
            }
            float finalDamage = damagePerSecond;

            if (reduceDamagePerDistance)
            {
                // Half the bounds diagonal. For example, a 2x2x2 box gives 0.5 × 3.464 = 1.732, so
                // a player 0.866 from the centre gets factor 1 − 0.5 = 0.5.
                float maxDistance = 0.5f * col.bounds.size.magnitude;
                float dist = (Player.instance.transform.position - transform.position).magnitude;
                finalDamage *= 1.0f - dist / maxDistance;
            }

            // Only the first damage tick after the interval may play the sound. All other ticks
            // pass false.
            if (Time.time - lastDamageSound > damageSoundInterval)
            {
                Player.instance.TakeDamage(finalDamage * Time.deltaTime, playDamageSound);
                lastDamageSound = Time.time;
            }
            else
            {
                Player.instance.TakeDamage(finalDamage * Time.deltaTime, false);
            }

        }
    }
}
