// Tests of the settings in Pollen.cfg and the options menus (tabs, widgets, audio, display, graphics, gameplay, input, reset).
using System;
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The options menus' parts, built as the menu room and the widget prefabs hold them.
static class SettingsScene {
	// A new run of the program: the preferences are read again from Pollen.cfg.
	class Prefs : MegaPrefs {
		/// <summary>
		/// Deriving from MegaPrefs gives access to its _instance; clearing it makes the next read
		/// load Pollen.cfg again, as a new run would.
		/// </summary>
		public static void Forget() => _instance = null;
	}
	public static void NewRun() => Prefs.Forget();

	/// <summary>
	/// File.ReadAllText throws for a missing file, so this needs Pollen.cfg to have been written
	/// already.
	/// </summary>
	public static string Cfg(string gameFolder) => File.ReadAllText(Path.Combine(gameFolder, "Pollen.cfg"));

	/// <summary>
	/// Templates are created inactive, so Awake of the components added to them does not run on the
	/// template itself.
	/// </summary>
	static GameObject Prefab(string name) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A plain child without RectTransform, parented through the transform's parent property.
	/// </summary>
	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static Text Label(GameObject parent, string name) => Child(parent, name).AddComponent<Text>();

	// A menu element's interaction: on Action it sends `message` to `target`, as the prefab wires it.
	public static PlayerInteraction Interaction(GameObject go, GameObject target, string message) {
		PlayerInteraction pi = go.AddComponent<PlayerInteraction>();
		// Each interaction gets its own Native settings, which later hold its navigation links
		// such as naviNextRight, naviNextLeft and naviNextDown.
		pi.native = new PlayerInteraction.Native();
		pi.useNativeInterface = true;
		pi.highlightChildren = false;
		pi.SetupSingleCallback(target, message);
		return pi;
	}

	// ElementCreator with its widget prefabs.
	public static ElementCreator BuildElementCreator() {
		GameObject toggle = Prefab("Toggle");
		OptionsToggle t = toggle.AddComponent<OptionsToggle>();
		t.label = Label(toggle, "Label");
		t.toggleOn = Child(toggle, "On");
		Interaction(toggle, toggle, "Toggle");

		GameObject slider = Prefab("Slider");
		OptionsSlider s = slider.AddComponent<OptionsSlider>();
		s.text = Label(slider, "Label");
		s.valueText = Label(slider, "Value");
		// The slider's knob is a cube primitive, so it carries a collider and renderer along with
		// its horizontal lever interaction.
		GameObject knob = GameObject.CreatePrimitive(PrimitiveType.Cube);
		knob.name = "Knob";
		knob.transform.parent = slider.transform;
		GeneralInteraction gi = knob.AddComponent<GeneralInteraction>();
		gi.native = new PlayerInteraction.Native();
		gi.useNativeInterface = true;
		gi.highlightChildren = false;
		gi.actionType = GeneralInteraction.ActionType.LeverHorizontal;
		gi.origTransform = GeneralInteraction.GetButtonTransform(knob.transform);
		gi.targetTransform = GeneralInteraction.GetButtonTransform(knob.transform);
		gi.targetTransform.position = new Vector3(0.5f, 0f, 0f);
		s.slider = gi;

		GameObject multi = Prefab("Multi");
		OptionsMultiOption m = multi.AddComponent<OptionsMultiOption>();
		m.text = Label(multi, "Label");
		m.optionText = Label(multi, "Option");
		GameObject left = Child(multi, "Left Arrow"), right = Child(multi, "Right Arrow");
		Interaction(left, multi, "Prev");
		Interaction(right, multi, "Next");
		m.leftArrow = left.transform;
		m.rightArrow = right.transform;

		GameObject input = Prefab("Input");
		OptionsInput oi = input.AddComponent<OptionsInput>();
		oi.label = Label(input, "Label");
		GameObject primary = Child(input, "PrimaryInput"), secondary = Child(input, "SecondaryInput");
		oi.primaryButton = Interaction(primary, input, "PrimaryKey");
		oi.secondaryButton = Interaction(secondary, input, "SecondaryKey");
		oi.primaryKeyLabel = Label(primary, "Key");
		oi.secondaryKeyLabel = Label(secondary, "Key");

		GameObject button = Prefab("Button");
		OptionsButton b = button.AddComponent<OptionsButton>();
		b.label = Label(button, "Label");
		Interaction(button, button, "Press");

		GameObject slot = Prefab("SaveSlot");
		SaveSlot ss = slot.AddComponent<SaveSlot>();
		GameObject save = Child(slot, "SaveButton"), delete = Child(slot, "DeleteButton");
		ss.saveButton = Interaction(save, slot, "Press");
		ss.deleteButton = Interaction(delete, slot, "Delete");
		ss.saveLabel = Label(save, "Label");

		GameObject blackout = Prefab("Blackout");
		Child(blackout, "Shade");

		// The creator's object stays inactive while its template fields are filled and is
		// activated last, so its Awake sees every template already set.
		GameObject go = new GameObject("ElementCreator");
		go.SetActive(false);
		ElementCreator creator = go.AddComponent<ElementCreator>();
		creator.toggleObject = toggle;
		creator.sliderObject = slider;
		creator.multiObject = multi;
		creator.inputObject = input;
		creator.buttonObject = button;
		creator.saveSlotObject = slot;
		creator.blackoutObject = blackout;
		go.SetActive(true);
		return creator;
	}

