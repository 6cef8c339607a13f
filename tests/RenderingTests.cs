// Tests of the rendering effects: camera effects, fractal worlds, GPU particles and foliage, water ripples, environment effects.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zlib;
using UnityEngine;
using UnityEngine.Rendering;
using WaterRipple;
using Xunit;

// Scene parts the effects stand in, built as the game's scenes hold them.
static class EffectScene {
	// A camera rendering into a small texture, cleared to a solid color (what a frame with nothing drawn gives).
	public static Camera Camera(string name, Color background, int size = 4) {
		// The new object holds only this camera, so a test can add effect components to
		// cam.gameObject without clashing with anything else.
		GameObject go = new GameObject(name);
		Camera cam = go.AddComponent<Camera>();
		// Square target of size by size pixels with a 24-bit depth buffer; EffectScene.Pixel reads
		// its first pixel back.
		cam.targetTexture = new RenderTexture(size, size, 24);
		// A solid-color clear makes every pixel of an untouched frame equal backgroundColor, which
		// is what the tests compare against.
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = background;
		return cam;
	}

	/// <summary>
	/// Each call makes a fresh GameObject, so no two helpers share an object. With a null parent it
	/// stays at the scene root.
	/// </summary>
	public static T Add<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// A scene as the game's rooms hold it: the start's managers and player (at `position`), then what `build` adds; one frame run.
	public static Player Load(Vector3 position, System.Action<Player> build) {
		// The prefabs are registered before the scene is registered and loaded, so the builders
		// below can use them.
		Scenes.RegisterPrefabs();
		Player player = null;
		// The lambda runs only when the scene loads. player is assigned inside it, so it stays
		// null if the scene never builds.
		Host.RegisterScene("Effects", () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
			player = Scenes.BuildPlayer(position);
			// build runs after the player exists, so callers can attach components to the player's
			// cameras or read its position.
			build(player);
		});
		UnityEngine.SceneManagement.SceneManager.LoadScene("Effects");
		// One frame is run so the freshly built objects have been updated once before the caller
		// inspects them.
		Host.RunFrames(1);
		return player;
	}

	public static Mesh Quad() {
		// A unit square centred on the origin in the XY plane (z = 0), made of two triangles.
		// GPUMeshParticlesAreSpreadOverTheMeshSurface relies on these ±0.5 bounds.
		return new Mesh {
			vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) },
			triangles = new[] { 0, 2, 1, 0, 3, 2 },
		};
	}

	// A mesh object with its own material, as a scene's MeshRenderer holds it.
	public static MeshRenderer Mesh(string name, string shader, Transform parent = null) {
		MeshRenderer r = Add<MeshRenderer>(name, parent);
		r.gameObject.AddComponent<MeshFilter>().sharedMesh = Quad();
		// Each object gets its own new Material, so settings a component writes into one object's
		// material don't show up on another's.
		r.sharedMaterial = new Material(Shader.Find(shader));
		return r;
	}

	// A binary TextAsset as the engine loads one from the project's files (e.g. a .bytes file).
	public static TextAsset Bytes(byte[] data, string name) {
		// Uses reflection to reach TextAsset's non-public instance constructor that takes (byte[],
		// string), because the constructor used in Water takes only a string. If no such
		// constructor exists, GetConstructor returns null and the Invoke call fails.
		return (TextAsset)typeof(TextAsset).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(byte[]), typeof(string) }, null).Invoke(new object[] { data, name });
	}

	// Runs frames until the game's worker thread has delivered (it runs on the thread pool, as in the game).
	public static void RunUntil(System.Func<bool> done) {
		// Checks done before every frame and stops after at most 500 frames, sleeping 2 ms between
		// frames to give the pool thread time. On timeout it returns quietly, and the caller's
		// assertions then fail.
		for (int i = 0; i < 500 && !done(); i++) {
			Host.RunFrames(1);
			System.Threading.Thread.Sleep(2);
		}
	}

	// A 5×5 water grid in the mesh's XY plane (heights along its z), lying flat once the object is turned,
	// with its connection data: the border vertices, then each vertex and its four neighbours.
	public static WaterSurface Water(float forceStrength) {
		GameObject go = new GameObject("Water");
		// The object stays inactive while it is configured, so WaterSurface is not initialised
		// until every field below is set; activation happens at the end.
		go.SetActive(false);
		// A −90° turn about X maps local z to world up and local y to world −z. For example, local
		// (0.5, 0.5) lands at world (0.5, 0, −0.5).
		go.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
		Vector3[] vertices = new Vector3[25];
		List<int> triangles = new List<int>(), border = new List<int>();
		System.Text.StringBuilder lines = new System.Text.StringBuilder();
		for (int y = 0; y < 5; y++) {
			for (int x = 0; x < 5; x++) {
				int i = y * 5 + x;
				// Vertices are spaced 0.5 apart from −1 to 1, and the index is y*5+x. Vertex 12 (x
				// = 2, y = 2) is the centre at (0, 0), and vertex 11 is its left neighbour at
				// (−0.5, 0).
				vertices[i] = new Vector3(x * 0.5f - 1f, y * 0.5f - 1f, 0f);
				// The 16 vertices on the outer ring are listed as border: 0–4, 5, 9, 10, 14, 15,
				// 19 and 20–24. The water test expects samples of these (0, 4, 20, 24, 2, 10) to
				// stay flat.
				if (x == 0 || y == 0 || x == 4 || y == 4) border.Add(i);
				// Each of the 4×4 cells gives two triangles, so the mesh has 32 triangles and 96
				// indices.
				if (x < 4 && y < 4) triangles.AddRange(new[] { i, i + 5, i + 1, i + 1, i + 5, i + 6 });
				// Neighbours go in the order left, right, below, above. Corners get 2, edge
				// vertices 3 and interior vertices 4.
				List<int> n = new List<int>();
				if (x > 0) n.Add(i - 1);
				if (x < 4) n.Add(i + 1);
				if (y > 0) n.Add(i - 5);
				if (y < 4) n.Add(i + 5);
				// Each vertex adds a new line holding its index and then its neighbours. For
				// example, vertex 0 gives "0 1 5" and vertex 12 gives "12 11 13 7 17".
				lines.Append("\n" + i + " " + string.Join(" ", n));
			}
		}
		Mesh mesh = new Mesh { vertices = vertices, triangles = triangles.ToArray() };
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>();
		// A trigger box covering the 2×2 grid. It is thin along local z, which is world up after
		// the turn, so objects falling through the surface enter it.
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(2f, 2f, 0.01f);
		box.isTrigger = true;
		WaterSurface water = go.AddComponent<WaterSurface>();
		// The connection text is the border indices on one space-separated line, followed by the
		// per-vertex lines built above.
		water.m_connectionData = new TextAsset(string.Join(" ", border) + lines);
		water.m_forceStrenght = forceStrength;
		water.m_interpolate = false;
		// The splash prefab: a particle system aiming its particles at a collider above it.
		GameObject splash = new GameObject("Splash");
		ParticleBirth birth = splash.AddComponent<ParticleBirth>();
		birth.m_system = splash.AddComponent<ParticleSystem>();
		// The Dome collider sits 3 units above the splash origin and is 200×1×200, so it spans
		// well beyond the 2×2 water.
		BoxCollider dome = Add<BoxCollider>("Dome", splash.transform);
		dome.center = new Vector3(0f, 3f, 0f);
		dome.size = new Vector3(200f, 1f, 200f);
		birth.m_collider = dome;
		birth.m_birthRadius = 0.2f;
		// 20 matches the particleCount the water test expects right after the splash.
		birth.m_particleCount = 20;
		// The splash object is registered under this resource path and is also assigned directly
		// to m_splashEffect.
		Host.RegisterResource("Prefabs/Water/Splash", splash);
		water.m_splashEffect = splash;
		// Activating last means the surface starts with its mesh, collider, connection data and
		// splash already in place.
		go.SetActive(true);
		return water;
	}

	public static Color Pixel(RenderTexture rt) {
		// Copies the first pixel of rt into a 1×1 texture by making rt the active render texture.
		// RenderTexture.active is left pointing at rt afterwards. Since the targets are cleared to
		// one color, this single pixel stands for the whole frame.
		Texture2D read = new Texture2D(1, 1);
		RenderTexture.active = rt;
		read.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
		return read.GetPixel(0, 0);
	}
}

