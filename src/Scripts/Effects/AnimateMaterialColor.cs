/*
 * Blends a named color property on a mesh renderer's material, _Color by default, between two
 * colors.
 */
using UnityEngine;

public class AnimateMaterialColor : SimpleAnimator {
	public MeshRenderer targetRenderer;
	public Color from;
	public Color to;
	public string propertyName = "_Color";

	protected override void Start()
	{
		base.Start ();
		if(targetRenderer == null)
		{
			targetRenderer = GetComponent<MeshRenderer> ();
			// If there is no renderer at all, the component logs an error and removes itself.
			if(targetRenderer == null)
			{
				Debug.LogError("Cannot find a MeshRenderer");
				Destroy(this);
			}
		}

	}
	
	protected override void UpdateAnimation (float phase, float anticipation, float endBounce)
	{
		targetRenderer.material.SetColor(propertyName, Color.Lerp(from, to, phase));
	}
}