	public static MenuNavigation BuildNavigation() {
		GameObject go = new GameObject("MenuNavigation");
		go.AddComponent<DPadButtons>();
		return go.AddComponent<MenuNavigation>();
	}

	// The options room: ElementCreator, MenuNavigation, ConfirmationDialog and TabsMenu with a tab per menu type;
	// each menu object holds its elements' parent as child 0, as the menus' InitTabMenu expects.
	public static TabsMenu BuildTabs(params Type[] menus) {
		// The creator, navigation and dialog are built first, so they exist by the time the
		// options root is activated below.
		BuildElementCreator();
		BuildNavigation();
		BuildDialog();
		GameObject root = new GameObject("Options");
		// The root stays inactive until the tab arrays, tabs, menus and navigation links are all
		// filled, then is activated at the end.
		root.SetActive(false);
		TabsMenu tabs = root.AddComponent<TabsMenu>();
		tabs.tabPosition = Child(root, "TabPosition").transform;
		tabs.tabTint = Color.gray;
		tabs.tabTintSelected = Color.white;
		tabs.tabOptions = new GameObject[menus.Length];
		tabs.tabInteractions = new PlayerInteraction[menus.Length];
		tabs.tabSprites = new SpriteRenderer[menus.Length];
		for (int i = 0; i < menus.Length; i++) {
			GameObject tab = Child(root, "Tab" + i);
			tabs.tabSprites[i] = tab.AddComponent<SpriteRenderer>();
			tabs.tabInteractions[i] = Interaction(tab, root, "ShowTab" + i);
			GameObject menu = Child(root, menus[i].Name);
			// Each menu object is created inactive, so its menu component does not wake when the
			// root is activated.
			menu.SetActive(false);
			Child(menu, "Elements");
			tabs.tabOptions[i] = menu;
			Component c = menu.AddComponent(menus[i]);
			// Reflection sets the public field menuTab, so every type passed in menus needs one:
			// otherwise GetField returns null and SetValue throws.
			c.GetType().GetField("menuTab").SetValue(c, tabs.tabInteractions[i]);
			// Only menus that are OptionsMenu components get a Tooltip label.
			if (c is OptionsMenu om) om.tooltip = Label(menu, "Tooltip");
			setupMenu?.Invoke(c);
		}
		for (int i = 0; i < menus.Length; i++) {
			// Tab links wrap around: with 3 tabs, tab 0's left is (0 + 3 - 1) % 3 = tab 2 and tab
			// 2's right is (2 + 1) % 3 = tab 0; with 2 tabs both sides of each tab point to the
			// other.
			tabs.tabInteractions[i].native.naviNextRight = tabs.tabInteractions[(i + 1) % menus.Length];
			tabs.tabInteractions[i].native.naviNextLeft = tabs.tabInteractions[(i + menus.Length - 1) % menus.Length];
		}
		// The first tab takes default focus; the tabs test expects it focused as soon as the
		// options open.
		tabs.defaultFocus = tabs.tabInteractions[0];
		root.SetActive(true);
		return tabs;
	}

	// Set before LoadRoom: run on each options menu before it wakes, as its inspector fields would be set.
	public static Action<Component> setupMenu;

