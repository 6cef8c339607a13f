// The player's screen effects: desaturation and brightness (also from health), fog, the fractal fade, volumetric fog and an extra blit.
using UnityEngine;
using System.Collections.Generic;

public class PlayerCameraEffects : MonoBehaviour {

	public float currDesaturate;
	public float currBrightness = 1f;
	public bool enableAutomaticHealthEffects = true;
	public List<VolumeFog> volumeFog;

	Color baseFogColor;
	Material blitMaterial;
	int blitPasses = 1;

	void Awake() {
		// The list is filled from the children, including inactive ones, only when it was left
		// null or empty.
		if (volumeFog == null || volumeFog.Count == 0) volumeFog = new List<VolumeFog>(GetComponentsInChildren<VolumeFog>(true));
		// The fog colour is captured once, so SetFogDensity always scales this base colour and
		// never compounds. For example, a base of 0.5 grey with a multiplier of 0.5 gives 0.25 on
		// every call.
		baseFogColor = RenderSettings.fogColor;
		SetDesaturate(currDesaturate, currBrightness);
	}

	void Update() {
		if (enableAutomaticHealthEffects && Player.instance != null) {
			// While automatic effects are on, every frame overwrites both values: health 0.3 gives
			// a desaturation of 0.7, health 1 or more gives 0, and brightness is always reset to
			// 1.
			SetDesaturate(1f - Mathf.Clamp01(Player.instance.GetHealth()), 1f);
		}
	}

	// desaturate 0 is full colour; brightness 0 is black, 1 normal.
	public void SetDesaturate(float desaturate, float brightness) {
		currDesaturate = desaturate;
		currBrightness = brightness;
		Shader.SetGlobalFloat("_Desaturate", desaturate);
		Shader.SetGlobalFloat("_Brightness", brightness);
	}

	public void SetFogDensity(float density, float colorMultiplier) {
		RenderSettings.fog = true;
		RenderSettings.fogDensity = density;
		RenderSettings.fogColor = baseFogColor * colorMultiplier;
	}

	// amount 0 turns the fractal mapping off.
	public void SetFractal(float amount, float brightness) {
		foreach (FractalMapper fm in GetComponentsInChildren<FractalMapper>(true)) {
			// Every FractalMapper below this object, including inactive ones, is switched on when
			// amount is positive and off when it is zero or negative.
			fm.enabled = amount > 0;
		}
		Shader.SetGlobalFloat("_FractalAmount", amount);
		Shader.SetGlobalFloat("_FractalBrightness", brightness);
	}

	public void SetVolumetricRenderers(bool on) {
		foreach (VolumeFog fog in volumeFog) {
			if (fog != null) fog.enabled = on;
		}
	}

	public void BlitWithMaterial(bool enable, Material material, int passes) {
		blitMaterial = enable ? material : null;
		// A pass count below 1 is raised to 1, so an enabled material always runs at least once.
		blitPasses = Mathf.Max(1, passes);
	}

	void OnRenderImage(RenderTexture src, RenderTexture dest) {
		if (blitMaterial == null) {
			Graphics.Blit(src, dest);
			return;
		}
		RenderTexture current = src;
		// With blitPasses 3 the chain is src to t1, t1 to t2 (t1 released), then t2 to dest (t2
		// released), giving three material passes. The src texture is never released here.
		for (int i = 0; i < blitPasses - 1; i++) {
			RenderTexture next = RenderTexture.GetTemporary(src.width, src.height);
			Graphics.Blit(current, next, blitMaterial, 0);
			if (current != src) RenderTexture.ReleaseTemporary(current);
			current = next;
		}
		Graphics.Blit(current, dest, blitMaterial, 0);
		if (current != src) RenderTexture.ReleaseTemporary(current);
	}
}
