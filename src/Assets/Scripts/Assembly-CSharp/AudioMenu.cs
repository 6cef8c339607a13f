/*
 * Builds the audio options tab when the singleton wakes. After the tab shell is set up, it asks
 * the shared ElementCreator for a mute toggle, two volume sliders and an optional debug toggle.
 * Each control is bound to a settings key and a callback. The layout position is carried by ref
 * through every creator call, so the calls must keep their order.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AudioMenu : Singleton<AudioMenu>
{
	public PlayerInteraction menuTab;
	private Transform optionParent;

	private Vector3 elementPosition = Vector3.zero;

	protected override void OnAwake()
	{
		Debug.Log("Initialize audio settings...");
		TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);
		CreateAudioMenu();

	}
		
	void CreateAudioMenu()
	{
		Singleton<ElementCreator>.instance.ResetMenu();
			
		OptionsToggle muteToggle = Singleton<ElementCreator>.instance.CreateToggle ("Mute", optionParent, ref elementPosition, "pollen_mute", false, delegate (bool v) 
		{
			Sound.SetMute(v);
		});
		ElementCreator.GoBackOnUp( muteToggle.gameObject, menuTab );

		Singleton<ElementCreator>.instance.CreateVerticalGap (ref elementPosition);

		// Both sliders run from 0 to 100, default to 100 and show a percent unit.
		Singleton<ElementCreator>.instance.CreateSlider ("General Volume", optionParent, ref elementPosition, "pollen_general_volume", 100f, 0f, 100f, "%", delegate(float v)
		{
			Sound.SetMasterVolume(v, true);
		});

		Singleton<ElementCreator>.instance.CreateSlider ("Music Volume", optionParent, ref elementPosition, "pollen_music_volume", 100f, 0f, 100f, "%", delegate (float v) 
		{
			// Either instance may be null, so each is checked before use.
			if ( AudioConfig.instance != null )
			{
				AudioConfig.instance.musicVolume = v;
			}

			if ( MainMenu.instance != null )
			{
				MainMenu.instance.UpdateMenuMusicVolume();
			}
		});

		Singleton<ElementCreator>.instance.CreateVerticalGap (ref elementPosition);
			

		// The debug toggle is built only when the pollen_p_debug_options setting is true, which
		// defaults to false.
		if (Settings.GetBoolDefault ("pollen_p_debug_options", false)) 
		{
			Singleton<ElementCreator>.instance.CreateToggle ("Debug: video capture mode", optionParent, ref elementPosition, "pollen_video_capture_mode", false, delegate (bool v) 
			{
				VideoCaptureMode.SetMode( v ? VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE : VideoCaptureMode.Mode.NORMAL );
			});
		}
	}
}
