/*
 * Loops the rig between closed and open forever. Each pass rotates each step's targets in turn
 * from their current pose to the other pose, eased with SmoothStep. It then flips open, waits ten
 * seconds and starts again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HydroLightRigAnimator : MonoBehaviour 
{
	[System.Serializable]
	public class AnimStep
	{
		public Transform[] target;
		public Vector3[] openEulerAngles;
		public Vector3[] closedEulerAngles;
		public float duration = 3;
	}
	
	public AnimStep[] animSteps;
	private bool open = true;
	
	// Use this for initialization
	void Start () 
	{
		StartCoroutine(Animate());
	}
	
	IEnumerator Animate()
	{
		for (int i = 0; i < animSteps.Length; i++)
		{
			// Closing plays the steps in array order, and opening plays them in reverse.
			AnimStep step = animSteps[open ? i : animSteps.Length-1 - i];
			Quaternion[] origRot = new Quaternion[step.target.Length];
			for (int j = 0; j < step.target.Length; j++)
			{
				// Each step blends from where its targets are now, so it picks up any pose changed
				// elsewhere.
				origRot[j] = Quaternion.Euler(step.target[j].localEulerAngles);
			}
			float t = 0;
			while (t < step.duration)
			{
				t += Time.deltaTime;
				for (int j = 0; j < step.target.Length; j++)
				{
					// openEulerAngles and closedEulerAngles need at least as many entries as
					// target.
					Quaternion closedRot = Quaternion.Euler(open ? step.closedEulerAngles[j] : step.openEulerAngles[j]);
					float t01 = Mathf.SmoothStep(0, 1, t / step.duration);
					step.target[j].localRotation = Quaternion.Lerp(origRot[j], closedRot, Mathf.Clamp01(t01));
				}
				
				yield return null;
			}
		}
		//Anim Complete
		open = !open;
		yield return new WaitForSeconds(10.0f);
		yield return StartCoroutine(Animate());
	}
}
