// Puts blitTexture (a camera's high-resolution render) on the screen in place of its own camera's image.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SimpleBlit : MonoBehaviour {
	public Texture blitTexture;

	void OnRenderImage(RenderTexture src, RenderTexture dest) {
		Graphics.Blit(blitTexture != null ? blitTexture : src, dest);
	}
}
