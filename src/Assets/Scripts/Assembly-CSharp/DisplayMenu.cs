/*
 * Builds the display options tab: resolution, fullscreen, target frame rate, vertical sync, field
 * of view and color correction. At startup it finds the saved resolution in Screen.resolutions
 * and, outside the editor, applies and saves it at once. The resolution picker only sets the
 * static newResolution. ApplyNewResolution, run by the Apply Resolution button, changes the screen
 * and stores width, height and refresh rate in the settings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DisplayMenu : Singleton<DisplayMenu>
{

    public PlayerInteraction menuTab;
    private Transform optionParent;

    private Vector3 elementPosition = Vector3.zero;

	public static Resolution newResolution;
	/// <summary>
	/// Labels and values are matched by index, and Unlocked maps to -1, Unity's value for no
	/// explicit frame rate target.
	/// </summary>
	private string[] fpsOptions = { "30", "60", "144", "Unlocked" };
	private int[] fpsOptionValues = { 30, 60, 144, -1 };
	private static OptionsMultiOption targetFps;

    protected override void OnAwake()
    {
        Debug.Log("Initialize display settings...");
        TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);
        CreateDisplayMenu();
    }

    private void CreateDisplayMenu()
    {
		Singleton<ElementCreator>.instance.ResetMenu();

		string[] resolutionOptions = new string[Screen.resolutions.Length];
		
		int savedResolutionIndex = -1;
		// The saved values default to the current screen size and refresh rate.
		int currResWidth = Settings.GetIntDefault("pollen_resolution_width", Screen.width);
		int currResHeight = Settings.GetIntDefault("pollen_resolution_height", Screen.height);
		int currResHz = Settings.GetIntDefault("pollen_resolution_refresh_rate", Screen.currentResolution.refreshRate);
		
		for(int i = 0; i < resolutionOptions.Length; i++)
		{
			// Every entry matching all three values is recorded, so the last match wins. For
			// example, saved 1920, 1080 and 60 picks the index of the 1920x1080 @60 entry.
			if(currResWidth == Screen.resolutions[i].width && currResHeight == Screen.resolutions[i].height && currResHz == Screen.resolutions[i].refreshRate)
			{
				Debug.Log("Saved resolution found: " + currResWidth + "x" + currResHeight + " @" + currResHz);
				savedResolutionIndex = i;
			}
			
			resolutionOptions[i] = Screen.resolutions[i].width + "x" + Screen.resolutions[i].height + " @" + Screen.resolutions[i].refreshRate;
		}
		
		if(savedResolutionIndex == -1)
		{
			Debug.LogWarning("Saved resolution didn't match current resolution list. Creating a new default resolution: " + Screen.width + "x" + Screen.height + " @" + Screen.currentResolution.refreshRate);
			// As a fallback, it matches the current screen width, height and refresh rate instead.
			for(int i = 0; i < resolutionOptions.Length; i++)
			{
				if(Screen.width == Screen.resolutions[i].width && Screen.height == Screen.resolutions[i].height)
				{
					if(Screen.currentResolution.refreshRate == Screen.resolutions[i].refreshRate)
						savedResolutionIndex = i;
				}
			}
		}

		if(savedResolutionIndex == -1)
		{
			Debug.LogError("Couldn't find matching resolution! Resolution will be displayd incorrectly in options.");
		}

		// Only in builds: an index still not found becomes the last list entry, and the result is
		// applied and saved at once. In the editor the index may stay -1 and is passed to the
		// picker unchanged.
		if(Application.isEditor == false)
		{
			bool fullScreen = Settings.GetBoolDefault ("pollen_fullscreen", Screen.fullScreen);

			if(savedResolutionIndex == -1)
				savedResolutionIndex = Screen.resolutions.Length -1;
			
			savedResolutionIndex = Mathf.Clamp (savedResolutionIndex, 0, Screen.resolutions.Length - 1);

			newResolution = Screen.resolutions[savedResolutionIndex];
			ApplyNewResolution();

			// The fullscreen value read above, which defaults to the current mode, is written back
			// so the key holds it.
			Settings.SetBool ("pollen_fullscreen", fullScreen);
		}

		// Choosing an entry only stores newResolution; nothing changes until Apply Resolution.
		OptionsMultiOption resolutionOption = Singleton<ElementCreator>.instance.CreateMultiOption ("Resolution", optionParent, ref elementPosition, string.Empty, savedResolutionIndex, resolutionOptions, delegate (int v) 
		{
			v = Mathf.Clamp (v, 0, Screen.resolutions.Length);
			newResolution = Screen.resolutions [v];
		}, false, 0.1f, null);
		ElementCreator.GoBackOnUp( resolutionOption.gameObject, menuTab );

		Singleton<ElementCreator>.instance.CreateButton("Apply Resolution", optionParent, ref elementPosition, delegate 
		{
			ApplyNewResolution();
		});

		Singleton<ElementCreator>.instance.CreateVerticalGap (ref elementPosition);

		Singleton<ElementCreator>.instance.CreateToggle("Fullscreen", optionParent, ref elementPosition, "pollen_fullscreen", true, delegate(bool v) 
		{
			Screen.fullScreen = v;
			OptionsMenu.RebootHBAO();
		});
		
		// Default index 3 is Unlocked; index 1 sets the target to 60. targetFps is static and is
		// created before the vsync toggle, whose callback uses it.
		targetFps = Singleton<ElementCreator>.instance.CreateMultiOption("Target FPS", optionParent, ref elementPosition, "pollen_targetfps", 3, fpsOptions, delegate(int v) 
		{
			Application.targetFrameRate = fpsOptionValues[v];
		}, true, 0.35f, null);
		
		Singleton<ElementCreator>.instance.CreateToggle("Vertical Sync", optionParent, ref elementPosition, "pollen_vsync", true, delegate(bool v) 
		{
			// Turning vsync on selects Unlocked and blacks out the FPS option. vSyncCount 1 waits
			// for every display refresh, and 0 turns sync off.
			if(v && targetFps != null)
			{
				targetFps.SetSelectedIndex(3);
			}
			
			QualitySettings.vSyncCount = (!v) ? 0 : 1;

			if(targetFps != null)
			{
				ElementCreator.SetBlackout(targetFps.gameObject, v);
			}
			OptionsMenu.RebootHBAO();
		});

		// The range is 60 to 120 degrees with a default of 65. The callback ignores v and calls
		// SetFov with no argument.
		Singleton<ElementCreator>.instance.CreateSlider("Field of View", optionParent, ref elementPosition, "pollen_fov", 65, 60, 120, "°", delegate(float v) 
		{
			Player.instance.SetFov();
		});

		Singleton<ElementCreator>.instance.CreateToggle("Color Correction", optionParent, ref elementPosition, "pollen_color_correction", true, delegate(bool v) 
		{
			OptionsMenu.IteratePlayerCameras(c =>
			{
				// The true argument includes inactive children, so a disabled ColorCorrection is
				// updated too.
				ColorCorrection cc = c.GetComponentInChildren<ColorCorrection>(true);
				if(cc != null)
				{
					cc.doColorCorrection = v; 
				}
			});
		});
    }

	private void ApplyNewResolution()
	{
		Debug.Log("Set resolution to: "+newResolution.width+"x"+newResolution.height+" @"+newResolution.refreshRate);
		// Fullscreen follows the current screen mode, not the saved setting.
		Screen.SetResolution (newResolution.width, newResolution.height, Screen.fullScreen, newResolution.refreshRate);
		
		Settings.SetInt ("pollen_resolution_width", newResolution.width);
		Settings.SetInt ("pollen_resolution_height", newResolution.height);
		Settings.SetInt ("pollen_resolution_refresh_rate", newResolution.refreshRate);
		Settings.Flush ();
	}
}