	// The menu room as a scene: the start's managers and player, the main menu with its 3D cursor, the objects the
	// gameplay options drive, and the options tabs holding `menus`. The room is loaded and a frame run.
	public static void LoadRoom(params Type[] menus) {
		Scenes.RegisterPrefabs();
		// The colour grading table beside Pollen.cfg (missing art: a one-colour table).
		File.WriteAllBytes(Utils.GetDataPath() + "Pollen.lut", new byte[] { 1, 255, 255, 255 });
		Host.RegisterScene("TheRoom", () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
			Player player = Scenes.BuildPlayer();
			// All four player cameras get the same set of effect components; the graphics test
			// reads them back from the screen camera.
			foreach (GameObject cam in new[] { player.screenCamera.gameObject, player.vrCamera.gameObject, player.osvrCamera.gameObject, player.steamVRCamera.gameObject }) {
				cam.AddComponent<AntialiasingAsPostEffect>();
				cam.AddComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();
				cam.AddComponent<UnityStandardAssets.CinematicEffects.ScreenSpaceReflection>();
				cam.AddComponent<SSAOPro>();
				cam.AddComponent<Wilberforce.VAOEffect>();
				cam.AddComponent<HBAOPlus>();
				// A 1 by 1 texture named Pollen serves as the correction's lookup table.
				cam.AddComponent<ColorCorrection>().lut = new Texture2D(1, 1) { name = "Pollen" };
			}
			new GameObject("Vibration").AddComponent<Vibration>();
			new GameObject("CustomLightRenderer").AddComponent<CustomLightRenderer>();
			new GameObject("Fluidity").AddComponent<Fluidity.Controller>();
			GameObject menu = new GameObject("MainMenu");
			// The main menu is given the player object.
			menu.AddComponent<MainMenu>().player = player.gameObject;
			GameObject cursor = new GameObject("Cursor3D");
			Cursor3D c = cursor.AddComponent<Cursor3D>();
			c.cursor = Child(cursor, "Cursor").transform;
			c.boundsBox = cursor.AddComponent<BoxCollider>();
			// The options tabs are built last, after the player, main menu and cursor exist.
			BuildTabs(menus);
		});
		SceneManager.LoadScene("TheRoom");
		// Cleared after loading, so the hook applies to this room only and a later LoadRoom starts
		// without it.
		setupMenu = null;
		Host.Step(0.1f);
	}

	// Opens the options as the main menu's Options button does.
	public static TabsMenu OpenOptions() {
		// SendMessage calls ButtonOptions on the main menu's object; one step then lets the
		// options appear before TabsMenu.instance is read.
		MainMenu.instance.SendMessage("ButtonOptions");
		Host.Step(0.1f);
		return TabsMenu.instance;
	}

	// One frame with `key` held, then one with it released.
	public static void Tap(KeyCode key) {
		Host.SetKey(key, true);
		Host.Step(0.1f);
		Host.SetKey(key, false);
		Host.Step(0.1f);
	}

	/// <summary>
	/// The container holds the text and three buttons; each button's interaction sends Yes, No or
	/// Ok to the dialog object.
	/// </summary>
	public static ConfirmationDialog BuildDialog() {
		GameObject go = new GameObject("ConfirmationDialog");
		ConfirmationDialog dialog = go.AddComponent<ConfirmationDialog>();
		dialog.container = Child(go, "Container");
		dialog.informationBox = Label(dialog.container, "Text");
		dialog.yesButton = Child(dialog.container, "Yes");
		dialog.noButton = Child(dialog.container, "No");
		dialog.okButton = Child(dialog.container, "Ok");
		Interaction(dialog.yesButton, go, "Yes");
		Interaction(dialog.noButton, go, "No");
		Interaction(dialog.okButton, go, "Ok");
		return dialog;
	}

	/// <summary>
	/// Reads the mixer parameter MasterVolume from the master group's mixer; the audio test expects
	/// 0 at full volume, -80 when muted and -10 at half volume.
	/// </summary>
	public static float MasterMixerVolume() {
		float v;
		AudioConfig.instance.masterGroup.audioMixer.GetFloat("MasterVolume", out v);
		return v;
	}

	// The element of a menu whose label reads `label`.
	public static T Element<T>(Component menu, string label) where T : Component {
		// The search includes inactive children; the first element in hierarchy order with a
		// matching Text wins.
		foreach (T e in menu.GetComponentsInChildren<T>(true)) {
			// A Text matches by its shown text or by the term of a Localize on it, so elements are
			// still found by their English label after the language changes.
			foreach (Text t in e.GetComponentsInChildren<Text>(true))
				if (t.text == label || (t.GetComponent<Localize>() != null && t.GetComponent<Localize>().mTerm == label)) return e;
		}
		// No match throws, failing the test with the missing label named.
		throw new Exception("No element " + label);
	}

	// Presses a widget as the player does: its interaction's Action sends the prefab's message.
	public static void Press(Component widget, string child = null) {
		// child names a child such as "Left Arrow"; transform.Find returns null when there is
		// none, and the next line then throws.
		Transform t = child == null ? widget.transform : widget.transform.Find(child);
		// Action is called directly, with no frame stepped, so callers may assert right after.
		t.GetComponent<PlayerInteraction>().Action();
	}

	// Moves a slider's knob as a drag would; the slider reports it on its next Update.
	public static void Slide(OptionsSlider slider, float v) {
		// A frame is stepped on each side of SetValue.
		Host.Step(0.1f);
		slider.slider.SetValue(v);
		Host.Step(0.1f);
	}
}

public class SettingsTests : GameTest {
	public override void Dispose() {
		// The plug-ins' state lives beyond a scene: put it back as a fresh run has it.
		if (LocalizationManager.CurrentLanguage != "English") LocalizationManager.CurrentLanguage = "English";
		OSPManager.SetBypass(false);
		cInput.ResetInputs();
		LightShafts.quality = 1;
		Fluidity.Controller.GlobalRenderQuality = Fluidity.Controller.QualitySettings.Medium;
		// Base disposal runs last, after the plug-ins' static state has been put back.
		base.Dispose();
	}

	string CfgPath => Path.Combine(GameFolder, "Pollen.cfg");

