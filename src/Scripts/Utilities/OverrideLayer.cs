using UnityEngine;

/// <summary>
/// For characters that disappear for the duration
/// of a cutscene but then immediately reappear afterwards. Overrides
/// their layer so they are on a non-culled layer when on camera.
/// </summary>
public class OverrideLayer : MonoBehaviour {


	/// <summary>
	/// The objects that need their layers overriden.
	/// </summary>
	public GameObject[] overrideObjects;

	/// <summary>
	/// The name of the layer to put them on.
	/// </summary>
	public string layerName;

	void LateUpdate () {

		for(int i = 0; i < overrideObjects.Length; i++) {
			overrideObjects[i].layer = LayerMask.NameToLayer(layerName);
		}

	}

}