/// <summary>
/// log, Logged, GameFolder, Audio, Playing, Zone and Switch used below come from GameTest.
/// </summary>
public class RenderingTests : GameTest {
	/// <summary>
	/// Fully opaque, so it can be compared exactly with pixels read back from the camera targets.
	/// </summary>
	static readonly Color Red = new Color(1f, 0f, 0f, 1f);

	[Fact]
	public void ImageEffectsFilterEachFrameIntoTheCameraTarget() {
		// A 2³ LUT as ColorCorrection reads it: <GameFolder><lut name>.lut, the size then RGB bytes.
		File.WriteAllBytes(Path.Combine(GameFolder, "Warm.lut"), new byte[] { 2 }.Concat(Enumerable.Repeat((byte)128, 24)).ToArray());
		Camera cam = EffectScene.Camera("Main Camera", Red);
		GameObject go = cam.gameObject;
		ColorCorrection cc = go.AddComponent<ColorCorrection>();
		// The texture's name selects the file: "Warm" makes ColorCorrection read the Warm.lut
		// written above.
		cc.lut = new Texture2D(4, 2) { name = "Warm" };
		BlitWithMaterial blit = go.AddComponent<BlitWithMaterial>();
		blit.blitMaterial = new Material(Shader.Find("Custom/Blit"));
		blit.numPasses = 3;
		SSRR ssrr = go.AddComponent<SSRR>();
		ssrr.material = new Material(Shader.Find("SSRR"));
		ssrr.blurMaterial = new Material(Shader.Find("Blur"));
		ssrr.blendMaterial = new Material(Shader.Find("Blend"));
		ssrr.stepLength = 0.5f;
		go.AddComponent<FractalMapper>();
		Bloom bloom = go.AddComponent<Bloom>();
		bloom.blurMaterial = new Material(Shader.Find("Bloom"));
		go.AddComponent<DirtyFlares>();
		BlitTexture blitTexture = go.AddComponent<BlitTexture>();
		blitTexture.blitTexture = new Texture2D(2, 2);
		blitTexture.blitMaterial = blitTexture.blendMaterial = new Material(Shader.Find("Custom/Blend"));
		VolumeFog fog = go.AddComponent<VolumeFog>();
		fog.mat = new Material(Shader.Find("Custom/Volume Fog"));
		fog.quality = VolumeFog.Resolution.Quarter;
		fog.density = 0.3f;
		MotionDetail motion = go.AddComponent<MotionDetail>();

		// Two frames, so every effect on the camera has rendered at least once after its first
		// frame.
		Host.RunFrames(2);

		// Any effect that threw or logged that it was disabling itself would leave a matching line
		// in the log.
		Assert.DoesNotContain(log, l => l.Contains("Exception") || l.Contains("disabled"));
		Assert.True(cc.enabled);
		// With every effect attached, the solid red clear still reads back as pure red.
		Assert.Equal(Red, EffectScene.Pixel(cam.targetTexture));
		Assert.NotEqual(new Matrix4x4(), Shader.GetGlobalMatrix("_VP_INV"));
		Assert.Equal(0.5f, ssrr.material.GetFloat("_StepLength"));
		Assert.Equal(new Vector4(0.1f / 512f, 0f, 0f, 0f), ssrr.blurMaterial.GetVector("_Offsets"));
		Assert.NotNull(ssrr.blendMaterial.GetTexture("_ColorBuffer"));
		Assert.NotNull(bloom.blurMaterial.GetTexture("_PrevTexture"));
		Assert.Same(blitTexture.blitTexture, blitTexture.blendMaterial.GetTexture("_SubTex"));
		Assert.Equal(0.3f, fog.mat.GetFloat("_Density"));
		Assert.NotNull(fog.mat.GetTexture("_EdgeTex"));
		// MotionDetail is expected to turn on the MotionVectors bit of the camera's
		// depthTextureMode.
		Assert.True((cam.depthTextureMode & DepthTextureMode.MotionVectors) != 0);
	}

	[Fact]
	public void ColorCorrectionWithoutItsLutFileTurnsItselfOffAndShift0TogglesIt() {
		Camera cam = EffectScene.Camera("Main Camera", Red);
		ColorCorrection cc = cam.gameObject.AddComponent<ColorCorrection>();
		// No Missing.lut is written, so reading the LUT fails and the component switches itself
		// off in its first frame.
		cc.lut = new Texture2D(4, 2) { name = "Missing" };
		// Debug keys must be on for the Shift+0 toggle tested below.
		Settings.SetBool(Settings.DEBUG_KEYS, true);
		Host.RunFrames(1);
		Assert.True(Logged("Unable to read LUT"));
		Assert.True(Logged("ColorCorrection will be disabled"));
		Assert.False(cc.enabled);
		Assert.Equal(Red, EffectScene.Pixel(cam.targetTexture));

		// The component is re-enabled by hand, because it disabled itself above and would not
		// otherwise react to the keys.
		cc.enabled = true;
		Host.SetKey(KeyCode.RightShift, true);
		Host.SetKey(KeyCode.Alpha0, true);
		Host.RunFrames(1);
		// The toggle is expected to clear doColorCorrection while leaving the component enabled.
		// Both keys are still held afterwards.
		Assert.False(cc.doColorCorrection);
		Assert.True(cc.enabled);
	}

	[Fact]
	public void DelayedRenderShowsTheFrameFromFrameDelayFramesBefore() {
		Camera cam = EffectScene.Camera("External Camera", Color.black);
		cam.gameObject.AddComponent<DelayedRender>().frameDelay = 2;
		Color[] colors = { Red, Color.green, Color.blue, Color.white };
		// A different background is set each frame, and from the third frame on the target should
		// show the color from two frames earlier. For example, at i = 2 blue is set but red
		// (colors[0]) is read back.
		for (int i = 0; i < colors.Length; i++) {
			cam.backgroundColor = colors[i];
			Host.RunFrames(1);
			if (i >= 2) Assert.Equal(colors[i - 2], EffectScene.Pixel(cam.targetTexture));
		}
	}

	[Fact]
	public void CameraFadeBlendsToItsEndColorThenRemovesItsCamera() {
		Camera cam = EffectScene.Camera("Fade Camera", Red);
		CameraFade fade = cam.gameObject.AddComponent<CameraFade>();
		fade.startColor = Color.black;
		fade.endColor = new Color(0f, 0f, 0f, 0f);
		fade.initialDelay = 0.5f;
		fade.duration = 1f;
		// After 1 s the fade's 0.5 s delay plus 1 s duration (1.5 s) has not run out, so the fade
		// must still exist.
		Host.RunSeconds(1f, 0.1f);
		// Unity's overloaded == makes a destroyed object compare equal to null, which is what this
		// check and the one after the next run rely on.
		Assert.True(fade != null);
		Assert.Equal(Red, EffectScene.Pixel(cam.targetTexture));
		// At 2 s the 1.5 s fade is over, and its camera is expected to be destroyed.
		Host.RunSeconds(1f, 0.1f);
		Assert.True(cam == null);
	}

