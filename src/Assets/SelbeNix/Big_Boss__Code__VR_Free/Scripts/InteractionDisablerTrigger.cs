/*
 * Disables an interaction and hides its highlight while a qualifying object is inside. On exit it
 * restores the disabled and highlight flags captured in Awake.
 */
using UnityEngine;

public class InteractionDisablerTrigger : TriggerBase
{
    public PlayerInteraction interactionToDisable;

    bool wasDisabled;
	bool hadHighlight;

	public override void Awake()
	{
		base.Awake();
		// Captured once, so changes made elsewhere after Awake are overwritten on exit.
		wasDisabled = interactionToDisable.disabled;
		hadHighlight = interactionToDisable.drawHighlight;
	}

	public override void TriggerEnter(Collider collider)
    {
		interactionToDisable.disabled = true;
		interactionToDisable.drawHighlight = false;
		interactionToDisable.ForceDrawHighlight(false);
    }

    public override void TriggerExit(Collider other)
    {
		interactionToDisable.disabled = wasDisabled;
		interactionToDisable.drawHighlight = hadHighlight;
    }
}
