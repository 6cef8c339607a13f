/*
 * Runs the boot scene. Awake turns the saved volume and mute settings into maxVolume and reads the
 * --safe and --defaults command-line flags. It also picks a language when none is saved and sets
 * texture resolution from memory sizes unless a saved choice applies. The Start coroutine then
 * animates the logos, begins loading firstScene in the background with activation held back, and
 * plays an intro video. Holding any input reported by AnyKey for one second skips the video, after
 * which the scene is allowed to activate. Start and OnGUI share doGUI, the alpha of a full-screen
 * black overlay used for the fades.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Security.Permissions;

using Steamworks;
using UnityEngine.SceneManagement;

public class BootLoader : MonoBehaviour {
	public string firstScene = "Main";
	public TypogenicText loadingText;

	public GameObject logoMF;
	public GameObject logoUnity;

	Material mfMaterial;

	public AnimationCurve brightness;
	public AnimationCurve depth;

	public MeshRenderer movieRenderer;

	Texture2D black;
	/// <summary>
	/// Alpha of the black overlay drawn by OnGUI. Only values above 0 draw anything, so the initial
	/// -1 and the 0 set before the video leave the screen uncovered.
	/// </summary>
	float doGUI = -1.0f;

	float maxVolume;
	/// <summary>
	/// Seconds the skip input has been held without a break; any frame without input resets it to
	/// 0.
	/// </summary>
	float holdTime = 0f;

	public SteamVR_TrackedObject SteamVRleftController;
	public SteamVR_TrackedObject SteamVRrightController;

	public GameObject holdToSkip;

	void Awake() {
		Debug.Log("BootLoader");
		// The setting is a percentage, so 100 gives 1.0 and 40 gives 0.4; mute overrides it with
		// 0.
		maxVolume = Settings.GetFloatDefault("pollen_general_volume", 100.0f) * 0.01f;
		if (Settings.GetBoolDefault("pollen_mute", false)) {
			maxVolume = 0.0f;
		}

		logoMF.SetActive(false);
		logoUnity.SetActive(false);
		loadingText.gameObject.SetActive(false);

		MeshRenderer mr = logoMF.GetComponent<MeshRenderer>();
		if (mr != null) {
			mfMaterial = mr.material;
		}

		bool safeMode = false;
		bool defaults = false;
		string[] args = Environment.GetCommandLineArgs();
		if (args != null) {
			for (int i = 0; i < args.Length; i++) {
				string arg = args[i];
				if (string.IsNullOrEmpty(arg)) {
					continue;
				}
				Debug.Log("arg" + i + ": " + arg);
				// Both flags are checked on every argument, so passing both sets both; matching
				// ignores the argument's case.
				if (CompareArg(arg, "--safe")) {
					safeMode = true;
				}
				if (CompareArg(arg, "--defaults")) {
					defaults = true;
				}
			}
		}

		// Set language to match system language IF it's available AND language is not loaded from options
		if (!MegaPrefs.HasKey("pollen_language")) {
			string sysLang = I2.Loc.LocalizationManager.CurrentLanguage;
			// Stores the index of the matching entry; with no match nothing is stored here.
			for (int i = 0; i < GameplayMenu.languages.Length; i++) {
				if (GameplayMenu.languages[i].Equals(sysLang)) {
					Debug.Log("New language: " + sysLang);
					MegaPrefs.SetInt("pollen_language", i);
				}
			}
		} else {
			Debug.Log("Loaded language: " + GameplayMenu.languages[MegaPrefs.GetInt("pollen_language")]);
		}


		// texture quality settings
		int ram = SystemInfo.systemMemorySize;	// MB
		int vram = SystemInfo.graphicsMemorySize;	// MB
		// A saved texture setting is honoured only without --defaults. With --defaults the memory
		// checks below run again and overwrite it.
		bool customMenu = (Settings.HasSetting("pollen_texquality")) && (!defaults);
		// Safe mode wins over everything, including a saved setting, and forces the lowest level.
		if (safeMode) {
			Debug.Log("Texture quality: SAFE (lowest)");
			QualitySettings.masterTextureLimit = 2;
			Settings.SetInt("pollen_texquality", 0);
			Settings.Flush();
		} else if (((vram < 1000) || (ram < 4200)) && (!customMenu)) {
			Debug.Log("Texture quality: LOW (vram=" + vram + ", sys=" + ram + ")");
			QualitySettings.masterTextureLimit = 2;
			Settings.SetInt("pollen_texquality", 0);
			Settings.Flush();
		} else if (((vram < 2500) || (ram < 12000)) && (!customMenu)) {
			Debug.Log("Texture quality: HIGH (vram=" + vram + ", sys=" + ram + ")");
			QualitySettings.masterTextureLimit = 1;
			Settings.SetInt("pollen_texquality", 1);
			Settings.Flush();
		} else {
			int val = Settings.GetIntDefault("pollen_texquality", 2);
			Debug.Log("Texture quality: <from options: " + val + "> (vram=" + vram + ", sys=" + ram + ")");
			// Saved values run 0 to 2 with 2 the best, while masterTextureLimit counts halvings of
			// texture resolution. So a saved 2 gives limit 0 (full size) and a saved 0 gives limit
			// 2 (quarter size).
			int level = 2 - val;
			if (QualitySettings.masterTextureLimit != level) {
				QualitySettings.masterTextureLimit = (2 - val);
			}
		}

		// One black pixel that OnGUI stretches over the whole screen; it is destroyed in
		// OnDestroy.
		black = new Texture2D(1, 1);
		black.SetPixel(0, 0, Color.black);
		black.filterMode = FilterMode.Point;
		black.Apply();
	}

	/// <summary>
	/// Lowercases only arg, so str must already be lowercase to match.
	/// </summary>
	private static bool CompareArg(string arg, string str) {
		if (arg.ToLower().Equals(str)) {
			Debug.Log("Found arg: " + arg);
			return true;
		}
		return false;
	}

	void OnDestroy() {
		if (black != null) {
			GameObject.Destroy(black);
		}
	}

	IEnumerator Start() {
		yield return new WaitForSeconds(0.5f);
		logoMF.SetActive(true);

		float t = 0;
		while (t < 3.0f) {
			// Normalises the 3-second logo animation to 0..1 for sampling the two curves; at t=1.5
			// both are sampled at 0.5.
			float v = Mathf.Min(t, 3.0f) / 3.0f;
			mfMaterial.SetFloat("_Brightness", brightness.Evaluate(v));
			mfMaterial.SetFloat("_Depth", depth.Evaluate(v));


			yield return null;

			t += Time.deltaTime;

			// True on exactly one frame, the one where t crosses 1.5 seconds, so the second logo
			// and the loading text appear once, halfway through.
			if (t - Time.deltaTime < 1.5f && t >= 1.5f) {
				logoUnity.SetActive(true);
				loadingText.gameObject.SetActive(true);
			}
		}

		// The loop exits once t reaches 3 without sampling at that point, so the curves' end
		// values are applied here.
		mfMaterial.SetFloat("_Brightness", brightness.Evaluate(1));
		mfMaterial.SetFloat("_Depth", depth.Evaluate(1));

		yield return new WaitForSeconds(0.25f);
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		// Activation is held back so the scene loads in the background while the fades and video
		// play. Unity stops such a load at 0.9 progress until activation is allowed.
		AsyncOperation async = SceneManager.LoadSceneAsync(firstScene ?? "Main");
		async.allowSceneActivation = false;

		t = 0;
		// Fades the overlay from clear to black over 2 seconds; at t=1 doGUI is 0.5.
		while (t < 2.0f) {
			float v = t / 2.0f;
			doGUI = v;

			yield return null;

			t += Time.deltaTime;
		}
		doGUI = 1;

		yield return null;

		logoMF.SetActive(false);
		logoUnity.SetActive(false);

		WWW www = new WWW("file://" + Utils.GetDataPath() + "Videos/intro.ogv");

		MovieTexture movie = null;
		AudioSource audio = null;
		// Adds a listener only when the scene has none, so the video's sound can be heard.
		if(FindObjectOfType<AudioListener>() == null)
		{
			this.gameObject.AddComponent<AudioListener>();
		}
		if (www != null) {
			yield return www;

			// Clears the overlay so the video is visible.
			doGUI = 0;

			movie = www.movie;
			while (!movie.isReadyToPlay) {
				yield return null;
			}

			movieRenderer.material.mainTexture = movie;
			movieRenderer.enabled = true;

			audio = this.gameObject.AddComponent<AudioSource>();
			audio.clip = movie.audioClip;
			audio.volume = maxVolume;

			movie.Play();
			audio.Play();

			// Runs until the video ends or skip input has been held for 1 second; releasing early
			// restarts the count.
			while (movie.isPlaying) {
				if (AnyKey()) {
					this.holdToSkip.SetActive(true);
					this.holdTime += Time.deltaTime;
				} else {
					this.holdToSkip.SetActive(false);
					this.holdTime = 0;
				}
				// Breaking leaves the video running; it is stopped after the fade below.
				if (this.holdTime < 1.0f) {
					yield return null;
				} else {
					break;
				}
			}
		}

		t = 0;
		while (t < 2.0f) {
			float v = t / 2.0f;
			doGUI = v;
			if (audio != null) {
				// Volume stays at maxVolume until 1-v falls under it, then drops to 0 by the end.
				// With maxVolume 0.5 it starts falling at t=1 second.
				audio.volume = Mathf.Clamp(1 - v, 0, maxVolume);
			}

			yield return null;

			t += Time.deltaTime;
		}
		if (movie != null) {
			movie.Stop();
		}
		if (audio != null) {
			audio.Stop();
		}

		doGUI = 1;

		yield return null;

		// Waits until the load reaches the 0.9 point where it is ready for activation.
		while (!async.isDone && async.progress < 0.9f) {
			yield return null;
		}

		async.allowSceneActivation = true;
	}

	public void OnGUI() {
		if (doGUI > 0) {
			// GUI.color tints the black texture, so doGUI becomes its opacity.
			GUI.color = new Color(0.0f, 0.0f, 0.0f, doGUI);
			Rect r = new Rect(0, 0, Screen.width, Screen.height);
			GUI.DrawTexture(r, black);
		}
	}

	void Update() {
		// Runs every frame so the cursor stays locked and hidden.
		Utils.LockCursor(true);
		Utils.ShowCursor(false);
	}

	/// <summary>
	/// Reports whether any skip input is held this frame. That is Axis1 x above 0.75 on a valid
	/// SteamVR controller, either mouse button, Space, Escape, or button 0 on joysticks 1 to 4.
	/// </summary>
	private bool AnyKey() {
		int iLeft = (int) this.SteamVRleftController.index;
		int iRight = (int) this.SteamVRrightController.index;
		bool skipLeft = false;
		bool skipRight = false;
		// Controllers that are not valid are skipped and count as not pressed.
		if (this.SteamVRleftController.isValid) {
			Vector2 vAxis = SteamVR_Controller.Input(iLeft).GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis1);
			skipLeft = (vAxis.x > 0.75f);
		}
		if (this.SteamVRrightController.isValid) {
			Vector2 vAxis = SteamVR_Controller.Input(iRight).GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis1);		
			skipRight = (vAxis.x > 0.75f);
		}
		
		return 
			skipLeft ||
			skipRight ||
			Input.GetMouseButton(0) ||
			Input.GetMouseButton(1) ||
			Input.GetKey(KeyCode.Space) || 
			Input.GetKey(KeyCode.Escape) ||
			Input.GetKey(KeyCode.Joystick1Button0) ||
			Input.GetKey(KeyCode.Joystick2Button0) ||
			Input.GetKey(KeyCode.Joystick3Button0) ||
			Input.GetKey(KeyCode.Joystick4Button0);
	}

}
