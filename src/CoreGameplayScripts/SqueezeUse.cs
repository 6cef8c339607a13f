/*
 * On use, plays the sound and drives blend shape 0 through squeezeCurve, scaled to a 0–100 weight.
 */
using UnityEngine;
using System.Collections;

public class SqueezeUse : SecondaryUse {
	
	public SkinnedMeshRenderer skinnedMesh;
	public AnimationCurve squeezeCurve;

	// Use this for initialization
	void Start () {
		isDefault = false;
	}

	public override void Use()
	{
		Sound.PlaySound(sound, gameObject);
		StartCoroutine ("Squeeze");
	}

	private IEnumerator Squeeze()
	{
		float v = 0f;
		while (v < 1f) {
			skinnedMesh.SetBlendShapeWeight (0, squeezeCurve.Evaluate (v) * 100f);
			// Rises 4 per second, so one squeeze takes about 0.25 s.
			v += 4 * Time.deltaTime;
			yield return null;
		}
	}
}
