/*
 * Gives named keys for stored user and debug options, and thin typed wrappers that read and write
 * them through MegaPrefs. Booleans are stored as integers. Each of the three Default getters
 * checks for the key first, so callers can supply a fallback for options never saved. Setters only
 * hand values over; Flush is the separate call that asks MegaPrefs to save.
 */
using UnityEngine;

public class Settings
{
	/// <summary>
	/// Each constant is a storage key passed to the methods below, so renaming a string leaves
	/// values stored under the old key unread.
	/// </summary>
	public const string OPTION_TOBII_DEBUG_OBJECT = "pollen_tobii_debug_object";
	public const string OPTION_TOBIISELECT = "pollen_tobiiselect";
	public const string OPTION_TOBIIVIEW = "pollen_tobiiview";
	public const string OPTION_TOBIISEN = "pollen_tobiisen";
	public const string OPTION_TUTORIALS = "pollen_tutorials";
	public const string OPTION_HINTS = "pollen_hints";
	public const string OPTION_AIM_ASSIST = "pollen_aim_assist";
    public const string OPTION_CROUCH_TOGGLE = "pollen_crouch_toggle";
    public const string OPTION_MUTE = "pollen_mute";
	public const string OPTION_GENERAL_VOLUME = "pollen_general_volume";
	public const string OPTION_SFX_VOLUME = "pollen_sfx_volume";
	public const string OPTION_MUSIC_VOLUME = "pollen_music_volume";
	public const string OPTION_VIDEO_CAPTURE_MODE = "pollen_video_capture_mode";
	public const string OPTION_FOV = "pollen_fov";
	public const string OPTION_COLOR_CORRECTION = "pollen_color_correction";
	public const string RIFT_ON = "pollen_rifton";
	public const string OPTION_LANGUAGE = "pollen_language";
	public const string OPTION_SUBTITLES = "pollen_subtitles";
	public const string OPTION_RESOLUTION_WIDTH = "pollen_resolution_width";
	public const string OPTION_RESOLUTION_HEIGHT = "pollen_resolution_height";
	public const string OPTION_RESOLUTION_REFRESH_RATE = "pollen_resolution_refresh_rate";
	public const string OPTION_FULLSCREEN = "pollen_fullscreen";
	public const string OPTION_CAMERAMODE = "pollen_cameramode";
	public const string OPTION_VSYNC = "pollen_vsync";
	public const string OPTION_OCULUS_QUALITY = "pollen_oculusquality";
    public const string OPTION_VR_TELEPORTATION = "pollen_teleportation";
    public const string OPTION_VR_MIRROR = "pollen_vrmirror";
    public const string OPTION_VR_CONTROLS = "pollen_vrcontrols";
    public const string OPTION_SNAPTURN = "pollen_snapturn";
    public const string OPTION_SNAPTURN_DEGREES = "pollen_snapturn_degrees";
    public const string OPTION_VR_ENABLED = "pollen_vrenabled";
    public const string OPTION_HANDCONTROLS = "pollen_handcontrols";
    public const string OPTION_HANDCONTROL_MODE = "pollen_handcontrol_mode";
	public const string OPTION_GAMEPLAYDATA = "pollen_gameplaydata";
	public const string OPTION_GAMEPAD_VIBRATION = "pollen_gamepadvibration";
	public const string OPTION_GRAPHICS_PRESET = "pollen_graphicspreset";
	public const string OPTION_TARGET_FPS = "pollen_targetfps";
	public const string OPTION_MODEL_DETAIL = "pollen_modeldetail";
	public const string OPTION_TERRAIN_QUALITY = "pollen_terrainquality";
	public const string OPTION_POM = "pollen_pom";
	public const string OPTION_DETAILTEXTURES = "pollen_detailtextures";
	public const string OPTION_AO = "pollen_ao";
	public const string OPTION_SSRR = "pollen_ssrr";
	public const string OPTION_LIGHTSHAFTS = "pollen_lightshafts";
	public const string OPTION_ANTIALIAS = "pollen_antialias";
	public const string OPTION_TEXTURE_ANISOTROPY = "pollen_texani";
	public const string OPTION_TEXTURE_QUALITY = "pollen_texquality";
	public const string OPTION_TUBE_LIGHTS = "pollen_tube_lights";
	public const string OPTION_FLUID_QUALITY = "pollen_fluidquality";
	public const string OPTION_RTSHADOWS = "pollen_rtshadows";
	public const string OPTION_INVERT_Y = "pollen_inverty";
    public const string OPTION_INVERT_X = "pollen_invertx";
	public const string OPTION_INVERT_Y_GAMEPAD = "pollen_inverty_gamepad";
	public const string OPTION_INVERT_X_GAMEPAD = "pollen_invertx_gamepad";
	public const string OPTION_MOUSE_SMOOTH = "pollen_mousesmooth";
	public const string OPTION_MOUSE_SENSITIVITY = "pollen_mousesensitivity";
	public const string OPTION_JOY_SENSITIVITY = "pollen_joysensitivity";
	public const string OPTION_JOY_ACCELERATION = "pollen_joyacceleration";
	public const string OPTION_HEADBOB_AMOUNT = "pollen_headbobamount";
	public const string OPTION_HEADBOB_AMOUNT_VR = "pollen_headbobamountvr";