	[Fact]
	public void PlayerCameraEffectsSetDesaturationFogFractalAndTheHealthLook() {
		FractalMapper fractal = null;
		VolumeFog fog = null;
		Player player = EffectScene.Load(Vector3.zero, p => {
			fractal = p.screenCamera.gameObject.AddComponent<FractalMapper>();
			fractal.enabled = false;
			fog = p.screenCamera.gameObject.AddComponent<VolumeFog>();
		});
		PlayerCameraEffects effects = player.cameraEffects;
		// At health 0.25 the automatic effects are expected to give _Desaturate 1 − 0.25 = 0.75
		// (checked to 2 decimals) and leave _Brightness at 1.
		player.health = 0.25f;
		Host.RunFrames(1);
		Assert.Equal(0.75f, Shader.GetGlobalFloat("_Desaturate"), 2);
		Assert.Equal(1f, Shader.GetGlobalFloat("_Brightness"));

		// Turning off the automatic health effects keeps the health look from overwriting the
		// manual values set next.
		effects.enableAutomaticHealthEffects = false;
		effects.SetDesaturate(0.5f, 0.2f);
		effects.SetFogDensity(0.05f, 0.5f);
		effects.SetFractal(0.8f, 2f);
		// Passing false is expected to disable the VolumeFog added to the screen camera.
		effects.SetVolumetricRenderers(false);
		effects.BlitWithMaterial(true, new Material(Shader.Find("Custom/Post Process/HQ2X")), 3);
		Host.RunFrames(1);
		Assert.Equal(0.5f, Shader.GetGlobalFloat("_Desaturate"));
		Assert.Equal(0.2f, Shader.GetGlobalFloat("_Brightness"));
		Assert.True(RenderSettings.fog);
		Assert.Equal(0.05f, RenderSettings.fogDensity);
		Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 0.5f), RenderSettings.fogColor);
		// A non-zero fractal amount is expected to enable the FractalMapper that the scene builder
		// had disabled.
		Assert.True(fractal.enabled);
		Assert.Equal(0.8f, Shader.GetGlobalFloat("_FractalAmount"));
		Assert.False(fog.enabled);
		// No frame is run here: SetFractal with amount 0 is expected to disable the mapper
		// immediately.
		effects.SetFractal(0f, 1f);
		Assert.False(fractal.enabled);
	}

	[Fact]
	public void CameraRigsFollowTheirSourceRenderHighresAndAlignToTheFrustum() {
		Settings.SetBool(Settings.DEBUG_KEYS, true);
		Camera main = EffectScene.Camera("Main Camera", Red);
		main.clearFlags = CameraClearFlags.Skybox;
		// Rendering to the screen leaves HighresRender to supply the camera's target texture.
		main.targetTexture = null;
		main.fieldOfView = 70f;
		HighresRender highres = main.gameObject.AddComponent<HighresRender>();
		highres.res = HighresRender.ResolutionDefinition.x2_0;
		Camera copy = EffectScene.Camera("Copy Camera", Red);
		copy.gameObject.AddComponent<CopyCamera>().sourceCamera = main;
		// A CopyCamera with no sourceCamera is expected to have been destroyed after two frames.
		CopyCamera orphan = EffectScene.Camera("Orphan", Red).gameObject.AddComponent<CopyCamera>();
		GameObject sign = new GameObject("Sign");
		sign.transform.position = new Vector3(3f, 3f, 10f);
		AlignToFrustum align = sign.AddComponent<AlignToFrustum>();
		// The sign starts at (3, 3, 10). Alignment (0.5, 0.5) is expected to move it to x = 0, y =
		// 0, the centre of the main camera's view from the origin.
		align.alignment = new Vector2(0.5f, 0.5f);
		Host.RunFrames(2);

		Assert.Equal(70f, copy.fieldOfView);
		Assert.True(orphan == null);
		// x2_0 gives 3840×2160, twice the 1920×1080 screen size the other tests expect.
		Assert.Equal(3840, main.targetTexture.width);
		Assert.Equal(2160, main.targetTexture.height);
		Camera blitCam = main.transform.Find("Blit Camera").GetComponent<Camera>();
		Assert.Same(main.targetTexture, blitCam.GetComponent<SimpleBlit>().blitTexture);
		Assert.NotNull(blitCam.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>());
		Assert.Equal(0f, sign.transform.position.x, 3);
		Assert.Equal(0f, sign.transform.position.y, 3);

		// With debug keys on, Shift+R is expected to step the resolution from x2_0 to x3_0, giving
		// 3 × 1920 = 5760 pixels wide.
		Host.SetKey(KeyCode.RightShift, true);
		Host.SetKey(KeyCode.R, true);
		Host.RunFrames(1);
		Host.SetKey(KeyCode.R, false);
		Assert.Equal(HighresRender.ResolutionDefinition.x3_0, highres.res);
		Assert.Equal(5760, main.targetTexture.width);
		// Disabling takes effect without a frame: the camera goes back to rendering to the screen
		// and the blit camera is deactivated.
		highres.enabled = false;
		Assert.Null(main.targetTexture);
		Assert.False(blitCam.gameObject.activeSelf);
	}

	[Fact]
	public void ComponentCullingEnablesItsComponentWhileItsSphereIsInView() {
		Camera cam = EffectScene.Camera("Main Camera", Red);
		// Tagging the camera MainCamera lets Camera.main find it.
		cam.tag = "MainCamera";
		ComponentCulling culling = EffectScene.Add<ComponentCulling>("Culling");
		CameraFade target = EffectScene.Add<CameraFade>("Target");
		// Here CameraFade serves only as a Behaviour to toggle. With autoDestroy off it does not
		// remove itself while enabled.
		target.autoDestroy = false;
		target.enabled = false;
		// The sphere sits 10 units ahead on +z with radius 1, inside the view of the camera at the
		// origin.
		culling.SetComponent(target, new BoundingSphere(new Vector3(0f, 0f, 10f), 1f));
		Host.RunFrames(2);
		Assert.True(target.enabled);
		// Turning 180° about Y makes the camera face −z, so the sphere falls behind it and its
		// component is expected to be switched off.
		cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		Host.RunFrames(2);
		Assert.False(target.enabled);
	}
	[Fact]
	public void FractalGBufferCombinerRendersTheObjectIntoItsBuffersForEachCamera() {
		FractalGBufferCombiner combiner = null;
		Player player = EffectScene.Load(Vector3.zero, p => {
			MeshRenderer fractal = EffectScene.Mesh("Fractal", "Custom/Raymarchers/Menger");
			fractal.transform.position = new Vector3(0f, 1.6f, 5f);
			combiner = fractal.gameObject.AddComponent<FractalGBufferCombiner>();
			combiner.originalMaterial = fractal.sharedMaterial;
			// Downscale x2 is expected to halve the 1920-pixel width, giving the 960-pixel tex1
			// checked below.
			combiner.downscale = FractalGBufferCombiner.Downscale.x2;
			combiner.useHQ2X = true;
		});
		Camera cam = player.GetActiveCamera();
		MeshRenderer fractal = combiner.GetComponent<MeshRenderer>();
		Host.RunFrames(2);

		// forceAdaptiveVRDownsample is a static flag. It is expected to be set while the combiner
		// is enabled and cleared when it is disabled.
		Assert.True(PlayerCamera.forceAdaptiveVRDownsample);
		FractalGBufferCombiner.CamData data = combiner.buffers[cam];
		Assert.Equal(960, data.tex1.width);
		Assert.Equal(RenderTextureFormat.ARGBFloat, data.tex4.format);
		Assert.Same(data.tex1, combiner.material.GetTexture("_MainTex"));
		Assert.Same(data.tex4, combiner.material.GetTexture("_MT4"));
		Assert.Same(combiner.material, fractal.sharedMaterial);
		// The object itself stays on layer 0, while the buffer camera (parented to it) culls
		// everything except "Solo Render".
		Assert.Equal(0, fractal.gameObject.layer);
		Assert.Equal(1 << LayerMask.NameToLayer("Solo Render"), data.cam.cullingMask);
		Assert.Same(fractal.transform, data.cam.transform.parent);
		// Only the player's active camera has rendered the object, so buffers holds exactly one
		// entry.
		Assert.Single(combiner.buffers);

		combiner.enabled = false;
		Assert.False(PlayerCamera.forceAdaptiveVRDownsample);
	}

	[Fact]
	public void FractalWorldsAnimateTheirMaterials() {
		Audio(1f, "Space and Time");
		Camera cam = EffectScene.Camera("Main Camera", Red);
		MeshRenderer fade = EffectScene.Mesh("FadeIn", "Custom/Raymarchers/Fractal");
		fade.gameObject.AddComponent<FractalFadeIn>();
		MeshRenderer menger = EffectScene.Mesh("Menger", "Custom/Raymarchers/Menger");
		menger.gameObject.AddComponent<MengerAnimator>();
		MeshRenderer kinect = EffectScene.Mesh("Kinect", "Custom/Raymarchers/Kinect");
		// The object is kept inactive while the textures and frame rate are set, so the animator
		// sees them when it is activated.
		kinect.gameObject.SetActive(false);
		KinectMarcherAnimator kma = kinect.gameObject.AddComponent<KinectMarcherAnimator>();
		// The textures are deliberately out of name order (b, c, a). The assertions expect them to
		// be shown in array order, not sorted by name.
		Texture2D[] frames = { new Texture2D(1, 1) { name = "b" }, new Texture2D(1, 1) { name = "c" }, new Texture2D(1, 1) { name = "a" } };
		// The animator gets a copy of the array, so the test keeps its own order to compare
		// against.
		kma.animationTextures = (Texture2D[])frames.Clone();
		kma.frameRate = 2f;
		kinect.gameObject.SetActive(true);
		Host.RunFrames(1, 0.25f);
		Material fadeMat = fade.GetComponent<FractalFadeIn>().mat;
		Assert.True(Playing("Space and Time"));
		Assert.True(fadeMat.GetFloat("_MyTime") > 0f);
		Assert.True(fadeMat.GetVector("_Offset").x > 5.9f);
		Assert.Equal(0f, menger.sharedMaterial.GetFloat("_MyTime"));
		// The first texture is expected after 0.25 s, the second after 1.0 s in total and the
		// third after 1.5 s.
		Assert.Same(frames[0], kinect.material.GetTexture("_DepthTexture"));

		Host.RunFrames(3, 0.25f);
		Assert.Same(frames[1], kinect.material.GetTexture("_DepthTexture"));
		Host.RunFrames(2, 0.25f);
		Assert.Same(frames[2], kinect.material.GetTexture("_DepthTexture"));
		Host.RunSeconds(14f, 0.25f);
		// After about 15 s, _MyTime on the Menger material is expected to have moved from 0 to
		// about 0.25.
		Assert.InRange(menger.sharedMaterial.GetFloat("_MyTime"), 0.249f, 0.25f);
		Host.RunSeconds(16f, 0.25f);
		Assert.Equal(new Vector4(0.75f, 0f, 0f, 4.87f), fadeMat.GetVector("_Offset"));
	}

	[Fact]
	public void MengerKeyAnimatorMovesTimeCameraBlurAndResolutionByDebugKeys() {
		Settings.SetBool(Settings.DEBUG_KEYS, true);
		Camera cam = EffectScene.Camera("Render Camera", Red);
		cam.fieldOfView = 60f;
		DepthOfFieldScatter dof = cam.gameObject.AddComponent<DepthOfFieldScatter>();
		MeshRenderer menger = EffectScene.Mesh("Menger", "Custom/Raymarchers/Menger");
		menger.sharedMaterial.SetFloat("_MyTime", 1f);
		MengerKeyAnimator mka = menger.gameObject.AddComponent<MengerKeyAnimator>();
		mka.renderCam = cam;
		mka.dof = dof;
		Host.RunFrames(1);
		// The keys stay held for the whole second below. Over that time _MyTime is expected to
		// rise from 1 to 1.5 and the field of view from 60 to 65.
		foreach (KeyCode k in new[] { KeyCode.KeypadMinus, KeyCode.Keypad8, KeyCode.Keypad4, KeyCode.Keypad9 }) Host.SetKey(k, true);
		Host.RunSeconds(1f, 0.25f);
		Assert.Equal(1.5f, menger.material.GetFloat("_MyTime"), 3);
		Assert.Equal(1f, menger.transform.position.y, 3);
		Assert.Equal(65f, cam.fieldOfView, 3);
		Assert.Equal(7f, dof.maxBlurSize, 3);
	}

	[Fact]
	public void NormalParticlesRenderBlurredNormalsBeforeEachCull() {
		// An 8-pixel target so the normal buffer is 8 wide. The expected blur offset of 1/8 in y
		// is then one texel of that buffer.
		Camera cam = EffectScene.Camera("Main Camera", Red, 8);
		NormalParticles np = cam.gameObject.AddComponent<NormalParticles>();
		np.normalShader = Shader.Find("Custom/Particles/Normals");
		np.numBlurPasses = 2;
		RenderFX fx = EffectScene.Add<RenderFX>("RenderFX");
		fx.blurMaterial = new Material(Shader.Find("Custom/Blur"));
		Host.RunFrames(1);
		// The blurred normal buffer is expected to be published globally as _BlurredNormals and
		// also used as the child camera's target.
		Assert.Same(np.normalBuffer, Shader.GetGlobalTexture("_BlurredNormals"));
		Assert.Equal(8, np.normalBuffer.width);
		Assert.Equal(new Vector4(0f, 1f / 8f, 0f, 0f), fx.blurMaterial.GetVector("_Offset"));
		Assert.Same(np.normalBuffer, cam.transform.Find("_NormalParticles Camera").GetComponent<Camera>().targetTexture);
	}

	[Fact]
	public void FractalMapperMaterialsAreSharedThroughTheMaterialManager() {
		Material source = new Material(Shader.Find("Custom/Post Process/Fractal Mapper"));
		FractalMapper a = EffectScene.Camera("Left", Red).gameObject.AddComponent<FractalMapper>();
		GameObject right = EffectScene.Camera("Right", Red).gameObject;
		right.SetActive(false);
		// The right camera's FractalMapper gets its material while its object is inactive, so its
		// setup only runs at activation below.
		right.AddComponent<FractalMapper>().material = source;
		// The left mapper is disabled around the assignment so it goes through its enable path
		// again with the new material.
		a.enabled = false;
		a.material = source;
		a.enabled = true;
		right.SetActive(true);
		FractalMapper b = right.GetComponent<FractalMapper>();
		// The mapper is expected to hold the MaterialManager's instance for source rather than
		// source itself, still with the same shader.
		Assert.NotSame(source, b.material);
		Assert.Same(MaterialManager.instance.GetMaterialInstance(source), b.material);
		Assert.Same(source.shader, b.material.shader);
		Assert.True(Logged("fmShader = "));
	}

	[Fact]
	public void DeitiesTunnelSetsOneParticlePerRingSegment() {
		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0f, 10f, 0f);
		ParticleSystem ps = EffectScene.Add<ParticleSystem>("Tunnel", cam.transform);
		DeitiesTunnel tunnel = ps.gameObject.AddComponent<DeitiesTunnel>();
		// 8 segments times 16 circles is 128 particles. Both the live particle count and
		// maxParticles are expected to equal that.
		tunnel.numSegments = 8;
		tunnel.numCircles = 16;
		tunnel.radius = 4f;
		tunnel.wobbleRadius = 0f;
		tunnel.particleMaterial = new Material(Shader.Find("Particles/Additive"));
		Host.RunFrames(1);
		Assert.Equal(128, ps.particleCount);
		Assert.Equal(128, ps.maxParticles);
		Assert.Same(tunnel.particleMaterial, ps.GetComponent<Renderer>().sharedMaterial);
	}
	[Fact]
	public void GPUTreeParticlesLoadTheirPackedStreamIntoTheCameraCommandBuffer() {
		ParticleMesh tree = new ParticleMesh {
			particles = new[] { new Vector4(1f, 2f, 3f, 4f), new Vector4(-1f, 0.5f, 2f, 1f) },
			normals = new[] { Vector3.up, Vector3.left },
			colors = new[] { Red, Color.green },
			rotation = new[] { Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 90f, 0f), Vector3.one), Matrix4x4.identity },
		};
		MemoryStream stream = new MemoryStream();
		// The particle mesh is written to the stream and then deflate-compressed with Ionic.Zlib
		// below, which is the form the renderer's data asset is read in.
		tree.WriteToStream(new BinaryWriter(stream));
		Camera cam = EffectScene.Camera("Main Camera", Red);
		GameObject go = new GameObject("Tree");
		// The object stays inactive so data, material and size are all set before the renderer is
		// enabled.
		go.SetActive(false);
		GPUTreeParticleRenderer renderer = go.AddComponent<GPUTreeParticleRenderer>();
		renderer.material = new Material(Shader.Find("Custom/GPU Tree Particles"));
		renderer.particleSize = 0.3f;
		renderer.data = EffectScene.Bytes(DeflateStream.CompressBuffer(stream.ToArray()), "tree");
		go.SetActive(true);
		// The data is decoded on the worker thread, so frames are run until ParticlesReady reports
		// true. One more frame then lets the renderer attach its command buffer.
		EffectScene.RunUntil(renderer.ParticlesReady);
		Host.RunFrames(1);

		Assert.True(renderer.ParticlesReady());
		Matrix4x4[] rotation = new Matrix4x4[2];
		renderer.particleMesh.bufferRotation.GetData(rotation);
		// The GPU buffers read back are expected to match the source arrays element by element,
		// and so are the CPU-side particles and normals.
		Assert.Equal(tree.rotation, rotation);
		Color[] colors = new Color[2];
		renderer.particleMesh.bufferColors.GetData(colors);
		Assert.Equal(tree.colors, colors);
		Assert.Equal(tree.particles, renderer.particleMesh.particles);
		Assert.Equal(tree.normals, renderer.particleMesh.normals);
		Assert.Equal(0.3f, renderer.material.GetFloat("_Size"));
		Assert.NotEqual(new Matrix4x4(), renderer.material.GetMatrix("_MVP"));
		CommandBuffer buffer = Assert.Single(cam.GetCommandBuffers(CameraEvent.AfterGBuffer));
		Assert.Equal("GPUParticleRenderer", buffer.name);

		// Disabling is expected to remove the AfterGBuffer command buffer at once, without another
		// frame.
		renderer.enabled = false;
		Assert.Empty(cam.GetCommandBuffers(CameraEvent.AfterGBuffer));
	}

	[Fact]
	public void GPUParticlesWithoutDataAreRandomLeavesAndSkipCamerasNotSeeingTheirLayer() {
		Camera cam = EffectScene.Camera("Main Camera", Red);
		Camera ui = EffectScene.Camera("UI Camera", Red);
		// The UI camera sees only the UI layer, and the tree object stays on layer 0, so that
		// camera gets no command buffer.
		ui.cullingMask = 1 << LayerMask.NameToLayer("UI");
		GameObject go = new GameObject("Tree");
		go.SetActive(false);
		GPUTreeParticleRenderer renderer = go.AddComponent<GPUTreeParticleRenderer>();
		renderer.material = new Material(Shader.Find("Custom/GPU Tree Particles"));
		renderer.particleAmount = 200;
		go.SetActive(true);
		Host.RunFrames(1);

		Assert.True(renderer.ParticlesReady());
		Assert.Equal(200, renderer.particleMesh.bufferPoints.count);
		for (int i = 0; i < 200; i++) {
			// Entries with zero alpha are skipped. Only visible leaves are checked for height and
			// for w in the range 0 to 7.
			if (renderer.particleMesh.colors[i].a == 0f) continue;
			Assert.True(renderer.particleMesh.particles[i].y >= -0.05f);
			Assert.InRange(renderer.particleMesh.particles[i].w, 0f, 7f);
		}
		Assert.Single(cam.GetCommandBuffers(CameraEvent.AfterGBuffer));
		Assert.Empty(ui.GetCommandBuffers(CameraEvent.AfterGBuffer));
	}

	[Fact]
	public void GPUMeshParticlesAreSpreadOverTheMeshSurface() {
		Camera cam = EffectScene.Camera("Main Camera", Red);
		GameObject go = new GameObject("Mesh Particles");
		go.SetActive(false);
		GPUMeshParticleRenderer renderer = go.AddComponent<GPUMeshParticleRenderer>();
		renderer.material = new Material(Shader.Find("Custom/GPU Mesh Particles"));
		renderer.mesh = EffectScene.Quad();
		renderer.particleAmount = 100;
		go.SetActive(true);
		Host.RunFrames(1);

		Assert.Equal(100, renderer.particleMesh.particleCount);
		Vector4[] points = new Vector4[100];
		renderer.particleMesh.bufferPoints.GetData(points);
		// Every point must lie on the quad: x and y within ±0.5 and z exactly 0.
		Assert.All(points, p => {
			Assert.InRange(p.x, -0.5f, 0.5f);
			Assert.InRange(p.y, -0.5f, 0.5f);
			Assert.Equal(0f, p.z);
		});
		Assert.Single(cam.GetCommandBuffers(CameraEvent.AfterGBuffer));
	}

	[Fact]
	public void MeshToParticlesGivesEachParticleItsSurfaceNormal() {
		// Unity's primitive cube has 24 vertices (4 per face), matching the 24 particles expected.
		Mesh mesh = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
		ParticleMesh particles = MeshToParticles.GetParticles(mesh, 4f, Vector3.one * 2f, true, false);
		Assert.Equal(24, particles.particleCount);
		Assert.Equal(24, particles.normals.Length);
		for (int i = 0; i < 24; i++) {
			Vector3 p = particles.particles[i], n = particles.normals[i];
			Assert.Equal(1f, n.magnitude, 3);
			// Each point has unit distance along its unit normal, which fits the cube's 0.5
			// half-extent doubled. For example, a point at (1, y, z) with normal (1, 0, 0) gives a
			// dot product of 1.
			Assert.Equal(1f, Vector3.Dot(p, n), 3);
		}
	}

	[Fact]
	public void ScreenToParticlesHandsItsCameraRenderToTheParticleMaterial() {
		Camera cam = EffectScene.Camera("Main Camera", Red);
		cam.clearFlags = CameraClearFlags.Skybox;
		ScreenToParticles stp = cam.gameObject.AddComponent<ScreenToParticles>();
		stp.particleMaterial = new Material(Shader.Find("Custom/Screen Particles"));
		stp.particleCount = 5000;
		Host.RunFrames(1);
		RenderTexture rt = (RenderTexture)stp.particleMaterial.GetTexture("_RenderTex");
		Assert.Equal(1920f, stp.particleMaterial.GetFloat("_Width"));
		Assert.Equal(1080f, stp.particleMaterial.GetFloat("_Height"));
		Assert.Equal(5000f, stp.particleMaterial.GetFloat("_Count"));
		// The particle material's _RenderTex is expected to be the target of a separate "Render
		// Camera" object, point-filtered, with the screen size 1920×1080 and the count passed to
		// the shader.
		Assert.Same(rt, GameObject.Find("Render Camera").GetComponent<Camera>().targetTexture);
		Assert.Equal(FilterMode.Point, rt.filterMode);
	}

	[Fact]
	public void PositionTextureTurnsBrightPixelsIntoPointsWithNormals() {
		Texture2D mask = new Texture2D(4, 4);
		// Two bright pixels in a 4×4 mask.
		mask.SetPixel(1, 1, Color.white);
		mask.SetPixel(2, 1, Color.white);
		Texture2D positions = null, normals = null;
		RenderFX host = EffectScene.Add<RenderFX>("Credits");
		host.StartCoroutine(PositionTexture.CreateTexture(mask, 0.5f, 3, 2f, (p, n) => { positions = p; normals = n; }));
		EffectScene.RunUntil(() => positions != null);

		Assert.Equal(4, positions.width);
		Assert.Equal(FilterMode.Point, positions.filterMode);
		Color[] pixels = positions.GetPixels();
		// Entries 0–2 are expected to come from the first bright pixel and entries 3–5 from the
		// second, with z spread within about ±0.5 and normal alpha 1.
		for (int i = 0; i < 6; i++) {
			Vector3 expected = 2f * (i < 3 ? new Vector3(-0.5f, -0.5f, 0f) : new Vector3(0f, -0.5f, 0f));
			Assert.Equal(expected.x, pixels[i].r, 2);
			Assert.Equal(expected.y, pixels[i].g, 2);
			Assert.InRange(pixels[i].b, -0.51f, 0.51f);
			Assert.Equal(1f, normals.GetPixels()[i].a);
		}
		// The slot after the six points is expected to hold the 1000000 filler value in red, with
		// a black normal.
		Assert.Equal(1000000f, pixels[6].r);
		Assert.Equal(Color.black, normals.GetPixels()[6]);
	}
	[Fact]
	public void WaterRipplesFromASplashAndFromThePlayersFeetDeformTheWaterMesh() {
		WaterSurface water = null;
		// The player starts 50 units away, so its feet cannot touch the water until it is moved
		// below.
		Player player = EffectScene.Load(new Vector3(50f, 1f, 0f), p => water = EffectScene.Water(0.01f));
		Mesh mesh = water.GetComponent<MeshFilter>().mesh;
		Host.RunFrames(2, 0.05f);
		// Two frames with nothing touching the water leave every height at 0.
		Assert.All(mesh.vertices, v => Assert.Equal(0f, v.z));

		// A ball falling at 3 m/s into the water, from 5 cm above it.
		GameObject ball = new GameObject("Ball");
		// The ball's centre is at 0.15 with radius 0.1, so its bottom starts 0.05 above the
		// surface at y = 0.
		ball.transform.position = new Vector3(0f, 0.15f, 0f);
		Rigidbody body = ball.AddComponent<Rigidbody>();
		// With gravity off, the ball keeps a constant 3 m/s downward speed.
		body.useGravity = false;
		body.mass = 2f;
		body.velocity = new Vector3(0f, -3f, 0f);
		SphereCollider collider = EffectScene.Add<SphereCollider>("BallCollider", ball.transform);
		collider.radius = 0.1f;
		// The centre vertex 12 is expected to move first, to 0.09, while its neighbour 11 is still
		// flat at that moment.
		EffectScene.RunUntil(() => mesh.vertices[12].z != 0f);
		Assert.Equal(0.09f, mesh.vertices[12].z, 4);
		Assert.Equal(0f, mesh.vertices[11].z);
		ParticleBirth splash = Object.FindObjectOfType<ParticleBirth>();
		Assert.Equal(20, splash.m_system.particleCount);
		Assert.True(splash.m_system.isPlaying);
		// The ripple then reaches vertex 11, while the sampled border vertices stay at 0.
		EffectScene.RunUntil(() => mesh.vertices[11].z != 0f);
		Assert.All(new[] { 0, 4, 20, 24, 2, 10 }, i => Assert.Equal(0f, mesh.vertices[i].z));

		player.transform.position = new Vector3(0.7f, 1f, -0.5f);
		// The left foot sits above vertex 18, whose local (0.5, 0.5) maps to world (0.5, 0, −0.5).
		// That vertex is expected to reach 0.1.
		player.leftFootAudioPos.transform.position = new Vector3(0.5f, 0.2f, -0.5f);
		EffectScene.RunUntil(() => Mathf.Abs(mesh.vertices[18].z - 0.1f) < 1e-4f);
		Assert.Equal(0.1f, mesh.vertices[18].z, 4);
		Host.RunSeconds(10f, 0.5f);
		// Ten seconds later the splash object is expected to be gone.
		Assert.Null(Object.FindObjectOfType<ParticleBirth>());
	}
	[Fact]
	public void FallingWaterBuildsATubeDownToTheGroundAndDrivesItsMaterial() {
		BoxCollider floor = EffectScene.Add<BoxCollider>("Floor");
		// The floor box is 0.2 thick and centred at the origin, so its top is at y = 0.1. That is
		// 4.9 below the waterfall at y = 5, matching the last vertex's y of −4.9.
		floor.size = new Vector3(10f, 0.2f, 10f);
		MeshRenderer r = EffectScene.Mesh("Waterfall", "Custom/Falling Water");
		r.transform.position = new Vector3(0f, 5f, 0f);
		FallingWater water = r.gameObject.AddComponent<FallingWater>();
		water.stepsPerMeter = 2f;
		water.radius = 0.5f;
		water.power = 0.25f;
		water.speed = 2f;
		Host.RunFrames(1);

		Mesh mesh = r.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(81, mesh.vertexCount);
		Assert.Equal(8 * 9 * 6, mesh.triangles.Length);
		Assert.Equal(81, mesh.tangents.Length);
		Vector3[] v = mesh.vertices;
		Assert.Equal(-4.9f, v[80].y, 4);
		// All vertices are expected at the same horizontal distance, 0.25, from the tube's axis.
		Assert.All(v, p => Assert.Equal(0.25f, new Vector2(p.x, p.z).magnitude, 4));
		Assert.Equal(15f, r.material.GetFloat("_Distortion"), 4);
		Assert.Equal(0.6f, r.material.GetFloat("_Smoothness"), 4);
		Assert.Equal(2f, r.material.GetFloat("_Speed"));
	}

	[Fact]
	public void EnvironmentObjectsFollowThePlayerAndItsCameraMode() {
		MeshRenderer fade = null, superstructure = null;
		FluidVolumeHolder fluid = new FluidVolumeHolder();
		Terrain terrain = null;
		Material terrainMaterial = new Material(Shader.Find("Custom/Terrain"));
		Player player = EffectScene.Load(Vector3.zero, p => {
			fade = EffectScene.Mesh("Hologram", "Custom/Hologram");
			fade.sharedMaterial.color = new Color(0.2f, 0.4f, 0.6f, 1f);
			FadeMaterialDistance f = fade.gameObject.AddComponent<FadeMaterialDistance>();
			f.minDistance = 2f;
			f.maxDistance = 6f;
			superstructure = EffectScene.Mesh("Superstructure", "Custom/Superstructure");
			superstructure.gameObject.AddComponent<SuperstructureController>().offset = new Vector3(1f, 2f, 3f);
			fluid.volume = EffectScene.Add<Fluidity.Volume.FluidVolume>("Smoke");
			fluid.volume.gameObject.AddComponent<FluidityFixedVolume>();
			// This FluidityFixedVolume has no FluidVolume beside it, which produces the "failed to
			// get volume" log line.
			EffectScene.Add<FluidityFixedVolume>("Broken Smoke");
			EffectScene.Add<Asteroids>("Asteroids");
			terrain = EffectScene.Add<Terrain>("Terrain");
			terrain.gameObject.AddComponent<TerrainFixer>().terrainMaterial = terrainMaterial;
		});
		// The hologram sits 4 m from the camera, halfway between minDistance 2 and maxDistance 6.
		// Its alpha is therefore expected to be 0.5, and its emission is expected to be its color
		// times 0.5.
		fade.transform.position = player.GetCameraPos() + new Vector3(0f, 0f, 4f);
		Host.RunFrames(1);

		Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.5f), fade.material.GetColor("_Color"));
		Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), fade.material.GetColor("_EmissionColor"));
		Assert.Equal(new Vector4(1f, 2f, 3f, 0f), superstructure.material.GetVector("_Offset"));
		Assert.True(fluid.volume.IsTranslatingFixedGrid);
		Assert.True(Logged("FluidityFixedVolume failed to get volume."));
		Assert.True(GameObject.Find("Asteroids").activeSelf);
		Assert.Same(terrainMaterial, terrain.materialTemplate);
		// Object.Destroy takes effect at the end of the frame, so a frame is run before
		// translation is expected to stop.
		Object.Destroy(fluid.volume.GetComponent<FluidityFixedVolume>());
		Host.RunFrames(1);
		Assert.False(fluid.volume.IsTranslatingFixedGrid);
	}

	/// <summary>
	/// A reference holder that the scene builder lambda fills in and the test reads after loading.
	/// </summary>
	class FluidVolumeHolder { public Fluidity.Volume.FluidVolume volume; }

	[Fact]
	public void InsideCaveFogsUpOnEntryAndClearsGraduallyOnExit() {
		GameObject sky = null;
		InsideCave cave = null;
		Player player = EffectScene.Load(Vector3.zero, p => {
			sky = new GameObject("Sky");
			cave = Zone<InsideCave>("Cave", Vector3.zero, Vector3.one, false);
			cave.sky = sky;
			cave.fogColor = Color.gray;
			cave.fogDensity = 0.05f;
		});
		// Entering the cave is expected to apply its fog settings at once and hide the sky.
		Switch(cave, true);
		Assert.True(RenderSettings.fog);
		Assert.Equal(Color.gray, RenderSettings.fogColor);
		Assert.Equal(0.05f, RenderSettings.fogDensity);
		Assert.False(sky.activeSelf);

		Switch(cave, false);
		Assert.True(sky.activeSelf);
		// Leaving brings the sky back immediately, but the fog thins over time. After 0.15 s a
		// quarter of the 0.05 density is gone (0.0375).
		Host.RunSeconds(0.15f, 0.05f);
		Assert.Equal(0.0375f, RenderSettings.fogDensity, 5);
		Assert.True(RenderSettings.fog);
		// After 3 s more the fog is expected to be switched off with its density near zero.
		Host.RunSeconds(3f, 0.05f);
		Assert.False(RenderSettings.fog);
		Assert.True(RenderSettings.fogDensity <= 0.0001f);
	}

	[Fact]
	public void GBufferRendererRendersThePlayersViewIntoItsBufferCamera() {
		MeshRenderer r = null;
		GBufferRenderer gbuffer = null;
		Camera stray = null;
		Player player = EffectScene.Load(Vector3.zero, p => {
			r = EffectScene.Mesh("Hologram", "Custom/Hologram");
			gbuffer = r.gameObject.AddComponent<GBufferRenderer>();
			gbuffer.activationComponent = r.gameObject.AddComponent<SimpleBlit>();
			// A second camera that does not belong to the player. It is expected to get a buffers
			// entry with no buffer camera.
			stray = EffectScene.Camera("Security Camera", Red);
		});
		Host.RunFrames(1);

		Camera cam = player.GetActiveCamera();
		// buffers is static on GBufferRenderer and keyed by camera, so its state is shared across
		// instances.
		GBufferRenderer.CamData data = GBufferRenderer.buffers[cam];
		Assert.StartsWith("GBuffer Camera: ", data.cam.name);
		Assert.False(data.cam.enabled);
		Assert.Equal(RenderTextureFormat.ARGBFloat, data.tex1.format);
		Assert.Equal(1920, data.tex2.width);
		Assert.Equal(1 << LayerMask.NameToLayer("Solo Render"), data.cam.cullingMask);
		Assert.Equal(cam.transform.position, data.cam.transform.position);
		Material combine = r.sharedMaterial;
		Assert.Same(data.tex1, combine.GetTexture("_MainTex"));
		Assert.Same(data.tex2, combine.GetTexture("_SubTex"));
		// Once the buffers are in use, the activation component is expected to be disabled.
		Assert.False(gbuffer.activationComponent.enabled);
		Assert.Null(GBufferRenderer.buffers[stray].cam);
	}

	[Fact]
	public void SandParticlesBlowAcrossTheTerrainAroundThePlayer() {
		SandParticles sand = null;
		Player player = EffectScene.Load(new Vector3(0f, 0f, -30f), p => {
			Terrain terrain = EffectScene.Add<Terrain>("Desert");
			terrain.transform.position = new Vector3(0f, -1f, 0f);
			sand = EffectScene.Add<SandParticles>("Sand");
			sand.terrain = terrain;
			sand.numParticles = 50;
			sand.radius = 10f;
			sand.minScale = 0.5f;
			sand.maxScale = 2f;
			sand.sandMesh = new Mesh();
			sand.sandMaterial = new Material(Shader.Find("Custom/Sand"));
			// A SandParticles with no terrain is expected to log that and disable itself.
			EffectScene.Add<SandParticles>("No Terrain");
		});
		Host.RunSeconds(2f, 0.1f);

		Assert.Equal(50, sand.particles.Length);
		Assert.All(sand.particles, q => {
			Assert.InRange(q.position.x, -5f, 5f);
			Assert.InRange(q.position.z, -5f, 5f);
			Assert.True(q.position.y >= -1f);
			Assert.InRange(q.mpb.GetFloat("_Scale"), 0.5f, 2f);
			// Every particle is expected to record the player's z of −30 from when it spawned.
			Assert.Equal(-30f, q.spawnPlayerPosition.z);
		});

		// Paused (time standing still) and resumed, the sand blows on.
		Time.timeScale = 0f;
		Host.RunFrames(3);
		Time.timeScale = 1f;
		Host.RunSeconds(1f, 0.1f);
		Assert.All(sand.particles, q => {
			Assert.InRange(q.position.x, -5f, 5f);
			Assert.InRange(q.position.z, -5f, 5f);
		});
		Assert.True(Logged("SandParticles doesn't have Terrain attached"));
		Assert.False(GameObject.Find("No Terrain").GetComponent<SandParticles>().enabled);
	}

	[Fact]
	public void GrungeManagerReshadesSpecularMaterialsInTheDarkDimension() {
		MeshRenderer wall = null, glass = null, lamp = null;
		GrungeManager grunge = null;
		EffectScene.Load(Vector3.zero, p => {
			new GameObject("DimensionManager").AddComponent<DimensionManager>();
			grunge = EffectScene.Add<GrungeManager>("GrungeManager");
			grunge.grungeTexture = new Texture2D(2, 2);
			grunge.grungeScale = 0.7f;
			wall = EffectScene.Mesh("Wall", "Standard (Specular setup)");
			glass = EffectScene.Mesh("Glass", "Standard (Specular setup)");
			glass.sharedMaterial.SetFloat("_Mode", (float)GrungeManager.BlendMode.Fade);
			lamp = EffectScene.Mesh("Lamp", "Standard");
		});
		Shader specular = Shader.Find("Standard (Specular setup)");
		// The dark dimension is expected to set the global _GRUNGE keyword and move specular-setup
		// materials onto the custom specular shader.
		DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.DARK);
		Assert.True(Shader.IsKeywordEnabled("_GRUNGE"));
		Assert.Equal("Custom Standard (Specular setup)", wall.sharedMaterial.shader.name);
		Assert.Same(grunge.grungeTexture, wall.sharedMaterial.GetTexture("_GrungeTexture"));
		Assert.Equal(0.7f, wall.sharedMaterial.GetFloat("_GrungeScale"));
		// −1 tells Unity to use the shader's own queue, so the opaque wall is expected to keep the
		// default queue.
		Assert.Equal(-1, wall.sharedMaterial.renderQueue);
		// The Fade-mode glass is expected to be set up as transparent: queue 3000, alpha blending
		// on and RenderType Transparent.
		Assert.Equal(3000, glass.sharedMaterial.renderQueue);
		Assert.True(glass.sharedMaterial.IsKeywordEnabled("_ALPHABLEND_ON"));
		Assert.Equal("Transparent", glass.sharedMaterial.GetTag("RenderType", false));
		// The lamp uses plain Standard rather than the specular setup, so its shader is left
		// unchanged.
		Assert.Equal("Standard", lamp.sharedMaterial.shader.name);

		DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.LIGHT);
		Assert.False(Shader.IsKeywordEnabled("_GRUNGE"));
		// Switching to LIGHT is expected to restore the original shader object on both materials.
		Assert.Same(specular, wall.sharedMaterial.shader);
		Assert.Same(specular, glass.sharedMaterial.shader);
	}

	[Fact]
	public void CollectableItemsHighlightWhileThePlayersCameraSeesThem() {
		Camera cam = EffectScene.Camera("Player Camera", Red);
		cam.gameObject.layer = LayerMask.NameToLayer("Player");
		// The player-layer camera starts disabled, so the item is not seen in the first frame and
		// m_startingTime stays 0.
		cam.enabled = false;
		MeshRenderer item = EffectScene.Mesh("Crowbar", "Custom/Highlight");
		CollectableItemHighlight highlight = item.gameObject.AddComponent<CollectableItemHighlight>();
		highlight.m_questItemHighlightFade = AnimationCurve.Linear(0f, 0f, 2f, 1f);
		highlight.m_duration = 1f;
		Host.RunFrames(1, 0.5f);
		Assert.Equal(0f, highlight.m_startingTime);
		cam.enabled = true;
		Host.RunFrames(1, 0.5f);
		// Once the camera is enabled, the highlight is expected to record the current time, 1.0 s
		// after two half-second frames.
		Assert.Equal(1f, highlight.m_startingTime);
		Host.RunFrames(2, 0.5f);
		// One second after starting, _Fade is expected to be 0.5, the value of the linear 0-to-2
		// curve at 1.
		Assert.Equal(0.5f, item.sharedMaterial.GetFloat("_Fade"), 4);
		highlight.m_enabled = false;
		Host.RunFrames(1, 0.5f);
		Assert.Equal(0f, item.sharedMaterial.GetFloat("_Fade"));
	}

	// A flashing item highlight: each of the item's meshes gets a copy of its own beside it, drawn with the highlight's material.
	[Fact]
	public void FlashingHighlightCopiesEachOfTheItemsMeshes() {
		Scenes.RegisterPrefabs();
		ItemHighlightBase item = EffectScene.Add<ItemHighlightBase>("Flask");
		EffectScene.Mesh("Body", "Standard", item.transform).GetComponent<MeshFilter>().sharedMesh.name = "Body";
		EffectScene.Mesh("Stopper", "Standard", item.transform).GetComponent<MeshFilter>().sharedMesh.name = "Stopper";
		item.AddFlashingHighlight();
		QuestItemHightlight[] highlights = item.GetComponentsInChildren<QuestItemHightlight>();
		// Unity's Instantiate appends "(Clone)" to copied names. The names are sorted because
		// GetComponentsInChildren returns no order the test relies on.
		Assert.Equal(new[] { "Body(Clone)", "Stopper(Clone)" }, highlights.Select(h => h.GetComponent<MeshFilter>().sharedMesh.name).OrderBy(n => n));
	}

	[Fact]
	public void MonitorShowsWhatItsCameraSees() {
		Monitor monitor = null;
		MonitorCamera broken = null;
		EffectScene.Load(Vector3.zero, p => {
			MonitorCamera mc = EffectScene.Add<MonitorCamera>("MonitorCamera");
			mc.renderSize = 16;
			mc.leftCamera = EffectScene.Add<Camera>("Left", mc.transform);
			mc.leftCamera.clearFlags = CameraClearFlags.SolidColor;
			mc.leftCamera.backgroundColor = Red;
			mc.rightCamera = EffectScene.Add<Camera>("Right", mc.transform);
			monitor = EffectScene.Add<Monitor>("Monitor");
			monitor.transform.position = new Vector3(0f, 1.6f, 3f);
			monitor.monitorCamera = mc;
			monitor.leftEye = EffectScene.Mesh("LeftEye", "Custom/Monitor", monitor.transform);
			monitor.rightEye = EffectScene.Mesh("RightEye", "Custom/Monitor", monitor.transform);
			monitor.boundsCollider = monitor.gameObject.AddComponent<BoxCollider>();
			// A MonitorCamera with no cameras assigned, expected to log the missing cameras and
			// disable itself.
			broken = EffectScene.Add<MonitorCamera>("Broken MonitorCamera");
		});
		monitor.powered = true;
		Host.RunFrames(1);

		MonitorCamera cams = monitor.monitorCamera;
		// The left camera is expected to be switched off while still having a 16-pixel target that
		// the left eye shows as its emission map.
		Assert.False(cams.leftCamera.enabled);
		Assert.Equal(16, cams.leftCamera.targetTexture.width);
		RenderTexture shown = (RenderTexture)monitor.leftEye.material.GetTexture("_EmissionMap");
		Assert.Same(cams.leftCamera.targetTexture, shown);
		Assert.Equal(Red, EffectScene.Pixel(shown));
		Assert.Same(cams.rightCamera.targetTexture, monitor.rightEye.material.GetTexture("_EmissionMap"));
		// The right eye gets the right camera's texture but is expected to have its renderer
		// turned off.
		Assert.False(monitor.rightEye.enabled);
		Assert.True(Logged("Monitor camera cameras are not assigned!"));
		Assert.False(broken.enabled);
	}
}