	[Fact]
	public void SettingsAreKeptInPollenCfgForTheNextRun() {
		// A fresh run has no Pollen.cfg, so nothing is set and the missing preferences are logged.
		Assert.False(Settings.HasSetting(Settings.OPTION_MUTE));
		Assert.True(Logged("Preferences not found"));
		Settings.SetBool(Settings.OPTION_MUTE, true);
		Settings.SetFloat(Settings.OPTION_FOV, 90.5f);
		Settings.SetInt(Settings.OPTION_LANGUAGE, 2);
		Settings.Flush();
		// Keys are written in the order they were set, one key=value per line, with a true bool
		// written as 1.
		Assert.Equal("pollen_mute=1\npollen_fov=90.5\npollen_language=2\n", SettingsScene.Cfg(GameFolder));

		File.AppendAllText(CfgPath, "broken line\nkey=a=b\n");
		SettingsScene.NewRun();
		Assert.True(Settings.GetBool(Settings.OPTION_MUTE));
		Assert.Equal(90.5f, Settings.GetFloat(Settings.OPTION_FOV));
		Assert.Equal(2, Settings.GetInt(Settings.OPTION_LANGUAGE));
		Assert.Equal("a=b", MegaPrefs.GetString("key"));
		Assert.True(Logged("MegaPrefs failed to read line 4. Reason: cannot parse value: broken line"));
		// A missing key gives the default passed, or false when none is given; GetInt on a missing
		// key gives 0.
		Assert.True(Settings.GetBoolDefault(Settings.OPTION_SUBTITLES, true));
		Assert.False(Settings.GetBoolDefault(Settings.DEBUG_OPTIONS));
		Assert.Equal(100f, Settings.GetFloatDefault(Settings.OPTION_GENERAL_VOLUME, 100f));
		Assert.Equal(3, Settings.GetIntDefault(Settings.OPTION_TARGET_FPS, 3));
		Assert.Equal(0, Settings.GetInt(Settings.OPTION_TARGET_FPS));
	}

	[Fact]
	public void ResetAllDeletesThePreferencesAndReloadsSceneZero() {
		Scenes.RegisterAll();
		Settings.SetBool(Settings.OPTION_MUTE, true);
		Settings.Flush();
		SceneManager.LoadScene("TheRoom");
		Host.Step(0.1f);

		// The Reset All button is pressed as the player would, then one frame runs.
		GameObject.Find("Reset All").GetComponent<PlayerInteraction>().Action();
		Host.Step(0.1f);
		// The file is emptied rather than removed, since Cfg would throw on a missing file.
		Assert.Equal("", SettingsScene.Cfg(GameFolder));
		Assert.False(Settings.HasSetting(Settings.OPTION_MUTE));
		// Build index 0 is loaded again, and it holds the BootLoader.
		Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
		Assert.NotNull(GameObject.Find("BootLoader"));
		Assert.Null(GameObject.Find("ResetAll"));
	}

	[Fact]
	public void OptionsTabsAreWalkedWithKeysPadAndBumpers() {
		// Two tabs only, so each bumper step goes to the other tab.
		SettingsScene.LoadRoom(typeof(AudioMenu), typeof(DisplayMenu));
		TabsMenu tabs = SettingsScene.OpenOptions();
		Assert.True(tabs.IsShowing());
		Assert.True(tabs.tabOptions[0].activeSelf);
		Assert.False(tabs.tabOptions[1].activeSelf);
		// Opening focuses the first tab, the default focus set in BuildTabs.
		Assert.Equal(tabs.tabInteractions[0], MenuNavigation.keyFocus);

		// Down from the tab goes into its options, on the first element.
		SettingsScene.Tap(KeyCode.DownArrow);
		// The first element of the audio tab is the Mute toggle.
		OptionsToggle mute = SettingsScene.Element<OptionsToggle>(AudioMenu.instance, "Mute");
		Assert.Equal(mute.GetComponent<PlayerInteraction>(), MenuNavigation.keyFocus);

		// Return presses the focused toggle.
		SettingsScene.Tap(KeyCode.Return);
		Assert.True(mute.isOn);
		// Pressing the toggle writes its setting to Pollen.cfg at once.
		Assert.Contains("pollen_mute=1", SettingsScene.Cfg(GameFolder));

		// The pad's D-pad moves down to the next element.
		Host.SetAxis("Joy Axis 7", -1f);
		// The axis is held at -1 for a frame and then released, as a D-pad press would be.
		Host.Step(0.1f);
		Host.SetAxis("Joy Axis 7", 0f);
		Host.Step(0.1f);
		OptionsSlider volume = SettingsScene.Element<OptionsSlider>(AudioMenu.instance, "General Volume");
		Assert.Equal(volume.slider, MenuNavigation.keyFocus);

		// B goes back to the tab; the right bumper shows the next tab.
		SettingsScene.Tap(KeyCode.JoystickButton1);
		Assert.Equal(tabs.tabInteractions[0], MenuNavigation.keyFocus);
		SettingsScene.Tap(KeyCode.JoystickButton5);
		Assert.True(tabs.tabOptions[1].activeSelf);
		Assert.False(tabs.tabOptions[0].activeSelf);
		Assert.Equal(tabs.tabTintSelected, tabs.tabSprites[1].color);
		Assert.Equal(tabs.tabTint, tabs.tabSprites[0].color);
		Assert.Equal(tabs.tabInteractions[1], MenuNavigation.keyFocus);
		// From tab 1 the left bumper goes back to tab 0.
		SettingsScene.Tap(KeyCode.JoystickButton4);
		Assert.True(tabs.tabOptions[0].activeSelf);

		// Escape leaves the options for the main menu.
		SettingsScene.Tap(KeyCode.Escape);
		Assert.False(tabs.IsShowing());
		Assert.True(MainMenu.instance.IsAnyMenuShowing());
	}

