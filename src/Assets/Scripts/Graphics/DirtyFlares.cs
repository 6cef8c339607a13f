/*
 * Camera post-effect that borrows the Bloom component's blur material, passes the current image as
 * _PrevTexture, and blits through it, or copies the image unchanged.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class DirtyFlares : MonoBehaviour {
	Bloom bloom;	
	public Material mat;

	// Use this for initialization
	void Start () {
		bloom = GetComponent<Bloom> ();
		if (bloom == null) return;
	}

	void OnRenderImage(RenderTexture src, RenderTexture dest) {
		if (bloom != null) {
			mat = bloom.blurMaterial;
			if (mat != null) {
				mat.SetTexture ("_PrevTexture", src);
				Graphics.Blit (src, dest, mat);
				return;
			}
		}
		Graphics.Blit (src, dest);
	}
}
