/*
 * Flips the enabled state of the Light that RequireComponent guarantees.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class ToggleLight : MonoBehaviour {
    Light toggleLight;

	void Start () {
        toggleLight = GetComponent<Light>();
    }

    public void Toggle() {
        toggleLight.enabled = !toggleLight.enabled;
    }
}