	[Fact]
	public void EachWidgetWritesItsSettingAndFiresItsCallback() {
		SettingsScene.LoadRoom(typeof(AudioMenu));
		ElementCreator creator = ElementCreator.instance;
		// A loose parent for the widgets; pos is passed by reference, so each Create call moves it
		// on for the next element.
		Transform parent = new GameObject("Elements").transform;
		Vector3 pos = Vector3.zero;
		// After ResetMenu the first element created, the toggle, is expected to take default focus
		// and to link down to the slider, which links back up.
		creator.ResetMenu();
		bool toggled = true, pressed = false;
		int chosen = -1;
		float slid = -1f;
		string slotPressed = null, slotDeleted = null, keyPressed = null;
		OptionsToggle toggle = creator.CreateToggle("Subtitles", parent, ref pos, "pollen_subtitles", true, v => toggled = v);
		// A default of 50 in the range 0 to 100 with the suffix "%" reads "50%".
		OptionsSlider slider = creator.CreateSlider("Headbob", parent, ref pos, "pollen_headbobamount", 50, 0, 100, "%", v => slid = v);
		// Default index 1 of Low and High shows High.
		OptionsMultiOption multi = creator.CreateMultiOption("Quality", parent, ref pos, "pollen_texquality", 1, new[] { "Low", "High" }, v => chosen = v);
		OptionsButton button = creator.CreateButton("Apply", parent, ref pos, () => pressed = true);
		OptionsInput input = creator.CreateInputBox("Jump", parent, ref pos, "Space", "None", t => keyPressed = "primary", t => keyPressed = "secondary");
		SaveSlot slot = creator.CreateSaveSlot("New Game", parent, ref pos, t => slotPressed = t.text, t => slotDeleted = t.text);

		// Built from the settings' defaults, linked top to bottom.
		Assert.True(toggle.isOn);
		Assert.Equal("50%", slider.valueText.text);
		Assert.Equal("High", multi.optionText.text);
		Assert.True(toggle.GetComponent<PlayerInteraction>().native.isDefaultFocus);
		Assert.Equal(slider.slider, toggle.GetComponent<PlayerInteraction>().native.naviNextDown);
		Assert.Equal(toggle.GetComponent<PlayerInteraction>(), slider.slider.native.naviNextUp);

		SettingsScene.Press(toggle);
		// The press flips the toggle from its default true, fires the callback with false and
		// hides the On child.
		Assert.False(toggled);
		Assert.False(toggle.toggleOn.activeSelf);
		SettingsScene.Slide(slider, 0.8f);
		// The callback gets the knob's 0.8 itself, while the text and the cfg use the range: 0.8
		// of 0 to 100 shows "80%" and saves 80.
		Assert.Equal(0.8f, slid, 3);
		Assert.Equal("80%", slider.valueText.text);
		SettingsScene.Press(multi, "Right Arrow");
		// Right at the last option still fires with index 1 and leaves the right arrow
		// unselectable; left then goes to 0, Low, and the left arrow becomes unselectable.
		Assert.Equal(1, chosen);
		Assert.False(multi.rightArrow.GetComponent<PlayerInteraction>().selectable);
		SettingsScene.Press(multi, "Left Arrow");
		Assert.Equal(0, chosen);
		Assert.Equal("Low", multi.optionText.text);
		Assert.False(multi.leftArrow.GetComponent<PlayerInteraction>().selectable);
		SettingsScene.Press(button);
		Assert.True(pressed);
		// The primary key reads back as the one given at creation.
		Assert.Equal("Space", input.GetPrimaryKey());
		SettingsScene.Press(input, "SecondaryInput");
		Assert.Equal("secondary", keyPressed);
		// Both slot callbacks receive the slot's label, so both read New Game.
		SettingsScene.Press(slot, "SaveButton");
		SettingsScene.Press(slot, "DeleteButton");
		Assert.Equal("New Game", slotPressed);
		Assert.Equal("New Game", slotDeleted);

		string cfg = SettingsScene.Cfg(GameFolder);
		Assert.Contains("pollen_subtitles=0", cfg);
		Assert.Contains("pollen_headbobamount=80", cfg);
		Assert.Contains("pollen_texquality=0", cfg);

		// A question's Yes and No run their answers and close the dialog.
		string answer = null;
		ConfirmationDialog dialog = ConfirmationDialog.instance;
		dialog.ShowQuestion("Sure?", () => answer = "yes", () => answer = "no");
		Assert.True(ConfirmationDialog.isConfirmDialogShown);
		// Only No is pressed, so only its answer runs before the dialog closes.
		dialog.noButton.GetComponent<PlayerInteraction>().Action();
		Assert.Equal("no", answer);
		Assert.False(dialog.container.activeSelf);
		Assert.False(ConfirmationDialog.isConfirmDialogShown);
	}

