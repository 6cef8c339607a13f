/*
 * Moves a material's emission color between two colors as the animation phase goes from 0 to 1.
 */
using UnityEngine;

public class AnimateEmission : SimpleAnimator {
	public new Renderer renderer;
	public int materialIndex;
	public Color from;
	public Color to;

	private Material mat;

	void Awake() {
		mat = renderer.materials[materialIndex];
		if (mat != null) {
			// Emission color changes only show once this keyword is on.
			mat.EnableKeyword("_EMISSION");
		}
	}

	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		if (mat != null) {
			mat.SetColor("_EmissionColor", Color.Lerp(from, to, phase));
		}
	}

	public void SetEmissionColor(Color c) {
		if (mat != null) {
			mat.SetColor("_EmissionColor", c);
		}
	}
}
