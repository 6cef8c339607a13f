/*
 * Builds the gameplay options tab on awake and pushes each chosen value into other systems or into
 * this class's static fields. OnAwake first lets TabsMenu set up optionParent and the starting
 * elementPosition, then CreateGameplayMenu resets the ElementCreator and adds every option in
 * order, passing elementPosition by ref so each Create call can move it on for the next element.
 * Each element gets a settings key, a default and a callback that applies the value, for example
 * to subtitles, head bob, aim assist, vibration or crouch mode.
 */
using UnityEngine;
using I2.Loc;
using Tobii.EyeTracking;

public class GameplayMenu : Singleton<GameplayMenu> {

    public PlayerInteraction menuTab;

    private Transform optionParent;

    private Vector3 elementPosition = Vector3.zero;

    /// <summary>
    /// Indexed by the Language option's value, and each name is assigned as is to
    /// LocalizationManager.CurrentLanguage, so the entries have to match the language names known
    /// to I2 Localization.
    /// </summary>
    public static string[] languages = { "English", "Finnish", "Russian", "French", "Italian", "German", "Spanish", "Portuguese" };

    /// <summary>
    /// Static so that other code can read the tutorial and hint choices without a menu instance;
    /// the toggles below write them.
    /// </summary>
    public static bool tutorialOn;
    public static bool hintsOn;

    /// <summary>
    /// The one Tobii Sensitivity slider writes the same value to both axes, and until it fires both
    /// start at 50.
    /// </summary>
    public static float tobiiSensitivityX = 50f;
    public static float tobiiSensitivityY = 50f;
    public static bool useEyeSelect = false;
    public static bool useEyeView = false;

    /// <summary>
    /// InitTabMenu has to run first, because it fills optionParent and elementPosition, which every
    /// element created afterwards is placed from.
    /// </summary>
    protected override void OnAwake() {
        Debug.Log("Initialize gameplay settings...");
        TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);
        CreateGameplayMenu();
    }

    private void CreateGameplayMenu() {

        //Reset the menu
        Singleton<ElementCreator>.instance.ResetMenu();

        //Language Selection
        OptionsMultiOption option;
        // Default index 0 is English. The callback sets the language by name before asking
        // MainMenu to relocalize all texts, so the refreshed texts use the new language.
        option = Singleton<ElementCreator>.instance.CreateMultiOption("Language", optionParent, ref elementPosition, "pollen_language", 0, languages, (int v) => {
            LocalizationManager.CurrentLanguage = languages[v];
            Debug.Log("Localize to " + languages[v]);
            Singleton<MainMenu>.instance.LocalizeAllTexts();
        });
        // The first element of the tab is tied to menuTab, so moving up from it goes back to the
        // tab.
        ElementCreator.GoBackOnUp(option.gameObject, menuTab);

        //Subtitle setting
        Singleton<ElementCreator>.instance.CreateToggle("Subtitles", optionParent, ref elementPosition, "pollen_subtitles", true, (bool v) => {
            Subtitles.displaySubtitles = v;
        });
        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        // Headbob strength setting
        Singleton<ElementCreator>.instance.CreateSlider("Headbob", optionParent, ref elementPosition, "pollen_headbobamount", 50, 0, 100, "%", (float v) => {
            FirstPersonHeadBob.maxTotalHeadBobAmount = v;
        });

        // Aim assist setting
        Singleton<ElementCreator>.instance.CreateToggle("Aim Assist", optionParent, ref elementPosition, "pollen_aim_assist", true, (bool v) => {
            Crosshair.aimAssist = v;
        });

        // Vibration setting
        Singleton<ElementCreator>.instance.CreateToggle("Gamepad Vibration", optionParent, ref elementPosition, "pollen_gamepadvibration", true, (bool v) => {
            Singleton<Vibration>.instance.SetVibration(v);
        });

        // Crouch mode setting
        Singleton<ElementCreator>.instance.CreateToggle("Crouch is toggle", optionParent, ref elementPosition, "pollen_crouch_toggle", true, (bool v) => {
            // Guarded so that changing the setting when no Player exists does nothing instead of
            // failing.
            if (Player.instance != null) {
                Player.instance.SetCrouchMode(v);
            }
        });

        // Tutorial setting
        Singleton<ElementCreator>.instance.CreateToggle("Show Tutorial", optionParent, ref elementPosition, "pollen_tutorials", true, (bool v) => {
            tutorialOn = v;
        });

        // Hint setting
        Singleton<ElementCreator>.instance.CreateToggle("Show Hint highlights", optionParent, ref elementPosition, "pollen_hints", true, (bool v) => {
            hintsOn = v;
        });

        //Eye select setting
        bool eyeTrackerEnabled = EyeTracking.GetGazeTrackingStatus().Status == GazeTrackingStatus.GazeTracked;
        Singleton<ElementCreator>.instance.CreateToggle("Use Tobii Eye Selecting", optionParent, ref elementPosition, "pollen_tobiiselect", eyeTrackerEnabled, (bool v) => {
            useEyeSelect = v;
        });

        //Eye view setting
        Singleton<ElementCreator>.instance.CreateToggle("Use Tobii Ext. View", optionParent, ref elementPosition, "pollen_tobiiview", eyeTrackerEnabled, (bool v) => {
            useEyeView = v;
        });

        Singleton<ElementCreator>.instance.CreateSlider("Tobii Sensitivity", optionParent, ref elementPosition, "pollen_tobiisen", 50, 0, 100, "%", (float v) => {
            tobiiSensitivityX = v;
            tobiiSensitivityY = v;
        });

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);
        // Gather data yes/no setting
        Singleton<ElementCreator>.instance.CreateToggle("Collect Gameplay Data", optionParent, ref elementPosition, "pollen_gameplaydata", false, (bool v) => {

        });

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);
        // These debug toggles are created only when the pollen_p_debug_options setting is true,
        // and elements placed afterwards move down accordingly.
        if (Settings.GetBoolDefault("pollen_p_debug_options")) {
            Singleton<ElementCreator>.instance.CreateToggle("Debug: Show Input.string", optionParent, ref elementPosition, "pollen_debug_inputstring", false, (bool v) => {
                Singleton<ShowPressedKeys>.instance.SetOn(v);
            });

            Singleton<ElementCreator>.instance.CreateToggle("Debug: Show Exceptions", optionParent, ref elementPosition, "pollen_debug_showexception", false, (bool v) => {
                // The toggle is inverted, so showing exceptions means LogNotifier stops ignoring
                // messages.
                LogNotifier.ignoreMessages = !v;
            });
        }
    }
}