	[Fact]
	public void AudioOptionsDriveTheMasterVolumeMusicAndSpatializer() {
		File.WriteAllText(CfgPath, "pollen_p_debug_options=1\npollen_p_debug_keys=1\n");
		Scenes.RegisterPrefabs();
		// A scene with only the managers, to read the volume before any of it is saved.
		Host.RegisterScene("Lab", () => {
			Scenes.BuildManagerLoader();
			Scenes.BuildSceneInitializer();
		});
		SceneManager.LoadScene("Lab");
		Host.Step(0.1f);
		// No volume saved yet: the scene starts at full volume.
		Assert.Equal(1f, Sound.GetMasterVolume());
		// The mixer reads 0 at full volume.
		Assert.Equal(0f, SettingsScene.MasterMixerVolume());

		SettingsScene.LoadRoom(typeof(AudioMenu));
		SettingsScene.OpenOptions();
		OptionsToggle mute = SettingsScene.Element<OptionsToggle>(AudioMenu.instance, "Mute");
		SettingsScene.Press(mute);
		Assert.True(Sound.IsMuted());
		// Muting drives the mixer to -80; unmuting clears the mute flag again.
		Assert.Equal(-80f, SettingsScene.MasterMixerVolume());
		SettingsScene.Press(mute);
		Assert.False(Sound.IsMuted());

		SettingsScene.Slide(SettingsScene.Element<OptionsSlider>(AudioMenu.instance, "General Volume"), 0.5f);
		Assert.Equal(0.5f, Sound.GetMasterVolume());
		// General Volume at 0.5 sets the master volume to 0.5 and the mixer to -10, and is saved
		// as 50.
		Assert.Equal(-10f, SettingsScene.MasterMixerVolume(), 3);
		SettingsScene.Slide(SettingsScene.Element<OptionsSlider>(AudioMenu.instance, "Music Volume"), 0.25f);
		// Music Volume at 0.25 is saved as 25.
		Assert.Equal(0.25f, AudioConfig.instance.musicVolume);
		string cfg = SettingsScene.Cfg(GameFolder);
		Assert.Contains("pollen_mute=0", cfg);
		Assert.Contains("pollen_general_volume=50", cfg);
		Assert.Contains("pollen_music_volume=25", cfg);

		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(AudioMenu.instance, "Debug: video capture mode"));
		Assert.Equal(VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE, VideoCaptureMode.currentMode);

