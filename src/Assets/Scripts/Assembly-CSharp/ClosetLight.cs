/*
 * Turns all listed lights on or off depending on whether a percentage reaches
 * minPercentageToEnable, and calls SetLights only when the state actually changes.
 */
using UnityEngine;

public class ClosetLight : MonoBehaviour
{
	private void Awake()
	{
		this.UpdateState(0f);
	}

	private void UpdateState(float percentage)
	{
		if (percentage >= this.minPercentageToEnable)
		{
			if (!this.areLightsEnabled)
			{
				this.SetLights(true);
			}
		}
		else if (this.areLightsEnabled)
		{
			this.SetLights(false);
		}
	}

	private void SetLights(bool newState)
	{
		this.areLightsEnabled = newState;
		for (int i = 0; i < this.lights.Length; i++)
		{
			this.lights[i].enabled = newState;
		}
	}

	public Light[] lights;

	public float minPercentageToEnable = 0.5f;

	/// <summary>
	/// Starts true so that the Awake call with 0 turns the lights off whenever the threshold is
	/// above zero.
	/// </summary>
	private bool areLightsEnabled = true;
}
