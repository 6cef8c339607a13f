/*
 * Saves and restores a rigidbody's pose under the keys pos and rot, and its velocities under vel
 * and avel when saveVelocity is set. InitPersistent must run first: it caches the Rigidbody and
 * registers this component with SaveManager. Without it, saving returns an empty dictionary and
 * loading disables the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class PersistentRigidbody : MonoBehaviour, IPersistent {

	Rigidbody rb;
	public string id = "NO_ID";
	public bool saveVelocity = true;

	public void InitPersistent() {
		rb = GetComponent<Rigidbody>();
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	public string GetUniqueID() {
		return id;
	}

	public Dictionary<string, string> GetSaveData() {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		if (rb == null) {
			Debug.LogError("PersistentRigidbody.GetSaveData() failed because rb is null.", gameObject);
			return dict;
		}

		SaveManager.SavePersistentVector3(transform.position, "pos", ref dict);
		SaveManager.SavePersistentVector3(transform.eulerAngles, "rot", ref dict);
		// Load reads these keys only when the flag is set, so it should match between saving and
		// loading.
		if (saveVelocity) {
			SaveManager.SavePersistentVector3(rb.velocity, "vel", ref dict);
			SaveManager.SavePersistentVector3(rb.angularVelocity, "avel", ref dict);
		}
		return dict;
	}

	public void Load(Dictionary<string, string> data) {
		if (rb == null) {
			Debug.LogError("Null rigidbody on persistent rigidbody!", gameObject);
			this.enabled = false;
			return;
		}
		// The kinematic flag is cleared while state is written and restored afterwards, so the
		// body keeps its original setting.
		bool wasKinematic = rb.isKinematic;
		rb.isKinematic = false;

		transform.position = SaveManager.LoadPersistentVector3("pos", ref data);
		transform.eulerAngles = SaveManager.LoadPersistentVector3("rot", ref data);

		if (saveVelocity) {
			rb.velocity = SaveManager.LoadPersistentVector3("vel", ref data);
			rb.angularVelocity = SaveManager.LoadPersistentVector3("avel", ref data);
		}

		rb.isKinematic = wasKinematic;
	}

	public MonoBehaviour GetMonoBehaviour() {
		return this;
	}
}
