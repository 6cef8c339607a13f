/*
 * Knocks a bag away from the player with a random horizontal impulse, along with vibration and
 * occasional particle bursts, and plays chain sounds until its Rigidbody sleeps. It saves nothing;
 * loading only stops the bag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PunchingBag : MonoBehaviour, IPersistent {
	public Rigidbody bag;
	public float minForce = 10;
	public float maxForce = 15;
	public ParticleSystem particles;
	/// <summary>
	/// Static, so shared by all bags: only the first punch overall always emits particles, and
	/// later punches emit with an 8% chance.
	/// </summary>
	private static int counter = 0;
	
	public string GetUniqueID() {
		return "punchingbag";
	}

	public Dictionary<string, string> GetSaveData() {
		Dictionary<string, string> result = new Dictionary<string, string>();
		return result;
	}
	
	public void Load(Dictionary<string, string> data) {
		bag.angularVelocity = Vector3.zero;
		bag.velocity = Vector3.zero;
	}

	public MonoBehaviour GetMonoBehaviour() {
		return this;
	}

	public void InitPersistent() {
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	
	void OnDestroy() {
		SaveManager.RemovePersistentObject(this);
	}
	
	private bool playingChainSounds;
	
	private void Punch() {
		Vector3 dir = (transform.position - Player.instance.transform.position);
		// Height is ignored; with the player straight above, the direction normalizes to zero and
		// no force is applied.
		dir.y = 0;
		dir = dir.normalized;
		
		if (bag != null) {
			bag.AddForce(Random.Range(minForce, maxForce) * dir, ForceMode.Impulse);
			
			Singleton<Vibration>.instance.Vibrate(1, 1, 0.1f);
			BreathingSound.AddExcitement(0.9f + Random.value * 0.3f);

			if (!playingChainSounds) {
				StartCoroutine(PlayChainSounds());
			}
		}
		
		if (particles != null) {
			if (counter++ == 0 || Random.value > 0.92f)
				particles.Emit(2500);
		}
	}
	
	private IEnumerator PlayChainSounds() {
		playingChainSounds = true;
		
		if (bag != null) {
			while (!bag.IsSleeping()) {
				// Volume scales with speed up to 0.2: a speed of 0.1 gives 0.1, and any speed from
				// 0.2 up gives 0.2. The sound repeats every 1 to 2 seconds.
				float volume = Mathf.Clamp01(bag.velocity.magnitude / 0.2f) * 0.2f;
				
				Sound.PlaySound("punch_bag_chain", bag.gameObject.transform.position + bag.transform.forward * 0.5f, volume);
				
				yield return new WaitForSeconds(1 + Random.value);
			}
		}
		
		playingChainSounds = false;
	}
}
