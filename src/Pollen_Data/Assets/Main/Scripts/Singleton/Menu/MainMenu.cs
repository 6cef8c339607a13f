/*
 * Drives the menu singleton that switches among the main menu, the pause menu, the questionnaire
 * and normal play. SetState first undoes the old state and then applies the new one, setting
 * player controls, the menu containers and isPaused; Show and Hide are called from there and from
 * the button handlers. Update keeps menu music playing while IsAnyMenuShowing is true, tallies
 * play time, routes the back input through IsBackAllowed to BackButtonPress, and handles the shift
 * debug keys registered in Start. A new game runs the StartAnimation coroutine, which clears
 * isUsable, fades the camera and then enters Questionnaire, while FadeOut and EndDemoFade set
 * fading to block the back input.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;

public class MainMenu : Singleton<MainMenu>
{
    /// <summary>
    /// Questionnaire and InGame count as play for isInGame, while MainMenu and InGameMenu count as
    /// menus for IsAnyMenuShowing.
    /// </summary>
    public enum GameState
    {
        Undefined,
        MainMenu,
        Questionnaire,
        InGame,
        InGameMenu
    }

    public GameObject player;
    public GameObject theRoom;
    public GameObject theSpace;
    public GameObject mainMenuContainer;
    public GameObject pauseMenuContainer;
    public Light menuLight;
    public Text saveInfotext;
    public Transform overrideOpenPosition;
    public Transform overrideMainMenuPosition;

    public bool isUsable = true;
    public float distanceFromPlayer = 1.2f;
    public float menuScale = 1;

    /// <summary>
    /// Starts as Undefined, the first enum member, so the first SetState call from OnAwake matches
    /// no case in the teardown switch.
    /// </summary>
    private GameState gameState;
    /// <summary>
    /// State held before the last change; BackButtonPress and ButtonResume return to it when
    /// leaving InGameMenu.
    /// </summary>
    private GameState prevState;

    public bool isPaused = false;
    /// <summary>
    /// Set only by the G debug key; it makes StartGame load the last save even when
    /// SaveManager.isNewGame is true.
    /// </summary>
    private bool loadMainScene;

    /// <summary>
    /// True while FadeOut or EndDemoFade runs, which makes IsBackAllowed refuse.
    /// </summary>
    private bool fading = false;

    private Sound.SoundRef menuMusic;
    private Sound.SoundRef menuMusicDetail;
    /// <summary>
    /// Time.time after which Update may start the detail music layer again.
    /// </summary>
    private float nextMenuMusicDetail;
    private const float MENU_MUSIC_VOLUME = 0.6f;

    /// <summary>
    /// Suffixes appended to "ui_select_0"; float concatenation prints 1f as "1", so the first press
    /// plays "ui_select_01". The index wraps after all 26 entries.
    /// </summary>
    private float[] selectSoundOrder = new float[] { 1f, 2f, 3f, 2f, 4f, 3f, 6f, 2f, 5f, 3f, 7f, 1f, 3f, 6f, 2f, 8f, 7f, 3f, 1f, 6f, 2f, 5f, 1f, 3f, 7f, 2f };
    private int selectSoundIndex;
    /// <summary>
    /// With a single entry the toggle sound is always "ui_toggle_01".
    /// </summary>
    private float[] toggleSoundOrder = new float[] { 1f };
    private int toggleSoundIndex;

    /// <summary>
    /// Time of the last accepted button sound, used by PlayButtonSound for a 0.15 s debounce.
    /// </summary>
    private float prevSelectSoundTime = 0;

    public GameState GetGameState()
    {
        return gameState;
    }

    public bool isInGame
    {
        get
        {
            return (gameState == GameState.InGame || gameState == GameState.Questionnaire);
        }
    }

    /// <summary>
    /// A scene whose name contains "TheRoom" starts at the main menu; SetMenuPosition runs after
    /// SetState so it sees MainMenu and can use overrideMainMenuPosition. Any other scene starts in
    /// InGame.
    /// </summary>
    protected override void OnAwake()
    {
        if (SceneManager.GetActiveScene().name.Contains("TheRoom"))
        {
            SetState(GameState.MainMenu);
            SetMenuPosition();
        }
        else // we're not in TheRoom
        {
            SetState(GameState.InGame);
        }
    }

    /// <summary>
    /// Setting the current state again does nothing. Show runs inside the setup switch before
    /// gameState changes, so its own container toggling and SetMenuPosition see the old state; the
    /// explicit container lines after each Show set the containers for the new state.
    /// </summary>
    public void SetState(GameState newState)
    {
        if (newState == gameState)
        {
            return;
        }

        // Teardown of the state being left: MainMenu also hides theSpace, the two menu states hide
        // the menu.
        switch (gameState)
        {
            case GameState.MainMenu:
                if (theSpace != null)
                {
                    theSpace.SetActive(false);
                }
                Hide();
                break;
            case GameState.Questionnaire:
                break;
            case GameState.InGame:
                break;
            case GameState.InGameMenu:
                Hide();
                break;
        }

        switch (newState)
        {
            case GameState.MainMenu:
                if (theSpace != null)
                {
                    theSpace.SetActive(true);
                }
                // isPaused is set before Show so a later Hide does not re-enable the player
                // tutorial.
                isPaused = true;
                Show();

                if (VoiceOverManager.instance != null)
                {
                    VoiceOverManager.instance.Stop();
                    VoiceOverManager.instance.StopAllCoroutines();
                }

                Player.instance.m_useExtendedView = false;
                if (saveInfotext != null)
                {
					// Gives the save info text a Localize component if it lacks one, so it follows
					// the "auto_save_screen" term; the text is also set directly so it shows right
					// away.
					if (saveInfotext.GetComponent<Localize>() == null)
					{
						saveInfotext.gameObject.AddComponent<Localize>();
					}
                    saveInfotext.gameObject.GetComponent<Localize>().mTerm = "auto_save_screen";
                    saveInfotext.text = LocalizationManager.GetTermTranslation("auto_save_screen");
                }

                if (mainMenuContainer != null)
                {
                    mainMenuContainer.SetActive(true);
                }
                if (pauseMenuContainer != null)
                {
                    pauseMenuContainer.SetActive(false);
                }
                break;
            case GameState.Questionnaire:
                if (theRoom != null)
                {
                    theRoom.SetActive(true);
                }

                // isPaused is cleared before Hide so Hide re-enables the tutorial. The
                // questionnaire turns locomotion off but keeps mouse look, interaction and the
                // extended view.
                isPaused = false;
                Hide();
                Player.instance.SetControls(false);
                Player.instance.SetCameraCollider(true);
                Player.instance.SetMouseLook(true);
                Player.instance.m_useExtendedView = true;
				Player.instance.enableInteraction = true;
                Cursor3D.instance.gameObject.SetActive(false);
                break;
            case GameState.InGame:
                isPaused = false;
                Hide();
                Scene currentScene = SceneManager.GetActiveScene();
                // Slitscan and LandingPod only turn mouse look back on, leaving locomotion and the
                // camera collider as Show left them.
                if (currentScene.name.Equals("Slitscan") || SceneManager.GetActiveScene().name.Equals("LandingPod"))
				{
					Player.instance.SetMouseLook(true);
				}
				else
				{
	                // Enable locomotion etc
	                Player.instance.SetControls(true);
	                Player.instance.SetCameraCollider(true);
	                Player.instance.SetMouseLook(true);
				}
				Player.instance.enableInteraction = true;
                Cursor3D.instance.gameObject.SetActive(false);
                break;
            case GameState.InGameMenu:
                isPaused = true;
                Show();
                if (mainMenuContainer != null)
                {
                    mainMenuContainer.SetActive(false);
                }
                if (pauseMenuContainer != null)
                {
                    pauseMenuContainer.SetActive(true);
                }
                break;
        }

        // prevState is written last, so it holds the state just left.
        prevState = gameState;
        gameState = newState; ;
    }

    /// <summary>
    /// The debug keys registered here answer to the matching DebugInputManager.GetKeyDown calls in
    /// Update.
    /// </summary>
    void Start()
    {
        DebugInputManager.RequestKeyCode(KeyCode.G, this, KeyCode.LeftShift, "Skip intro");
        DebugInputManager.RequestKeyCode(KeyCode.L, this, KeyCode.LeftShift, "Skip to Landing Pod");
        DebugInputManager.RequestKeyCode(KeyCode.S, this, KeyCode.LeftShift, "Skip to Slitscan");
        DebugInputManager.RequestKeyCode(KeyCode.R, this, KeyCode.LeftShift, "Load collectables scene");

        // Apply volume settings
        Sound.SetMasterVolume(Settings.GetFloatDefault("pollen_general_volume", 100) * 0.01f, true);
        // Stored volumes are percentages; the default 100 times 0.01 gives 1.0.
        AudioConfig.instance.musicVolume = Settings.GetFloatDefault("pollen_music_volume", 100) * 0.01f;

        Sound.SetMute(Settings.GetBoolDefault("pollen_mute", false));
    }

    /// <summary>
    /// Stops menu music at once instead of fading it, and returns the mixer with zero transition
    /// time to the current snapshot, or the normal one if none is set.
    /// </summary>
    void OnDisable()
    {
        // Music off
        if (menuMusic != null)
        {
            menuMusic.Stop();
            menuMusic = null;
            AudioMixerSnapshot snapshot = Sound.currentSnapShot;
            if ((snapshot == null) && AudioConfig.instance != null)
            {
                snapshot = AudioConfig.instance.snapShotNormal;
            }
            if (AudioConfig.instance != null)
            {
                AudioConfig.instance.masterGroup.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot }, new float[] { 1 }, 0);
            }
        }
        if (menuMusicDetail != null)
        {
            menuMusicDetail.Stop();
            menuMusicDetail = null;
        }
    }

    /// <summary>
    /// In Slitscan the menu is repositioned every frame so it stays in front of the player.
    /// </summary>
    void LateUpdate()
    {
        if (SceneManager.GetActiveScene().name == "Slitscan")
        {
            SetMenuPosition();
        }
    }


    /// <summary>
    /// Uses an override transform when one is set and isVR is false, otherwise places the menu in
    /// front of the camera. Example: camera at (0, 1.6, 0), direction (0, 0, 1), distance 1.2 gives
    /// (0, 1.6, 1.2); with a level rotation the 0.6 drop gives height 1.0, and crouching gives
    /// 0.78.
    /// </summary>
    public void SetMenuPosition()
    {
        if (Player.instance == null)
        {
            return;
        }

        // isVR is true exactly when the camera mode is SCREEN_CAMERA; the override positions are
        // used only when it is false.
        bool isVR = Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA;
        
        if (overrideOpenPosition && !isVR && gameState != GameState.MainMenu)
        {
            transform.position = overrideOpenPosition.position;
            transform.rotation = overrideOpenPosition.rotation;
        }
        else if (overrideMainMenuPosition && !isVR && gameState == GameState.MainMenu)
        {
            transform.position = overrideMainMenuPosition.position;
            transform.rotation = overrideMainMenuPosition.rotation;

        }
        else
        {
            // When isVR is false the direction and rotation come from the player's transform
            // rather than the active camera.
            Vector3 dir = !isVR ? Player.instance.transform.forward : Player.instance.GetActiveCamera().transform.forward;

            transform.position = Player.instance.GetActiveCamera().transform.position + dir * distanceFromPlayer;

            transform.rotation = !isVR ? Player.instance.transform.rotation :
                Quaternion.LookRotation(dir, Player.instance.GetActiveCamera().transform.up);

            // Move menu down, further when crouching
            transform.position -= transform.up * 0.6f;
            if (Player.instance.IsCrouching() && !isVR)
            {
                transform.position -= transform.up * 0.22f;
            }
        }

        // Scale is set on every path, including the override paths.
        transform.localScale = menuScale * Vector3.one;
    }

    /// <summary>
    /// Refuses when either singleton is missing (logging an error), when options tabs, a
    /// confirmation dialog or the save menu are open, when the menu object is inactive, while
    /// fading, or on the main menu itself.
    /// </summary>
    bool IsBackAllowed()
    {
        if (TabsMenu.instance == null)
        {
            Debug.LogError("TabsMenu is null");
            return false;
        }
        if (SaveMenu.instance == null)
        {
            Debug.LogError("SaveMenu is null");
            return false;
        }
        if (TabsMenu.instance.IsShowing() ||
            ConfirmationDialog.isConfirmDialogShown ||
            SaveMenu.instance.IsShowing() ||
            !gameObject.activeInHierarchy ||
            fading ||
            (isPaused && gameObject.activeInHierarchy && gameState == GameState.MainMenu))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The main layer keeps its 0.6 factor and the detail layer does not: musicVolume 0.5 gives 0.3
    /// and 0.5.
    /// </summary>
    public void UpdateMenuMusicVolume()
    {
        if (menuMusic != null && menuMusic.IsPlaying() && AudioConfig.instance != null)
        {
            menuMusic.SetVolume(MENU_MUSIC_VOLUME * AudioConfig.instance.musicVolume);
        }
        if (menuMusicDetail != null && menuMusicDetail.IsPlaying() && AudioConfig.instance != null)
        {
            menuMusicDetail.SetVolume(AudioConfig.instance.musicVolume);
        }
    }

    /// <summary>
    /// Toggles the pause menu: from InGameMenu it returns to prevState, from any other state it
    /// opens InGameMenu and prevState records where to return.
    /// </summary>
    public void BackButtonPress()
    {
        if (IsBackAllowed())
        {
            SetState(gameState == GameState.InGameMenu ? prevState : GameState.InGameMenu);
        }
    }

    void Update()
    {
        // Music
        if (IsAnyMenuShowing())
        {
            // Starts music when there is none or the clip has ended, which also restarts it after
            // each play-through. The mixer moves to the menu snapshot over 0.5 s and the first
            // detail is scheduled at a random point within one clip length.
            if (menuMusic == null || !menuMusic.IsPlaying())
            {
                AudioConfig.instance.masterGroup.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { AudioConfig.instance.snapShotMenu }, new float[] { 1 }, 0.5f);

                menuMusic = Sound.PlaySound("ingame_music_menu", MENU_MUSIC_VOLUME * AudioConfig.instance.musicVolume);
                nextMenuMusicDetail = Time.time + Random.value * menuMusic.GetClipLength();
            }
            if (Time.time > nextMenuMusicDetail)
            {
                if (menuMusicDetail == null || !menuMusicDetail.IsPlaying())
                {
                    menuMusicDetail = Sound.PlaySound("ingame_music_menu_detail", AudioConfig.instance.musicVolume);
                    // The next detail comes between half and one full clip length later; a 60 s
                    // clip gives 30 to 60 s. While the detail still plays, the check repeats each
                    // frame.
                    nextMenuMusicDetail = Time.time + menuMusic.GetClipLength() * 0.5f + Random.value * menuMusic.GetClipLength() * 0.5f;
                }
            }
        }
        else
        {
            // Leaving the menus fades the music over 0.9 s and returns the mixer to the current or
            // normal snapshot over 0.5 s.
            if (menuMusic != null)
            {
                menuMusic.Fadeout(0.9f);
                menuMusic = null;
                AudioMixerSnapshot snapshot = Sound.currentSnapShot;
                if (snapshot == null)
                {
                    snapshot = AudioConfig.instance.snapShotNormal;
                }
                AudioConfig.instance.masterGroup.audioMixer.TransitionToSnapshots(new AudioMixerSnapshot[] { snapshot }, new float[] { 1 }, 0.5f);
            }
            if (menuMusicDetail != null)
            {
                menuMusicDetail.Stop();
                menuMusicDetail = null;
            }
        }

        // Menu
        if (!isUsable)
        {
            // Music handling above still runs when isUsable is false; only play time, back input
            // and debug keys stop, as during StartAnimation.
            return;
        }

        string sceneName = SceneManager.GetActiveScene().name;
        if (sceneName == "Main" || sceneName == "Slitscan" || gameState == GameState.Questionnaire)
        {
            // Play time is kept in whole milliseconds; the cast truncates, so a 0.0166 s frame
            // adds 16.
            StatsTracker.totalPlayTime += (int)(Time.deltaTime * 1000f);
        }

        if (Player.instance != null)
        {
            // During a rift transition or platform move neither the back input nor the debug keys
            // are handled.
            if (Player.instance.IsRiftTransitioning() || Player.instance.IsPlatformMoving())
            {
                return;
            }
        }

        // The back button always counts; the inventory input opens or closes the menu only in
        // Questionnaire or the LandingPod scene. BackButtonPress checks IsBackAllowed again.
        if (MenuNavigation.GetMenuBackButtonDown() || (PlayerInput.instance.GetInventoryDown() && (MainMenu.instance.GetGameState() == GameState.Questionnaire || SceneManager.GetActiveScene().name == "LandingPod") && IsBackAllowed()))
        {
            BackButtonPress();
        }

        // Debug shortcuts work in every state but InGame.
        if (gameState != GameState.InGame)
        {
            if (DebugInputManager.GetKeyDown(KeyCode.G, this, KeyCode.LeftShift))
            {
                Debug.Log("Go to the game");
                loadMainScene = true;
                StartGame();
            }
            if (DebugInputManager.GetKeyDown(KeyCode.R, this, KeyCode.LeftShift))
            {
                Debug.Log("Load collectables");
                SceneLoader.LoadScene("collectables", 0.2f, "Mummon esineet.", 3);
            }
            if (DebugInputManager.GetKeyDown(KeyCode.S, this, KeyCode.LeftShift))
            {
                Debug.Log("Go to the slitscan");
                SceneLoader.LoadScene("Slitscan", 0.2f, "o_O", 3);
            }
            if (DebugInputManager.GetKeyDown(KeyCode.L, this, KeyCode.LeftShift))
            {
                Debug.Log("Go to the landing pod");
                // Questionnaire is set before LandingPod loads so controls match that scene.
                SetState(GameState.Questionnaire);
                SceneLoader.LoadScene("LandingPod", 2, "landing_pod_screen", 3);
            }
        }
    }

    public bool IsAnyMenuShowing()
    {
        return (gameState == GameState.MainMenu || gameState == GameState.InGameMenu);
    }

    public void UpdateLayer()
    {
        // Uses "VRUI" when there is no player or the camera mode is SCREEN_CAMERA, otherwise "UI".
        // The hierarchy is relabelled only when the root's layer differs.
        int layer = LayerMask.NameToLayer((Player.instance == null || Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) ? "VRUI" : "UI");

        if (gameObject.layer != layer)
        {
            Utils.TraverseHierarchy(transform, t =>
            {
                t.gameObject.layer = layer;
            });
        }
    }

    /// <summary>
    /// Needs Player.instance, which it uses without a check. Closes the inventory, localizes and
    /// positions the menu, and blocks movement and interaction while the menu is up.
    /// </summary>
    public void Show()
    {
        if (Inventory.instance != null && Inventory.instance.IsShowing())
        {
            Inventory.instance.Hide();
        }

        UpdateLayer();

        Player.instance.DisableTutorial();
        LocalizeAllTexts();

        SetMenuPosition();

        Player.instance.SetControls(false);
        Player.instance.SetCameraCollider(false);
		Player.instance.enableInteraction = false;
        Player.instance.HideObjectLocalization();
        Player.instance.GetFirstPersonCharacter().Update3DCursor();

        if (mainMenuContainer != null)
        {
            mainMenuContainer.SetActive(gameState == GameState.MainMenu);
        }
        if (pauseMenuContainer != null)
        {
            pauseMenuContainer.SetActive(gameState == GameState.InGameMenu);
        }
    }

    /// <summary>
    /// The tutorial comes back only when not paused, so callers set isPaused first; isInDeepMenu is
    /// not read.
    /// </summary>
    public void Hide(bool isInDeepMenu = false)
    {
        if (!isPaused)
        {
            Player.instance.EnableTutorial();
        }

        if (mainMenuContainer != null)
        {
            mainMenuContainer.SetActive(false);
        }
        if (pauseMenuContainer != null)
        {
            pauseMenuContainer.SetActive(false);
        }
    }

    /// <summary>
    /// The 0.15 s debounce is checked before the sound kind, so a "none" call also silences another
    /// sound within 0.15 s. Select sounds are skipped in the first 0.5 s after a level load.
    /// </summary>
    public void PlayButtonSound(PlayerInteraction source, string sound = null)
    {
        if (Time.time < prevSelectSoundTime + 0.15f)
        {
            return;
        }

        prevSelectSoundTime = Time.time;

        if (sound != null && sound.Equals("toggle"))
        {
            Sound.PlaySound("ui_toggle_0" + toggleSoundOrder[toggleSoundIndex], 0.2f);
            toggleSoundIndex = (toggleSoundIndex + 1) % toggleSoundOrder.Length;
        }
        else if (sound != null && sound.Equals("none"))
        {
            return;
        }
        else
        {
            // Do not play user click interactions when the menu is opened and closed rapidly:
            if (Time.timeSinceLevelLoad > 0.5f)
            {
                Sound.PlaySound("ui_select_0" + selectSoundOrder[selectSoundIndex], 1);
                selectSoundIndex = (selectSoundIndex + 1) % selectSoundOrder.Length;
            }
        }
    }

    /// <summary>
    /// Hands control to the save menu, which is responsible for the next step.
    /// </summary>
    void ButtonPlay()
    {
        Hide();
        SaveMenu.instance.Show();
    }

    /// <summary>
    /// Trailing digits, colons and spaces are stripped from the save name for the loading label:
    /// "Forest 12:30" becomes "Forest".
    /// </summary>
    public static void LoadLastSave()
    {
        SaveManager.isNewGame = false;
        string trimmedLevelName = SaveMenu.instance.GetSaveName(SaveManager.saveID);
        trimmedLevelName = trimmedLevelName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ':', ' ');
        SceneLoader.LoadScene("Main", 0.2f, trimmedLevelName, 3);
    }

    /// <summary>
    /// Landing pod sounds play only for a new game. The detail layer stops here, while the main
    /// menu music is left for Update to fade once the state changes.
    /// </summary>
    public void StartGame()
    {
        Debug.Log("StartGame()");
        Player.playLandingPodSounds = SaveManager.isNewGame;

        //Starting new game
        if (SaveManager.isNewGame)
        {
            Sound.PlaySound("ui_new_game_add-on_01");
            Sound.PlaySound("ui_new_game_add-on_02");
        }

        if (menuMusicDetail != null)
        {
            menuMusicDetail.Stop();
            menuMusicDetail = null;
        }

        if (loadMainScene || !SaveManager.isNewGame)
        {
            LoadLastSave();
        }
        else
        {
            // animatingStart and the InGame check keep a second press from starting the intro
            // twice.
            if (!animatingStart && gameState != GameState.InGame)
            {
                StatsTracker.ResetAll();
                animatingStart = true;
                StartCoroutine(StartAnimation());
            }
        }
    }

    bool animatingStart = false;
    /// <summary>
    /// Three phases: a 3 s fade to black, a 1 s hold at black, then the Questionnaire state with
    /// the questionnaire started and a 1.5 s SmoothStep brightness rise to 1. isUsable is cleared
    /// at the start.
    /// </summary>
    IEnumerator StartAnimation()
    {
        isUsable = false;

        MenuSpaceFadeIn theSpaceFadeIn = null;

        if (theSpace != null)
        {
            theSpaceFadeIn = theSpace.GetComponent<MenuSpaceFadeIn>();
            if (theSpaceFadeIn != null)
            {
                // MenuSpaceFadeIn's brightness updates are turned off for the fade and turned back
                // on after its coroutines are stopped.
                theSpaceFadeIn.updateBrightness = false;
            }
        }

        Hide();
        float t;
        float startDesaturate = Player.instance.cameraEffects.currDesaturate;
        float startBrightness = Player.instance.cameraEffects.currBrightness;
        for (t = 0; t < 3; t += Time.deltaTime)
        {
            float v = t / 3f;
            // Squaring v gives an ease-in: at t = 1.5 s, v = 0.5 and only 25% of the fade is done.
            float des = Mathf.Lerp(startDesaturate, 0, v * v);
            float bri = Mathf.Lerp(startBrightness, 0, v * v);
            Player.instance.cameraEffects.SetDesaturate(des, bri);
            yield return null;
        }

        if (theSpaceFadeIn != null)
        {
            theSpaceFadeIn.StopAllCoroutines();
            theSpaceFadeIn.updateBrightness = true;
        }

        // The loop ends once t reaches 3 without applying the end value, so zero is set
        // explicitly.
        Player.instance.cameraEffects.SetDesaturate(0, 0);

        for (t = 0; t < 1f; )
        {
            yield return null;
            t += Time.deltaTime;
            // Zero is applied again each frame of the hold.
            Player.instance.cameraEffects.SetDesaturate(0, 0);
        }

        if (menuLight != null)
        {
            menuLight.enabled = true;
        }

        SetState(GameState.Questionnaire);

        if (RamaQuestionaire.instance != null)
        {
            RamaQuestionaire.instance.StartQuestionaire();
        }
        else
        {
            Debug.LogError("Failed to start RamaQuestionnaire because its instance is null.");
        }

        for (t = 0; t < 1.5f; t += Time.deltaTime)
        {
            float v = t / 1.5f;
            Player.instance.cameraEffects.SetDesaturate(0, Mathf.SmoothStep(0, 1, v));
            yield return null;
        }

        // Sets full brightness after the loop, which stops before v reaches 1.
        Player.instance.cameraEffects.SetDesaturate(0, 1);

        animatingStart = false;
    }

    void ButtonOptions()
    {
        // Hide(true) hides the menu before the options tabs open.
        Hide(true);
        TabsMenu.instance.Show();
    }

    void ButtonQuit()
    {
        Hide();
        // Quits on confirm; on cancel the menu is shown again.
        ConfirmationDialog.instance.ShowQuestion(LocalizationManager.GetTermTranslation("Popup: Quit"), () =>
        {
            Debug.Log("Quit");
            Application.Quit();
        }, () =>
        {
            Show();
        });
    }

    void ButtonResume()
    {
        // Returns to prevState, the state held before the pause menu opened.
        Player.instance.SetCameraCollider(true);
        SetState(prevState);
    }

    void ButtonBackToMenu()
    {
        Hide(true);
        // On confirm it disables interaction and automatic health effects, marks the game as not
        // new and fades out over 1.35 s; the callback then switches a DARK dimension to LIGHT
        // before loading TheRoom. Cancel shows the menu again.
        ConfirmationDialog.instance.ShowQuestion(LocalizationManager.GetTermTranslation("Popup: Back to menu"), () =>
        {
            Debug.Log("Back to menu");
            Player.instance.enableInteraction = false;
            Player.instance.cameraEffects.enableAutomaticHealthEffects = false;
            SaveManager.isNewGame = false;
            StartCoroutine(FadeOut(1.35f, () =>
            {
                if (DimensionManager.instance != null && DimensionManager.instance.currentDimension == DimensionManager.Dimension.DARK)
                {
                    DimensionManager.instance.SetActiveDimension(DimensionManager.Dimension.LIGHT, true);
                }

                SceneManager.LoadScene("TheRoom");
            }));



        }, () =>
        {
            Show();
        });
    }

    void ButtonEndDemo()
    {
        Hide();
        StartCoroutine(EndDemoFade());
    }

    /// <summary>
    /// Brightness rises as t / 3, from 0 to 1 over 3 s, then Slitscan loads asynchronously; fading
    /// stays true until loading finishes, blocking the back input.
    /// </summary>
    IEnumerator EndDemoFade()
    {
        fading = true;
        for (float t = 0; t < 3f; )
        {
            yield return null;
            t += Time.deltaTime;
            if (Player.instance != null)
            {
                Player.instance.SetBrightness(t / 3f);
            }
        }
        if (Player.instance != null)
        {
            Player.instance.SetBrightness(1f);
        }
        AsyncOperation async = SceneManager.LoadSceneAsync("Slitscan");
        while (!async.isDone)
        {
            yield return null;
        }

        fading = false;
    }

    /// <summary>
    /// Lerps desaturation and brightness linearly to zero over duration, then waits one frame at
    /// zero before the callback. Without a player it exits at once, with no callback and without
    /// setting fading.
    /// </summary>
    IEnumerator FadeOut(float duration = 1f, System.Action doneCallback = null)
    {
        if (Player.instance == null)
        {
            yield break;
        }

        fading = true;
        float startDesaturate = Player.instance.cameraEffects.currDesaturate;
        float startBrightness = Player.instance.cameraEffects.currBrightness;
        for (float t = 0.0f; t < duration; t += Time.deltaTime)
        {
            if (Player.instance != null)
            {
                float v = Mathf.Lerp(startDesaturate, 0f, t / duration);
                float b = Mathf.Lerp(startBrightness, 0f, t / duration);

                Player.instance.cameraEffects.SetDesaturate(v, b);
            }
            yield return null;
        }
        Player.instance.cameraEffects.SetDesaturate(0, 0);
        yield return null;

        if (doneCallback != null)
        {
            doneCallback();
        }

        fading = false;
    }

    /// <summary>
    /// A Text without a Localize component gets one whose term is its current text. A translation
    /// replaces the text only when it is not empty, so text with no term keeps its wording.
    /// </summary>
    public void LocalizeAllTexts()
    {
        List<Text> texts = Utils.GetAllComponentsFromHierarchy<Text>(transform);
        for (int i = 0; i < texts.Count; i++)
        {
            if (texts[i].GetComponent<Localize>() == null)
            {
                Localize loc = texts[i].gameObject.AddComponent<Localize>();
                loc.mTarget = texts[i];
                loc.mTerm = texts[i].text;
            }

            string termTranslation = LocalizationManager.GetTermTranslation(texts[i].GetComponent<Localize>().mTerm);
            if (termTranslation != string.Empty)
            {
                texts[i].text = termTranslation;
            }
        }
    }
}
