/*
 * Moves the object through a list of local positions, with one equal share of the phase for each
 * neighbouring pair.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimateLocalPositionMultiStep : SimpleAnimator {
	public List<Vector3> steps = new List<Vector3>();
	private float subPhaseLength;
	public int activeEditorStep;

	private void Awake () {
		subPhaseLength = 1f/(steps.Count - 1);
	}

	protected override void UpdateAnimation(float phase, float anticipation, float endBounce)
	{
		// With three steps each share is 0.5, so phase 0.75 gives startStep 1 and subPhase 0.5,
		// halfway from steps[1] to steps[2].
		if (phase < 1) {
			int startStep = (int)((steps.Count-1) * phase);

			Vector3 start = steps[startStep];
			Vector3 end = steps[startStep+1];
			float subPhase = (phase - startStep*subPhaseLength)/subPhaseLength;
			transform.localPosition = Vector3.Lerp(start, end, subPhase);
		} 
		else {
			transform.localPosition = steps[steps.Count-1];
		}
	}
}
