/*
 * Raises player health up to healTo on enter. Health already at or above healTo is left unchanged.
 */
using UnityEngine;

public class HealTrigger : TriggerBase {

    public float healTo = 0.5f;

	public override void TriggerEnter(Collider other)
    {
		if (Player.instance.GetHealth() < healTo)
        {
			float healAmount = healTo - Player.instance.GetHealth();
			Player.instance.Heal(healAmount);
		}
	}
}
