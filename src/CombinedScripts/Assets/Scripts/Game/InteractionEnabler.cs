/*
 * Sets a PlayerInteraction's disabled flag. Either Start sets it once from enabledAtStart, or,
 * with mirrorEnabledState, it follows this component's own enable state. It also runs in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InteractionEnabler : MonoBehaviour {
    public PlayerInteraction interaction;
    public bool enabledAtStart;
    public bool mirrorEnabledState = false;
    // Use this for initialization
    void Start() {
        // In mirror mode Start leaves the flag alone, because OnEnable has already set it.
        if (!mirrorEnabledState && interaction != null)
            interaction.disabled = !enabledAtStart;
    }

    public void EnableInteraction() {
        interaction.disabled = false;
    }

    public void DisableInteraction() {
        interaction.disabled = true;
    }

    public void ToggleInteraction() {
        interaction.disabled = !interaction.disabled;
    }

    void OnDisable() {
        if (mirrorEnabledState && interaction != null)
            interaction.disabled = true;
    }

    void OnEnable() {
        if (mirrorEnabledState && interaction != null)
            interaction.disabled = false;
    }
}