	/// <summary>
	/// Debug switches share the same store and the same accessors as the user options.
	/// </summary>
	public const string DEBUG_OPTIONS = "pollen_p_debug_options";
	public const string DEBUG_KEYS = "pollen_p_debug_keys";
	public const string DEBUG_INPUTSTRING = "pollen_debug_inputstring";
	public const string DEBUG_SHOWEXCEPTION = "pollen_debug_showexception";
	public const string DEBUG_SCRIPTCONSOLE = "pollen_p_script_console";

	/// <summary>
	/// Lower and upper bounds for mouse sensitivity are kept under their own keys, apart from
	/// OPTION_MOUSE_SENSITIVITY itself.
	/// </summary>
	public const string OPTION_MIN_MOUSE_SENSITIVITY = "pollen_p_min_mousesensitivity";
	public const string OPTION_MAX_MOUSE_SENSITIVITY = "pollen_p_max_mousesensitivity";

	public const string OPTION_MENU_DPAD_ALLOWED = "pollen_menu_dpad_allowed";
	public const string OPTION_DISABLE_SAVES = "pollen_disable_saves";
	public const string OPTION_CENSORED = "pollen_censored";

	/// <summary>
	/// The Default getters use this to tell a missing key apart from a stored zero or false.
	/// </summary>
	public static bool HasSetting(string key)
	{
		return MegaPrefs.HasKey(key);
	}
	
	/// <summary>
	/// True is stored as 1 and false as 0, so a bool key can also be read with GetInt.
	/// </summary>
	public static void SetBool(string key, bool value)
	{
		MegaPrefs.SetInt(key, value ? 1 : 0);
	}

	/// <summary>
	/// Any positive stored integer reads as true, while zero and negatives read as false. For a key
	/// that was never set, the result is whatever MegaPrefs.GetInt returns for it compared against
	/// zero.
	/// </summary>
	public static bool GetBool(string key)
	{
		return MegaPrefs.GetInt(key) > 0;
	}

	/// <summary>
	/// The default is used only when the key is absent, so a stored 0 gives false even when
	/// defaultValue is true.
	/// </summary>
	public static bool GetBoolDefault(string key, bool defaultValue = false)
	{
		return (HasSetting(key)) ? GetBool(key) : defaultValue;
	}

	public static void SetFloat(string key, float value)
	{
		MegaPrefs.SetFloat(key, value);
	}

	public static float GetFloat(string key)
	{
		return MegaPrefs.GetFloat(key);
	}

	/// <summary>
	/// A stored value, even 0, wins over defaultValue; the fallback applies only to keys never set.
	/// </summary>
	public static float GetFloatDefault(string key, float defaultValue)
	{
		return (HasSetting(key)) ? GetFloat(key) : defaultValue;
	}

	public static void SetInt(string key, int value)
	{
		MegaPrefs.SetInt(key, value);
	}

	public static int GetInt(string key)
	{
		return MegaPrefs.GetInt(key);
	}

	/// <summary>
	/// Same pattern as the other Default getters, for integers such as resolution or preset
	/// indices.
	/// </summary>
	public static int GetIntDefault(string key, int defaultValue)
	{
		return (HasSetting(key)) ? GetInt(key) : defaultValue;
	}

	/// <summary>
	/// None of the setters above calls this, so changes reach MegaPrefs.Save only when a caller
	/// flushes.
	/// </summary>
	public static void Flush()
	{
		MegaPrefs.Save();
	}
}
