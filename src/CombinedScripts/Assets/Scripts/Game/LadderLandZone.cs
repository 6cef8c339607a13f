/*
 * Trigger zone that marks a climbing player as landing while inside, and nudges a rising player up
 * and away from the ladder face.
 */
using UnityEngine;

public class LadderLandZone : MonoBehaviour {
	
	void OnTriggerEnter(Collider other) {
		if (other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix()) {
            if (Player.instance.IsLaddering())
                Player.instance.SetLadderLanding(true);
		}
	}

	void OnTriggerExit(Collider other) {
		if (other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix()) {
			Player.instance.SetLadderLanding(false);
		}
	}

	void OnTriggerStay(Collider other) {
		if(other.gameObject == Player.instance.gameObject && !Player.instance.IsUpdatingPhysicsMatrix()) {
			if(Player.instance.GetVelocity().y > 0) {
                Ladder ladder = Player.instance.GetLadder();
                if (ladder != null) {
                    // The push is 0.1 up plus 0.4 opposite the ladder's forward per second, scaled
                    // by deltaTime to stay frame-rate independent.
                    Player.instance.Push((Vector3.up * 0.1f + (-ladder.transform.forward * 0.4f)) * Time.deltaTime);
                }
			}
		}

	}

}
