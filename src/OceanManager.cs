/*
 * Reports whether the water object is active and returns its surface height for any position.
 */
using UnityEngine;

public class OceanManager : Singleton<OceanManager> {
	public GameObject water;

	public bool IsAnyOceanEnabled () {

		if (water.activeSelf) {
			return true;
		} 

		return false;
	}
	
	public float GetWaterLevel (Vector3 worldPosition) {
		return water.transform.position.y;
	}
}