		// Right Shift + O switches the spatializer off and on.
		Host.SetKey(KeyCode.RightShift, true);
		SettingsScene.Tap(KeyCode.O);
		Assert.False(AudioConfig.instance.SpatializerOn());
		Assert.True(Logged("Audio spatializer: OFF"));
		SettingsScene.Tap(KeyCode.O);
		Assert.True(AudioConfig.instance.SpatializerOn());
	}

	[Fact]
	public void DisplayOptionsApplyThroughScreenAndQualitySettings() {
		SettingsScene.LoadRoom(typeof(DisplayMenu));
		// Nothing saved: the current resolution is kept and saved.
		Assert.Contains("pollen_resolution_width=1920", SettingsScene.Cfg(GameFolder));
		// With nothing saved, loading the room already stored the current 1920 width.
		SettingsScene.OpenOptions();
		DisplayMenu menu = DisplayMenu.instance;
		OptionsMultiOption resolution = SettingsScene.Element<OptionsMultiOption>(menu, "Resolution");
		Assert.Equal("1920x1080 @60", resolution.optionText.text);
		// One step left from 1920x1080 picks 1600x900, which the screen takes only once Apply
		// Resolution is pressed.
		SettingsScene.Press(resolution, "Left Arrow");
		SettingsScene.Press(SettingsScene.Element<OptionsButton>(menu, "Apply Resolution"));
		Assert.Equal(1600, Screen.width);
		Assert.Equal(900, Screen.height);

		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(menu, "Fullscreen"));
		Assert.False(Screen.fullScreen);
		OptionsMultiOption fps = SettingsScene.Element<OptionsMultiOption>(menu, "Target FPS");
		// With vertical sync on, both FPS arrows are unselectable; once it is turned off, one step
		// left sets 144 frames per second, saved as pollen_targetfps=2.
		Assert.False(fps.rightArrow.GetComponent<PlayerInteraction>().selectable || fps.leftArrow.GetComponent<PlayerInteraction>().selectable);
		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(menu, "Vertical Sync"));
		Assert.Equal(0, QualitySettings.vSyncCount);
		SettingsScene.Press(fps, "Left Arrow");
		Assert.Equal(144, Application.targetFrameRate);

		SettingsScene.Slide(SettingsScene.Element<OptionsSlider>(menu, "Field of View"), 0.5f);
		// The Field of View slider at 0.5 gives 90 degrees on the screen camera, saved as
		// pollen_fov=90.
		Assert.Equal(90f, Player.instance.screenCamera.GetComponent<Camera>().fieldOfView);
		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(menu, "Color Correction"));
		Assert.False(Player.instance.screenCamera.GetComponent<ColorCorrection>().doColorCorrection);

		string cfg = SettingsScene.Cfg(GameFolder);
		foreach (string line in new[] { "pollen_resolution_width=1600", "pollen_resolution_height=900", "pollen_fullscreen=0", "pollen_vsync=0", "pollen_targetfps=2", "pollen_fov=90", "pollen_color_correction=0" })
			Assert.Contains(line, cfg);
	}

	[Fact]
	public void GraphicsPresetSetsEverySettingAndTheCameraEffects() {
		// Written before the room loads; the test then finds and presses the Screen Space
		// Reflections toggle.
		File.WriteAllText(CfgPath, "pollen_p_show_ssrr=1\n");
		SettingsScene.LoadRoom(typeof(OptionsMenu));
		TabsMenu tabs = SettingsScene.OpenOptions();
		OptionsMenu menu = OptionsMenu.instance;
		OptionsToggle ssr = SettingsScene.Element<OptionsToggle>(menu, "Screen Space Reflections");
		SettingsScene.Press(ssr);
		Camera cam = Player.instance.screenCamera.GetComponent<Camera>();
		Assert.True(cam.GetComponent<UnityStandardAssets.CinematicEffects.ScreenSpaceReflection>().enabled);

		// Preset "Ultra", used through the question it asks.
		OptionsMultiOption preset = SettingsScene.Element<OptionsMultiOption>(menu, "Preset");
		// Two steps right land on Ultra, saved as pollen_graphicspreset=3.
		SettingsScene.Press(preset, "Right Arrow");
		SettingsScene.Press(preset, "Right Arrow");
		SettingsScene.Press(SettingsScene.Element<OptionsButton>(menu, "Use preset"));
		// While the question is asked the tabs are hidden; Yes applies the preset and shows them
		// again.
		Assert.False(tabs.IsShowing());
		Assert.Equal("Use the Ultra preset?", ConfirmationDialog.instance.informationBox.text);
		ConfirmationDialog.instance.yesButton.GetComponent<PlayerInteraction>().Action();
		Assert.True(tabs.IsShowing());
		Assert.True(Logged("Using graphics preset: Ultra"));

		Assert.Equal(0, QualitySettings.masterTextureLimit);
		Assert.Equal(100f, QualitySettings.shadowDistance);
		Assert.Equal(2, LightShafts.quality);
		Assert.True(Shader.IsKeywordEnabled("_POM_PARALLAX"));
		Assert.True(cam.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled);
		Assert.True(cam.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().temporal.enabled);
		Assert.False(cam.GetComponent<AntialiasingAsPostEffect>().enabled);
		// The preset turns off the reflections enabled above, matching pollen_ssrr=0.
		Assert.False(cam.GetComponent<UnityStandardAssets.CinematicEffects.ScreenSpaceReflection>().enabled);
		Assert.True(cam.GetComponent<Wilberforce.VAOEffect>().enabled);
		Assert.False(cam.GetComponent<SSAOPro>().enabled);
		Assert.True(CustomLightRenderer.instance.enabled);
		Assert.Equal(Fluidity.Controller.QualitySettings.High, Fluidity.Controller.GlobalRenderQuality);
		string cfg = SettingsScene.Cfg(GameFolder);
		foreach (string line in new[] { "pollen_graphicspreset=3", "pollen_texquality=2", "pollen_terrainquality=2", "pollen_texani=1", "pollen_pom=1", "pollen_antialias=3", "pollen_ssrr=0", "pollen_ao=2", "pollen_rtshadows=1", "pollen_lightshafts=2", "pollen_fluidquality=2", "pollen_tube_lights=1" })
			Assert.Contains(line, cfg);

		// Fluid quality, the last element, set to High: its right arrow takes no focus, so down from Area Lights keeps the focus there.
		PlayerInteraction areaLights = SettingsScene.Element<OptionsToggle>(menu, "Area Lights").GetComponent<PlayerInteraction>();
		MenuNavigation.keyFocus = areaLights;
		SettingsScene.Tap(KeyCode.DownArrow);
		Assert.Equal(areaLights, MenuNavigation.keyFocus);

		// The VR preset, as the player asks for it in VR.
		menu.UpdatePreset(4);
		// Preset 4 brings the shadow distance to 0, turns off the light renderer and the VAO
		// effect, and saves tube lights as 0.
		Assert.Equal(0f, QualitySettings.shadowDistance);
		Assert.False(CustomLightRenderer.instance.enabled);
		Assert.False(cam.GetComponent<Wilberforce.VAOEffect>().enabled);
		Assert.Contains("pollen_tube_lights=0", SettingsScene.Cfg(GameFolder));
	}

	[Fact]
	public void GameplayOptionsSetLanguageSubtitlesAndTheRest() {
		File.WriteAllText(CfgPath, "pollen_p_debug_options=1\n");
		SettingsScene.LoadRoom(typeof(GameplayMenu));
		SettingsScene.OpenOptions();
		GameplayMenu menu = GameplayMenu.instance;
		OptionsMultiOption language = SettingsScene.Element<OptionsMultiOption>(menu, "Language");
		SettingsScene.Press(language, "Right Arrow");
		SettingsScene.Press(language, "Right Arrow");
		// Two steps right choose Russian, saved as pollen_language=2, and the labels are localized
		// again.
		Assert.Equal("Russian", LocalizationManager.CurrentLanguage);
		Assert.True(Logged("Localize to Russian"));
		// Element still finds Subtitles through its Localize term, although its text is now
		// translated.
		Assert.Equal("Субтитры", SettingsScene.Element<OptionsToggle>(menu, "Subtitles").label.text);

		// Each toggle is pressed once, flipping it from its starting state; the expected states
		// and cfg lines below show which ones started on.
		foreach (string label in new[] { "Subtitles", "Aim Assist", "Gamepad Vibration", "Crouch is toggle", "Show Tutorial", "Show Hint highlights", "Use Tobii Eye Selecting", "Collect Gameplay Data", "Debug: Show Input.string", "Debug: Show Exceptions" })
			SettingsScene.Press(SettingsScene.Element<OptionsToggle>(menu, label));
		SettingsScene.Slide(SettingsScene.Element<OptionsSlider>(menu, "Headbob"), 0.3f);
		Assert.False(Subtitles.displaySubtitles);
		Assert.False(Crosshair.aimAssist);
		Assert.False(GameplayMenu.tutorialOn);
		Assert.False(GameplayMenu.hintsOn);
		Assert.True(GameplayMenu.useEyeSelect);
		Assert.False(LogNotifier.ignoreMessages);
		// Headbob at 0.3 sets the maximum head bob to 0.3 and is saved as 30.
		Assert.Equal(0.3f, FirstPersonHeadBob.maxTotalHeadBobAmount, 3);
		string cfg = SettingsScene.Cfg(GameFolder);
		foreach (string line in new[] { "pollen_language=2", "pollen_subtitles=0", "pollen_aim_assist=0", "pollen_gamepadvibration=0", "pollen_crouch_toggle=0", "pollen_tutorials=0", "pollen_hints=0", "pollen_gameplaydata=1", "pollen_headbobamount=30", "pollen_tobiiselect=1", "pollen_debug_inputstring=1", "pollen_debug_showexception=1" })
			Assert.Contains(line, cfg);
	}

	[Fact]
	public void DebugOptionsInMainFindTheKeyDisplayTheLogNotifierAndTheBuses() {
		// Both debug options are already stored when Main loads.
		File.WriteAllText(CfgPath, "pollen_p_debug_options=1\npollen_debug_inputstring=1\npollen_debug_showexception=1\n");
		LoadMain();
		Assert.False(LogNotifier.ignoreMessages);
		Assert.NotNull(ShowPressedKeys.instance.GetComponent<LogNotifier>());
		// The Music bus is expected at full volume.
		Assert.Equal(1f, Sound.GetBusVolume("Music"));
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void InputOptionsInvertSensitivityAndRebindWithTheDuplicateCheck() {
		SettingsScene.LoadRoom(typeof(InputMenu));
		TabsMenu tabs = SettingsScene.OpenOptions();
		InputMenu menu = InputMenu.instance;
		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(menu, "Invert Y"));
		// Invert Y makes the mouse Y multiplier negative.
		Assert.True(Player.instance.mouseYmultiplier < 0);
		SettingsScene.Slide(SettingsScene.Element<OptionsSlider>(menu, "Mouse Sensitivity"), 1f);
		// Sensitivity at the slider's end gives 2 for X and -2 for Y, keeping the inversion, and
		// is saved as 100.
		Assert.Equal(2f, Player.instance.mouseXmultiplier);
		Assert.Equal(-2f, Player.instance.mouseYmultiplier);

		// Interact's primary key becomes K through cInput's scanning.
		OptionsInput interact = SettingsScene.Element<OptionsInput>(menu, "Interact");
		SettingsScene.Press(interact, "PrimaryInput");
		// One frame after the press, scanning is on and the label asks for a key.
		Host.Step(0.1f);
		Assert.True(cInput.scanning);
		Assert.Equal("Press a key", interact.primaryKeyLabel.text);
		SettingsScene.Tap(KeyCode.K);
		Assert.False(cInput.scanning);
		// Index 1 is the primary binding, now K.
		Assert.Equal("K", cInput.GetText("KBM Interact", 1));
		Assert.Equal("K", interact.primaryKeyLabel.text);
		Assert.False(ConfirmationDialog.isConfirmDialogShown);

		// Jump on F, Flashlight's key: the player is told.
		SettingsScene.Press(SettingsScene.Element<OptionsInput>(menu, "Jump"), "PrimaryInput");
		Host.Step(0.1f);
		SettingsScene.Tap(KeyCode.F);
		// F is kept for Jump, and the dialog names Flashlight as the action already on F.
		Assert.Equal("F", cInput.GetText("KBM Jump", 1));
		Assert.True(ConfirmationDialog.isConfirmDialogShown);
		Assert.Equal("This key is already in use: Flashlight", ConfirmationDialog.instance.informationBox.text);
		// The tabs stay hidden until Ok is pressed.
		Assert.False(tabs.IsShowing());
		ConfirmationDialog.instance.okButton.GetComponent<PlayerInteraction>().Action();
		Assert.True(tabs.IsShowing());
		Assert.Contains("pollen_inverty=1", SettingsScene.Cfg(GameFolder));
		Assert.Contains("pollen_mousesensitivity=100", SettingsScene.Cfg(GameFolder));
	}

	[Fact]
	public void GamepadInvertYInvertsTheStickVertical() {
		// The hook sets isKBM before the menu wakes, so the menu builds its gamepad options.
		SettingsScene.setupMenu = c => ((InputMenu)c).isKBM = false;
		SettingsScene.LoadRoom(typeof(InputMenu));
		SettingsScene.OpenOptions();
		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(InputMenu.instance, "Invert Y"));
		Assert.True(Player.instance.gamepadYmultiplier < 0);
		// Invert Y leaves the gamepad X multiplier positive until Invert X is pressed.
		Assert.True(Player.instance.gamepadXmultiplier > 0);
		SettingsScene.Press(SettingsScene.Element<OptionsToggle>(InputMenu.instance, "Invert X"));
		Assert.True(Player.instance.gamepadXmultiplier < 0);
		Assert.Contains("pollen_inverty_gamepad=1", SettingsScene.Cfg(GameFolder));
	}
}
