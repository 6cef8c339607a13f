/*
 * While a collider listed in ignoredColliders is inside this trigger, physics ignores its contact
 * with terrainCollider; the player instead loses its Terrain collision layer on entry and regains
 * it on exit.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]

public class TerrainHole : MonoBehaviour {
	public Collider[] ignoredColliders;
	public Collider terrainCollider;

	void OnTriggerEnter(Collider other) {
		SetCollision(false, other);

		if(other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix()) {
			Player.instance.RemoveCollisionLayer("Terrain");
		}
	}

	void OnTriggerExit(Collider other) {
		SetCollision(true, other);

		if(other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix()) {
			Player.instance.AddCollisionLayer("Terrain");
		}
	}

	void SetCollision(bool isTrue, Collider other) {
		for(int i = 0 ; i < ignoredColliders.Length ; i++) {
			if(other == ignoredColliders[i]) {
				// The flag is inverted, so false turns collision off and true turns it back on.
				Physics.IgnoreCollision(other, terrainCollider, !isTrue);
			}
		}
	}
}
