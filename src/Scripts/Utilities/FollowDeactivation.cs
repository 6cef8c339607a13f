using UnityEngine;

public class FollowDeactivation : MonoBehaviour {

	public GameObject target;

	void Start() {
		if(target == null) {
			Destroy(this);
		}
	}

	// Update is called once per frame
	void Update () {
		if(!target.activeSelf) {
			gameObject.SetActive(false);
		}
	}
}
