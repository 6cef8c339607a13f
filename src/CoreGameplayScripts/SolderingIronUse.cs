/*
 * Plays a heat cycle: the button and iron animate forward, the controller vibrates for heatTime
 * seconds, then both animations reverse.
 */
using UnityEngine;
using System.Collections;

public class SolderingIronUse : SecondaryUse
{
	public AnimateLocalPosition button;
	public AnimateEmission iron;
	private bool isAnimating;
	private float heatTime = 3f;

	public override void Use()
	{
		// Ignores presses until the current cycle ends.
		if (!isAnimating) {
			StartCoroutine ("AnimateUse");
		}
	}

	private IEnumerator AnimateUse()
	{
		isAnimating = true;
		button.StartAnimating ();
		iron.StartAnimating ();

		Singleton<Vibration>.instance.Vibrate (0.1f, 0.1f, heatTime);

		yield return new WaitForSeconds (heatTime);
		button.StartAnimating (true);
		iron.StartAnimating (true);
		isAnimating = false;
	}
}
