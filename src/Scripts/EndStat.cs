using UnityEngine;

public class EndStat : MonoBehaviour {

	// Use this for initialization
	void Start() {


	}

}
