// Shared image effects for the game's render passes: Blur blurs a render texture with blurMaterial, one horizontal and one vertical pass.
using UnityEngine;

public class RenderFX : Singleton<RenderFX> {
	public Material blurMaterial;

	public void Blur(RenderTexture src, RenderTexture dst, float amount) {
		if (blurMaterial == null) {
			Graphics.Blit(src, dst);
			return;
		}
		RenderTexture tmp = RenderTexture.GetTemporary(src.width, src.height);
		blurMaterial.SetVector("_Offset", new Vector4(amount / src.width, 0f, 0f, 0f));
		Graphics.Blit(src, tmp, blurMaterial);
		blurMaterial.SetVector("_Offset", new Vector4(0f, amount / src.height, 0f, 0f));
		Graphics.Blit(tmp, dst, blurMaterial);
		RenderTexture.ReleaseTemporary(tmp);
	}
}
