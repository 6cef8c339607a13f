using UnityEngine;

[RequireComponent(typeof(GeneralInteraction))]
public class AutoMoveGeneral : MonoBehaviour
{
	GeneralInteraction interaction;
	public float middlePercentage=0.5f;
	public float backToOriginalSpeed=10f;
	public float backToTargetSpeed=10f;
	void Start ()
	{
		interaction = GetComponent<GeneralInteraction> ();
	}

	// Update is called once per frame
	void Update ()
	{
		// We should move gradually back to the appriopriate end of the slider
		if (!interaction.IsInteracting () && interaction.GetCompletionPercentage () != 0f && interaction.GetCompletionPercentage () != 1f) {
			if (interaction.GetCompletionPercentage () >= middlePercentage) {
				interaction.SetValue (interaction.GetCompletionPercentage () + backToTargetSpeed * Time.deltaTime);
			} else {
				interaction.SetValue (interaction.GetCompletionPercentage () - backToOriginalSpeed * Time.deltaTime);
			}
		}
	}
}
