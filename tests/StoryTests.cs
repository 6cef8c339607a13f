// Tests of the story: its sequences, scene changes, the finale and credits, achievements, statistics, tutorials, developer tools, the Oculus entitlement check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// A story scene as its file holds it: the start's managers (MasterAudio among them), player (with its breathing sound)
// and menus, the helmet, the voice-over manager.
static class StoryScene {
	// Registers the scene `name` (player on a floor, menus, helmet, voice-overs, then `build`) and the start's scenes; loads it and runs two frames.
	public static Player Load(string name, Action build = null) {
		// Registering the start's scenes first lets the later loads of Main, SceneChangeText,
		// Slitscan and the others resolve by name from whatever scene the test begins in.
		Scenes.RegisterAll();
		// The builder is stored and only runs when the scene loads. Any object that `build` looks
		// up, such as the MainMenu in the end-demo test, therefore already exists by then.
		Host.RegisterScene(name, () => {
			Scenes.BuildGameScene(Vector3.zero);
			// The floor spans y from -0.1 to 0 (centre -0.05, height 0.1), so its top sits at the
			// spawn height of the origin, and 40 × 40 keeps the player on it during the tests'
			// teleports near the origin.
			Scenes.Add<BoxCollider>(Scenes.Go("Floor"), b => { b.center = new Vector3(0, -0.05f, 0); b.size = new Vector3(40, 0.1f, 40); });
			// Runs last, so caller code can find and extend the objects the game scene just built.
			build?.Invoke();
		});
		SceneManager.LoadScene(name);
		// The player is read only after these frames, once the loaded scene's objects have had
		// frames to run.
		Host.RunFrames(2);
		return Player.instance;
	}

	/// <summary>
	/// Checks `done` before every step, so a condition that already holds costs no time. It never
	/// asserts, and callers check the condition again afterwards. With seconds 20 and dt 0.1 it
	/// stops after at most about 200 steps.
	/// </summary>
	public static void RunUntil(Func<bool> done, float seconds, float dt = 0.1f) {
		for (float t = 0; t < seconds && !done(); t += dt) Host.Step(dt);
	}
}

public class StoryTests : GameTest {
	[Fact]
	public void LandingPodShakesTypesTheMonitorAndLandsInMain() {
		Scenes.RegisterAll();
		SceneManager.LoadScene("LandingPod");
		Host.RunFrames(2);
		Player player = Player.instance;
		GameObject model = GameObject.Find("Pod");
		TextMesh screen = model.GetComponentInChildren<TextMesh>();
		// While the pod sequence runs, the player can neither walk nor fall: the character
		// controller is off and the capsule is frozen.
		Assert.False(player.GetComponent<FirstPersonCharacter>().enabled);
		Assert.True(player.GetComponent<PlayerCapsule>().freeze);
		Host.RunSeconds(1f, 0.1f);
		// One second in, the pod model has left its rest position, which is the shake.
		Assert.NotEqual(Vector3.zero, model.transform.localPosition);
		// The smaller 0.05 s step gives the monitor's typing finer frames to advance through.
		Host.RunSeconds(4f, 0.05f);
		Assert.StartsWith("Incoming message", screen.text);
		// Typed out, the monitor gives way to the voice-over, with its subtitle.
		StoryScene.RunUntil(() => Playing("vo_landingpod"), 20f);
		Text subtitle = player.GetCurrentSubtitles().GetComponentInChildren<Text>();
		Assert.Equal("Landing pod transmission.", subtitle.text);
		Assert.True(subtitle.enabled);
		// The log line shows the change to Main has been requested. The active scene is checked
		// separately below, because the text scene comes first.
		StoryScene.RunUntil(() => Logged("Loading scene Main"), 60f);
		Assert.True(Logged("Loading scene Main"));
		// In between, the scene change text reads the comm station's line.
		StoryScene.RunUntil(() => SceneManager.GetActiveScene().name == "SceneChangeText", 10f);
		// Three more seconds let the comm station line type far enough to be matched.
		Host.RunSeconds(3f, 0.1f);
		Assert.StartsWith("Comm station", Object.FindObjectOfType<SceneChangeTextInitializer>().text.text);
		StoryScene.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 20f);
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void SceneLoaderFadesOutShowsTheTextSceneLoadsTheTargetAndFadesIn() {
		// Set before the load so the scenes start as a new game.
		SaveManager.isNewGame = true;
		StoryScene.Load("Base");
		// The 0.5 s check below expects the desaturation at about half. That fits a fade over the
		// 1 s argument: 0.5 / 1 = 0.5, inside the 0.4–0.6 window.
		SceneLoader.LoadScene("Main", 1f, "comm_station_screen", 3f);
		Host.RunSeconds(0.5f);
		Assert.InRange(Shader.GetGlobalFloat("_Desaturate"), 0.4f, 0.6f);
		// Steps at 60 per second so the switch to the text scene is caught within a 2 s budget.
		StoryScene.RunUntil(() => SceneManager.GetActiveScene().name == "SceneChangeText", 2f, 1f / 60f);
		Assert.Equal("SceneChangeText", SceneManager.GetActiveScene().name);
		Host.RunSeconds(1f);
		var text = Object.FindObjectOfType<SceneChangeTextInitializer>();
		Assert.StartsWith("Com", text.text.text);
		// The untyped part of the line is still present but wrapped in a fully transparent colour
		// tag, so it is invisible while the text keeps its final length.
		Assert.Contains("<color=#00000000>", text.text.text);
		Assert.Equal("Loading...", text.loadingText.text);
		Assert.Equal(0f, text.loadingBar.fillAmount);
		Host.RunSeconds(1.6f);
		Assert.StartsWith("Comm station", text.text.text);
		// After 1.6 s more, the whole line is visible and only the trailing underscore is left
		// inside the transparent tag.
		Assert.EndsWith("_</color>", text.text.text);
		float filled = 0f;
		// 600 frames at 1/60 s give at most 10 s. The highest fill is kept because the text scene,
		// and with it the bar, goes away when Main loads; Unity's overloaded null check on `text`
		// then stops the reads.
		for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "Main"; i++) {
			if (text != null) filled = Mathf.Max(filled, text.loadingBar.fillAmount);
			Host.Step(1f / 60f);
		}
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		Assert.True(filled > 0.5f, "bar " + filled);
		// On arrival in Main the screen is still almost fully desaturated. The 6 s that follow
		// fade it back to 0.
		Assert.InRange(Shader.GetGlobalFloat("_Desaturate"), 0.9f, 1f);
		Host.RunSeconds(6f, 0.1f);
		Assert.Equal(0f, Shader.GetGlobalFloat("_Desaturate"));
		// Automatic health effects are on again once the fade-in has finished.
		Assert.True(Player.instance.cameraEffects.enableAutomaticHealthEffects);
	}

	[Fact]
	public void AchievementsUnlockOnlyWithTheSteamClient() {
		// Index 1 holds null, so unlocking it exercises the error path rather than an unlock.
		var store = Scenes.Add<StoreIntegration>(Scenes.Go("StoreIntegration"), s => s.achievements = new[] { "BREAKONTHROUGH", null });
		Scenes.Add<SteamProto>(Scenes.Go("SteamProto"));
		var manager = AchievementSystem.Managers.AchievementManager.GetInstance();
		bool failed = false, succeeded = false;
		manager.OnInitFail += () => failed = true;
		manager.OnInitSuccess += () => succeeded = true;
		// This first Initialize runs without the client flag set, so initialisation fails, yet
		// unlocking still logs and the game does not quit.
		manager.Initialize();
		store.UnlockAchievement(0);
		Host.RunFrames(2);
		Assert.True(failed);
		Assert.True(Logged("SteamAPI_Init() failed"));
		Assert.True(Logged("Achievement BREAKONTHROUGH unlocked!"));
		Assert.False(Steamworks.SteamUserStats.GetAchievement("BREAKONTHROUGH", out bool unlocked));
		Assert.False(Host.QuitRequested);
		store.UnlockAchievement(1);
		Assert.True(Logged("Can't unlock achievement at index 1"));

		// Unity's Destroy takes effect at the end of the frame, hence the frame run before the
		// manager is initialised again.
		Object.Destroy(GameObject.Find("SteamManager"));
		Host.RunFrames(1);
		// The flag is static, so the finally block puts it back even when an assertion throws,
		// keeping later tests free of it.
		Steamworks.SteamAPI.standInClientRunning = true;
		try {
			manager.Initialize();
			Host.RunFrames(2);
			Assert.True(succeeded);
			// With the client running, the manager reports 28 achievements.
			Assert.Equal(28, manager.GetAchievements().Length);
			store.UnlockAchievement(0);
			Host.RunFrames(2);
			Assert.True(Steamworks.SteamUserStats.GetAchievement("BREAKONTHROUGH", out unlocked) && unlocked);
			// A second unlock of the same achievement is refused with a log line and not set
			// again.
			store.UnlockAchievement(0);
			Assert.True(Logged("User has already unlocked Steam achi BREAKONTHROUGH"));
			// SteamProto sets the achievement once the client's stats arrive (without the client it did nothing).
			Assert.False(Logged("About to add achievement."));
			// Clearing the achievement and adding a fresh SteamProto shows it sets the achievement
			// itself once the client is running.
			Steamworks.SteamUserStats.ClearAchievement("BREAKONTHROUGH");
			Scenes.Add<SteamProto>(Scenes.Go("SteamProto"));
			Host.RunFrames(3);
			Assert.True(Logged("About to add achievement."));
			Assert.True(Steamworks.SteamUserStats.GetAchievement("BREAKONTHROUGH", out unlocked) && unlocked);
		} finally {
			Steamworks.SteamAPI.standInClientRunning = false;
		}
	}

	[Fact]
	public void SteamStartsTheAchievementManagerAndTheDebugKeyClearsTheAchievements() {
		// The config file must be written before Boot loads, so the debug-keys setting is in place
		// when the scenes start.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_p_debug_keys=1\n");
		Steamworks.SteamAPI.standInClientRunning = true;
		Scenes.RegisterAll();
		// Boot is loaded before Main so that the achievement manager is started by the start
		// sequence, not by the test.
		SceneManager.LoadScene("Boot");
		Host.RunFrames(2);
		SceneManager.LoadScene("Main");
		Host.RunFrames(2);
		var achievements = AchievementSystem.Managers.AchievementManager.GetInstance().GetAchievements();
		Assert.Equal(28, achievements.Length);
		achievements[0].Unlock();
		Assert.True(Steamworks.SteamUserStats.GetAchievement("BREAKONTHROUGH", out bool unlocked) && unlocked);

		// Right Shift stays held while N is pressed. The combination clears the unlock both in the
		// manager and in the client's stats.
		Host.SetKey(KeyCode.RightShift, true);
		Press(KeyCode.N);
		Assert.False(achievements[0].Unlocked);
		Assert.True(Steamworks.SteamUserStats.GetAchievement("BREAKONTHROUGH", out unlocked) && !unlocked);
	}

	[Fact]
	public void PlayTimeCountsInMainAndAnalyticsSendsOnlyWithGameplayData() {
		StoryScene.Load("Main");
		int start = StatsTracker.totalPlayTime;
		Host.RunSeconds(2f);
		// Two seconds of play add about 2000 to the total, so it counts milliseconds. The ±100
		// window allows for step rounding.
		Assert.InRange(StatsTracker.totalPlayTime - start, 1900, 2100);
		// Without the gameplay-data setting the event is dropped.
		AnalyticsModule.Event("baseExplosion", "playTime", StatsTracker.totalPlayTime);
		Assert.DoesNotContain(Host.AnalyticsEvents, e => e.Key == "baseExplosion");
		Settings.SetBool("pollen_gameplaydata", true);
		AnalyticsModule.Event("baseExplosion", "playTime", StatsTracker.totalPlayTime);
		// `Single` also proves the event was sent exactly once after the setting was turned on.
		var sent = Host.AnalyticsEvents.Single(e => e.Key == "baseExplosion");
		Assert.Equal(StatsTracker.totalPlayTime, sent.Value["playTime"]);
	}

	[Fact]
	public void OculusEntitlementCheckRefusesAndQuits() {
		// The gated component starts disabled and must stay so when the check fails.
		var gated = Scenes.Add<CopyTransform>(Scenes.Go("Gated"), c => c.enabled = false);
		// With an app id set, the entitlement check logs a refusal, asks the host to quit and
		// leaves the listed components off.
		var check = Scenes.Add<OVRAuthCheck>(Scenes.Go("OVRAuthCheck"), c => { c.appId = "1234567890"; c.enableOnSuccess = new MonoBehaviour[] { gated }; });
		Host.RunFrames(2);
		Assert.True(Logged("User BAD"));
		Assert.True(Host.QuitRequested);
		Assert.False(gated.enabled);

		// Without an app id, the check switches itself off within a frame and enables the listed
		// components.
		var open = Scenes.Add<OVRAuthCheck>(Scenes.Go("NoAppId"), c => c.enableOnSuccess = new MonoBehaviour[] { gated });
		Host.RunFrames(1);
		Assert.False(open.enabled);
		Assert.True(gated.enabled);
	}

	[Fact]
	public void TutorialTriggerShowsThePopUpAndTheKeyHidesIt() {
		TutorialTrigger trigger = null;
		Player player = StoryScene.Load("Main", () => {
			trigger = Scenes.Add<TutorialTrigger>(Scenes.Go("UseTutorial"), t => {
				t.onlyOnce = true;
				t.actionButton = "Use";
				// The trigger stores animation types as ints, hence the cast from the enum.
				t.buttonAnims = new[] { (int)TutorialPopUp.ButtonAnimType.USE_OBJECT };
				t.tutorialActionSprite = Scenes.BlankSprite();
			});
			// The collider is added disabled so the player's overlap cannot fire it. The test
			// drives entry and exit itself through Switch.
			Scenes.Add<BoxCollider>(trigger.gameObject, b => { b.isTrigger = true; b.size = Vector3.one * 2; b.enabled = false; });
		});
		Host.RunFrames(2);
		TutorialPopUp popUp = player.GetComponentInChildren<TutorialPopUp>();
		Assert.False(popUp.showing);
		Switch(trigger, true);
		Assert.True(popUp.showing);
		Assert.True(popUp.transform.GetChild(0).gameObject.activeSelf);
		Assert.Equal("Use", popUp.buttonActionName);
		// The keyboard-and-mouse child of the pop-up names the key bound to Use, and R is the key
		// pressed next.
		Assert.Contains("R", popUp.transform.GetChild(0).Find("KBM").GetComponentInChildren<Text>().text, StringComparison.OrdinalIgnoreCase);
		// R is held for one frame and then released, and the following second gives the pop-up
		// time to hide.
		Host.SetKey(KeyCode.R, true);
		Host.RunFrames(1);
		Host.SetKey(KeyCode.R, false);
		Host.RunSeconds(1f);
		Assert.False(popUp.showing);
		// Leaving and entering again shows nothing, because the trigger is set to fire only once.
		Switch(trigger, false);
		Switch(trigger, true);
		Assert.False(popUp.showing);

		var selection = Scenes.Add<SelectionTutorial>(Scenes.Go("SelectionTutorial"), t => {
			t.tutorialSprite = Scenes.Add<SpriteRenderer>(t.gameObject);
			t.steamVRTut = Scenes.BlankSprite();
			t.oculusTut = Scenes.BlankSprite();
			t.hand = player.rightHand.transform;
		});
		// The hand is moved before the frame runs so the tutorial can follow it. In this setup the
		// SteamVR sprite is the one chosen.
		player.rightHand.transform.position = new Vector3(1, 2, 3);
		Host.RunFrames(1);
		selection.UpdateSprite();
		Assert.Equal(new Vector3(1, 2, 3), selection.transform.position);
		Assert.Same(selection.steamVRTut, selection.tutorialSprite.sprite);
	}

	static HUDFPS LoadWithFpsCounter() {
		LoadMain();
		return Object.FindObjectOfType<HUDFPS>();
	}

	/// <summary>
	/// Holds the key for one 1/60 s step and releases it for another, so both the down and the up
	/// are each seen in a frame of their own.
	/// </summary>
	static void Press(KeyCode key) {
		Host.SetKey(key, true);
		Host.Step(1f / 60f);
		Host.SetKey(key, false);
		Host.Step(1f / 60f);
	}

	[Fact]
	public void DebugKeysToggleTheFpsCounterWhenTheSettingIsOn() {
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_p_debug_keys=1\n");
		HUDFPS fps = LoadWithFpsCounter();
		Assert.False(fps.enabled);
		Assert.False(fps.vrFps.activeSelf);
		Press(KeyCode.F5);
		Assert.True(fps.enabled);
		Assert.True(fps.vrFps.activeSelf);
		// After more than a second of counted frames, the counter reads 60.0FPS, matching the
		// simulated frame rate.
		Host.RunSeconds(1.1f);
		Assert.StartsWith("60.0FPS", fps.GetFormattedFPS());
		Press(KeyCode.F5);
		Assert.False(fps.enabled);
		Assert.False(fps.vrFps.activeSelf);
	}

	[Fact]
	public void DebugKeysDoNothingWithoutTheSetting() {
		// Without the config file, F5 neither shows the counter nor turns debug input on.
		HUDFPS fps = LoadWithFpsCounter();
		Press(KeyCode.F5);
		Assert.False(fps.enabled);
		Assert.False(DebugInputManager.debugInputEnabled);
	}

	[Fact]
	public void BaseExplosionShattersTheVisorOutsideTheSafeZoneAndSuffocatesThePlayer() {
		BaseExplosion explosion = null;
		LoadMain(() => {
			explosion = Scenes.Add<BaseExplosion>(Scenes.Go("BaseExplosion"), b => {
				b.particles = Scenes.Add<ParticlePlayground.PlaygroundParticlesC>(Scenes.Go("Particles", b.transform));
				b.windTurbines = new WindTurbine[0];
				b.sandParticles = Scenes.Go("Sand", b.transform);
				b.slowDownWalk = Scenes.Go("SlowDownWalk", b.transform);
				var zone = Scenes.Go("SafeZone");
				// The safe zone is a 10-unit box around x = 100, so the player near the origin is
				// outside it and gets the full effect.
				zone.transform.position = new Vector3(100, 0, 0);
				b.safeZone = Scenes.Add<BoxCollider>(zone, z => z.size = Vector3.one * 10);
			});
		});
		Assert.False(explosion.slowDownWalk.activeSelf);
		// Explode acts at once: the slowed-walk object is active before any frame runs.
		explosion.Explode();
		Assert.True(explosion.HasExploded());
		Assert.True(explosion.slowDownWalk.activeSelf);
		// The explosion sound is playing within 0.7 s, and the sand particles follow after another
		// 15 s.
		Host.RunSeconds(0.7f, 0.1f);
		Assert.True(Playing("rift_explosion_2D_01"));
		Host.RunSeconds(15f, 0.1f);
		Assert.True(explosion.sandParticles.activeSelf);
		// Suffocation starts within 5 s more, and the fluid is found, since no "couldn't find the
		// fluid" line is logged.
		StoryScene.RunUntil(() => Logged("StartSuffocation"), 5f);
		Assert.True(Logged("StartSuffocation"));
		Assert.False(Logged("couldn't find the fluid"));
		// A bump scale of 5 on the visor's material is the shattered look.
		Assert.Equal(5f, VisorShatter.instance.GetComponent<MeshRenderer>().material.GetFloat("_BumpScale"));
		// The fluid fills the helmet (phases of 50 and 40 s), then the health drains until the player dies.
		Assert.Equal("Suffocation Fluid", SuffocationFluidLogic.instance.GetComponent<Fluidity.Volume.FluidVolume>().Simulation.name);
		// The 200 s budget covers the 50 s and 40 s fill phases plus the health drain, at 0.2 s a
		// step: at most 1000 steps.
		StoryScene.RunUntil(() => !Player.instance.IsAlive(), 200f, 0.2f);
		Assert.False(Player.instance.IsAlive());
	}

	[Fact]
	public void EntityFlightCarriesThePlayerSetsTheEndDemoFlagAndLoadsSlitscansCredits() {
		EntityFly fly = null;
		GameObject flower = null;
		StartEntityFly start = null;
		Scenes.RegisterAll();
		Host.RegisterScene("Main", () => {
			Scenes.BuildMain();
			var spline = Scenes.Add<CurvySpline>(Scenes.Go("FlightPath"));
			// Four control points at z = 0, 100, 200, 300 and y = 0, 10, 20, 30 give a path that
			// climbs as it runs forward.
			for (int i = 0; i < 4; i++) Scenes.Add<CurvySplineSegment>(Scenes.Go("CP" + i, spline.transform)).transform.position = new Vector3(0, 10 * i, 100 * i);
			flower = Scenes.Go("Flower");
			var trigger = Scenes.Go("FlyTrigger");
			Scenes.Add<BoxCollider>(trigger, b => b.isTrigger = true);
			Scenes.Add<SplineWalker>(trigger, w => w.Spline = spline);
			fly = Scenes.Add<EntityFly>(trigger, f => { f.flowerExploder = Scenes.Add<MeshExploder>(Scenes.Go("Exploder", flower.transform)); f.initialWaitTime = 1f; f.flightTime = 10f; f.fadeTime = 2f; });
			// The trigger is built inactive. StartFly is what turns it on.
			trigger.SetActive(false);
			start = Scenes.Add<StartEntityFly>(Scenes.Go("StartEntityFly"), s => { s.flyTrigger = trigger; s.flowerRiftEffect = Scenes.Add<RiftItem>(flower); });
		});
		SceneManager.LoadScene("Main");
		Host.RunFrames(2);
		// SendMessage calls StartFly directly, and the trigger object is active right afterwards.
		start.SendMessage("StartFly");
		Assert.True(fly.gameObject.activeSelf);
		Host.RunFrames(2);
		// After the 1 s initial wait the flower's exploder has removed the flower within 4 s.
		Host.RunSeconds(4f, 0.1f);
		Assert.False(flower.activeSelf);
		Host.RunSeconds(4f, 0.1f);
		// Eight seconds in, the player has been carried past z = 50 along the path.
		Assert.True(Player.instance.transform.position.z > 50f, "at " + Player.instance.transform.position);
		// The end-demo flag is not yet written during the flight. It holds 1 only once Slitscan is
		// active.
		Assert.False(MegaPrefs.HasKey(EndDemoButton.END_DEMO_OPTION));
		StoryScene.RunUntil(() => SceneManager.GetActiveScene().name == "Slitscan", 10f);
		Assert.Equal("Slitscan", SceneManager.GetActiveScene().name);
		Assert.Equal(1, MegaPrefs.GetInt(EndDemoButton.END_DEMO_OPTION));
		log.Clear(); // the flower's bare RiftItem throws in Main
		Host.RunSeconds(7f, 0.1f);
		var slitscan = Object.FindObjectOfType<Slitscan>();
		Assert.Equal(slitscan.playerPath, Player.instance.transform.parent);
		// Seven seconds after Slitscan opens, the cutscene has run for more than 4 s, the player
		// is parented to the slitscan's path, and the camera's far plane has been raised to
		// 100000.
		Assert.True(slitscan.cutScene.RunningTime > 4f);
		Assert.Equal(100000f, Player.instance.screenCamera.GetComponent<Camera>().farClipPlane);
		Assert.Contains(Object.FindObjectOfType<Credits>().GetComponentsInChildren<CreditsParticles>(), e => e.m_particleMaterial.GetColor("_Color").a > 0f);
		Assert.False(Logged("Exception"));
		// The landing pod can be switched off by a message to the slitscan object.
		slitscan.SendMessage("DisableLandingPod");
		Assert.False(slitscan.landingPod.activeSelf);
	}

	[Fact]
	public void EntityFlightWithoutAFlowerStillLoadsSlitscan() {
		// The trigger is active and 4 units wide around the origin, so the standing player is
		// inside it from the first frame. No flower exploder or spline is set.
		LoadMain(() => {
			var trigger = Scenes.Go("FlyTrigger");
			Scenes.Add<BoxCollider>(trigger, b => { b.isTrigger = true; b.size = Vector3.one * 4; });
			Scenes.Add<SplineWalker>(trigger);
			Scenes.Add<EntityFly>(trigger, f => { f.initialWaitTime = 1f; f.flightTime = 3f; f.fadeTime = 1f; });
		});
		// The 20 s budget is well above 1 + 3 + 1 = 5 s of wait, flight and fade.
		StoryScene.RunUntil(() => SceneManager.GetActiveScene().name == "Slitscan", 20f);
		Assert.Equal("Slitscan", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void EndDemoButtonShowsOnTheMainMenuOnceTheFlagIsSet() {
		EndDemoButton button = null;
		StoryScene.Load("TheRoom", () => {
			var menu = Object.FindObjectOfType<MainMenu>();
			var container = Scenes.Go("EndDemo", menu.mainMenuContainer.transform);
			// Using the interaction sends "ButtonEndDemo" to the main menu object.
			var interaction = Scenes.Add<PlayerInteraction>(Scenes.Go("EndDemoButton", container.transform), p => { p.native = new PlayerInteraction.Native(); p.callbacks = new[] { menu.gameObject }; p.message = "ButtonEndDemo"; });
			// The first two interactions in the menu container are taken as the play and options
			// buttons, in the order Unity returns them.
			var buttons = menu.mainMenuContainer.GetComponentsInChildren<PlayerInteraction>();
			button = Scenes.Add<EndDemoButton>(Scenes.Go("EndDemoButton"), b => { b.interaction = interaction; b.container = container; b.playButton = buttons[0]; b.optionsButton = buttons[1]; });
		});
		Host.RunFrames(2);
		Assert.Equal(MainMenu.GameState.MainMenu, MainMenu.instance.GetGameState());
		Assert.False(button.container.activeSelf);
		// Disabling and re-enabling the component makes it read the flag again on enable. Once the
		// flag is set, it shows its container.
		MegaPrefs.SetInt(EndDemoButton.END_DEMO_OPTION, 1);
		button.enabled = false;
		button.enabled = true;
		Host.RunFrames(1);
		Assert.True(button.container.activeSelf);
		// The play button's navigation down now leads to the end-demo button.
		Assert.Same(button.interaction, button.playButton.native.naviNextDown);
	}

	[Fact]
	public void CreditsTurnEachCreditIntoParticlesAndFlyThrough() {
		Scenes.RegisterAll();
		SceneManager.LoadScene("Slitscan");
		Host.RunFrames(2);
		Credits credits = Object.FindObjectOfType<Credits>();
		// Loading the final scene by itself marks the end in the stats.
		Assert.True(StatsTracker.theEnd);
		Host.RunSeconds(3f, 0.1f);
		// After 3 s the first credit on display is "DESIGN".
		Assert.Equal("DESIGN", credits.GetComponentInChildren<TypogenicText>().Text);
		Host.RunSeconds(5f, 0.1f);
		var effects = credits.GetComponentsInChildren<CreditsParticles>();
		Assert.Equal(2, effects.Length);
		// The particle positions are worked out on a worker thread: waited for in real time.
		for (int i = 0; i < 500 && !effects.Any(e => e.m_particleMaterial.GetColor("_Color").a > 0f); i++) {
			System.Threading.Thread.Sleep(10);
			Host.Step(0.001f);
		}
		Assert.Contains(effects, e => e.m_particleMaterial.GetColor("_Color").a > 0f);
		Assert.True(Player.instance.transform.position.z > 200f, "at " + Player.instance.transform.position);
		// Each credit has its text, translated from its term.
		var texts = (string[])typeof(Credits).GetField("credits", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(credits);
		Assert.Equal(40, texts.Length);
		Assert.DoesNotContain("", texts);
	}

	[Fact]
	public void LandingPodAnimatorStepsThroughItsStatesAsTheConsoleIsUsed() {
		LandingPodAnimator pod = null;
		StoryScene.Load("LandingPodDemo", () => {
			var go = Scenes.Go("Lander");
			Scenes.Add<Rigidbody>(go, r => r.useGravity = false);
			pod = Scenes.Add<LandingPodAnimator>(go, a => {
				// Six consoles, each firing when an interaction starts. The state machine makes
				// them selectable one stage at a time.
				a.naturalInteractions = new NaturalInteraction[6];
				for (int i = 0; i < 6; i++) a.naturalInteractions[i] = Scenes.Add<NaturalInteraction>(Scenes.Go("Console " + i, go.transform), n => { n.native = new PlayerInteraction.Native(); n.trigger = NaturalInteraction.Trigger.StartInteraction; });
				a.spotLight = Scenes.Add<Light>(Scenes.Go("Spot", go.transform));
				a.sunLight = Scenes.Add<Light>(Scenes.Go("Sun"));
				a.sparkleParticles = Scenes.Add<ParticleSystem>(Scenes.Go("Sparkles", go.transform));
				a.steamParticles = Scenes.Add<ParticleSystem>(Scenes.Go("Steam", go.transform));
				a.heatShield = Scenes.Add<MeshRenderer>(Scenes.Go("HeatShield", go.transform));
				a.musicClip = Scenes.BlankClip("landing", 60f);
			});
		});
		var fsm = pod.GetComponent<StateMachine>();
		// The pod starts in POWER, where only console 0 can be chosen.
		Assert.Equal("POWER", fsm.Current.id);
		Assert.True(pod.naturalInteractions[0].selectable);
		Assert.False(pod.naturalInteractions[1].selectable);
		pod.naturalInteractions[0].StartInteraction();
		Assert.Equal("LIGHTS", fsm.Current.id);
		Host.RunSeconds(2f, 0.1f);
		// Two seconds after the lights come on, the pod is spinning.
		Assert.NotEqual(Vector3.zero, pod.GetComponent<Rigidbody>().angularVelocity);
		Host.RunSeconds(3.5f, 0.1f);
		Assert.True(pod.naturalInteractions[1].selectable);
		pod.naturalInteractions[1].StartInteraction();
		Assert.Equal("MUSIC", fsm.Current.id);
		Host.RunSeconds(5.5f, 0.1f);
		// Console 2 starts the music, and console 3 moves the pod to APPROACH.
		pod.naturalInteractions[2].StartInteraction();
		Assert.True(pod.GetComponent<AudioSource>().isPlaying);
		pod.naturalInteractions[3].StartInteraction();
		Assert.Equal("APPROACH", fsm.Current.id);
		// Eleven seconds of approach bring ENGINEBREAK and make console 5 selectable. Console 4 is
		// not used on this path.
		Host.RunSeconds(11f, 0.1f);
		Assert.True(pod.naturalInteractions[5].selectable);
		Assert.Equal("ENGINEBREAK", fsm.Current.id);
		pod.naturalInteractions[5].StartInteraction();
		Assert.Equal("PARACHUTE", fsm.Current.id);
		Host.RunSeconds(5.5f, 0.1f);
		// 5.5 s after the parachute opens, the sun's intensity is 1 to two decimal places.
		Assert.Equal(1f, pod.sunLight.intensity, 2);
	}

	[Fact]
	public void LandingPodCameraAndCopyTransformFollowThePlayer() {
		SlitscanLandingPodCamera podCamera = null;
		CopyTransform copy = null;
		Player player = StoryScene.Load("Slitscan", () => {
			podCamera = Scenes.Add<SlitscanLandingPodCamera>(Scenes.Go("PodCamera"), c => { c.light1 = Scenes.Add<Light>(Scenes.Go("Light1")); c.lightIntensity = 2f; c.earthTransform = Scenes.Go("Earth").transform; });
			copy = Scenes.Add<CopyTransform>(Scenes.Go("PlayerPath"), c => { c.usePlayerTransform = true; c.copyPosition = true; c.usePositionOffset = true; c.positionOffset = Vector3.up; });
		});
		player.transform.position = new Vector3(3, 0, 4);
		Host.RunFrames(2);
		// The player at (3, 0, 4) plus the upward offset gives (3, 1, 4).
		Assert.Equal(new Vector3(3, 1, 4), copy.transform.position);
		// With lightIntensity set to 2, the light ends up at 3 after two frames.
		Assert.Equal(3f, podCamera.light1.intensity);
		// The body rotator ignores input only while the pod camera is enabled. Disabling it gives
		// input back.
		Assert.True(player.bodyRotator.ignoreInput);
		podCamera.enabled = false;
		Assert.False(player.bodyRotator.ignoreInput);
	}

	[Fact]
	public void DeveloperToolsSlowTheFramesAndShowExceptionsAndKeys() {
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_p_debug_keys=1\n");
		FrameRateSlower slower = null;
		StoryScene.Load("Main", () => {
			slower = Scenes.Add<FrameRateSlower>(Scenes.Go("FrameRateSlower"));
			Scenes.Add<DebugTools>(Scenes.Go("DebugTools"), d => d.framerateLimit = DebugTools.FramerateLimiter.Fps5);
		});
		// DebugTools limits the frame rate only in the editor; RightCtrl+O slows each frame by 50 ms, RightCtrl+I back to normal.
		var clock = System.Diagnostics.Stopwatch.StartNew();
		Host.RunFrames(5);
		// A 5 fps cap would mean 200 ms a frame, so 1000 ms for 5 frames. Staying under 900 ms
		// shows no cap is applied here.
		Assert.True(clock.ElapsedMilliseconds < 900, clock.ElapsedMilliseconds + " ms");
		Host.SetKey(KeyCode.RightControl, true);
		Press(KeyCode.O);
		Assert.Equal(FrameRateSlower.Rate.BAD, slower.rate);
		clock.Restart();
		Host.RunFrames(5);
		// At 50 ms added per frame, 5 frames take at least 5 × 50 = 250 ms.
		Assert.True(clock.ElapsedMilliseconds >= 250, clock.ElapsedMilliseconds + " ms");
		// The second press finds the rate already normal and logs nothing. The log below holds
		// exactly two lines, in order.
		Press(KeyCode.I);
		Press(KeyCode.I);
		Host.SetKey(KeyCode.RightControl, false);
		Assert.Equal(FrameRateSlower.Rate.NORMAL, slower.rate);
		Assert.Equal(new[] { "Frame rate is now: BAD", "Frame rate is now: NORMAL" }, log.Where(l => l.StartsWith("Frame rate")));

		// ShowPressedKeys lists the keys pressed in each GUI pass; its LogNotifier shows exceptions once the options stop ignoring them.
		ShowPressedKeys keys = ShowPressedKeys.instance;
		// K is held across one step and one direct GUI pass, which is when the pressed keys are
		// gathered.
		keys.SetOn(true);
		Host.SetKey(KeyCode.K, true);
		Host.Step(1f / 60f);
		keys.SendMessage("OnGUI");
		Host.SetKey(KeyCode.K, false);
		Assert.Equal("K", ((List<string>)Private(keys, "lastKeys")).Last());
		LogNotifier notifier = keys.GetComponent<LogNotifier>();
		Debug.LogException(new InvalidOperationException("Boom"));
		Host.RunFrames(2);
		// Messages are ignored by default, so the first exception shows nothing.
		Assert.False((bool)Private(notifier, "showMessage"));
		LogNotifier.ignoreMessages = false;
		// After the switch, an error alone is not shown, but the exception that follows is.
		Debug.LogError("Not shown");
		Debug.LogException(new InvalidOperationException("Boom"));
		Host.RunFrames(2);
		Assert.True((bool)Private(notifier, "showMessage"));
		Assert.Contains("Boom", ((LogNotifier.Message)Private(notifier, "activeMessage")).message);
		// The message hides again within 5.5 s.
		Host.RunSeconds(5.5f, 0.1f);
		Assert.False((bool)Private(notifier, "showMessage"));
	}

	/// <summary>
	/// Reads a non-public instance field by reflection. A wrong field name leaves GetField
	/// returning null, and GetValue then throws.
	/// </summary>
	static object Private(object target, string field) => target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);

	[Fact]
	public void DemoEndShowsTheGameThenTheStudioLogoAndTheStoryEffectsFollowTheirEvents() {
		GameObject gameLogo = null, mfLogo = null, baseObject = null;
		SlitscanEffectAnimator slitscan = null;
		LandingPodTest podTest = null;
		StoryScene.Load("Main", () => {
			// Each logo gets a Standard material of its own, giving the sequence a colour whose
			// alpha it can fade.
			GameObject Logo(string name) => Scenes.Add<MeshRenderer>(Scenes.Go(name), r => r.material = new Material(Shader.Find("Standard"))).gameObject;
			gameLogo = Logo("GameLogo");
			mfLogo = Logo("MFLogo");
			baseObject = Scenes.Go("Base");
			Scenes.Add<DemoEndSequence>(Scenes.Go("DemoEndSequence"), d => { d.gameLogo = gameLogo; d.mfLogo = mfLogo; d.disableGameObjects = new[] { baseObject }; });
			slitscan = Scenes.Add<SlitscanEffectAnimator>(Logo("SlitscanEffect"), a => a.textureList = new[] { new Texture2D(1, 1) { name = "a" }, new Texture2D(1, 1) { name = "b" } });
			podTest = Scenes.Add<LandingPodTest>(Scenes.Go("LandingPodTest"), t => { t.oldModel = Scenes.Go("OldPod"); t.newModel = Scenes.Go("NewPod"); });
		});
		Assert.False(gameLogo.activeSelf || mfLogo.activeSelf);
		GameObject.Find("DemoEndSequence").SendMessage("StartSequence");
		// 2.5 s in, the game logo is half faded in, the listed objects are hidden, and every
		// camera renders only the Solo Render layer.
		Host.RunSeconds(2.5f, 0.1f);
		Assert.True(gameLogo.activeSelf);
		Assert.False(baseObject.activeSelf);
		Assert.All(Object.FindObjectsOfType<Camera>(), c => Assert.Equal(1 << LayerMask.NameToLayer("Solo Render"), c.cullingMask));
		Assert.InRange(gameLogo.GetComponent<Renderer>().material.color.a, 0.4f, 0.6f);
		// By 12 s the game logo has gone and the studio logo has taken its place. Ten seconds
		// later its depth is 0.01.
		Host.RunSeconds(9.5f, 0.1f);
		Assert.False(gameLogo.activeSelf);
		Assert.True(mfLogo.activeSelf);
		Host.RunSeconds(10f, 0.1f);
		Assert.Equal(0.01f, mfLogo.GetComponent<Renderer>().material.GetFloat("_Depth"), 2);

		// The slitscan effect's animation events pick its texture (wrapping around the list); Space swaps the landing pod models.
		Material effect = slitscan.GetComponent<MeshRenderer>().material;
		// The effect starts with a Z multiplier of -8 and the first texture.
		Assert.Equal(-8f, effect.GetFloat("_ZMultiplier"));
		Assert.Equal("a", effect.GetTexture("_ColorTexture").name);
		// The index arrives as a string. With two textures, 3 wraps to 3 mod 2 = 1, which selects
		// "b".
		slitscan.SendMessage("SetTextureIndex", "3");
		Host.Step(0.1f);
		Assert.Equal("b", effect.GetTexture("_ColorTexture").name);
		// The new model starts active. Space swaps it for the old one.
		Assert.True(podTest.newModel.activeSelf && !podTest.oldModel.activeSelf);
		Press(KeyCode.Space);
		Assert.True(podTest.oldModel.activeSelf && !podTest.newModel.activeSelf);
	}

	[Fact]
	public void MuseoTourTurnsSavingOffAndTeleportsThroughItsDestinations() {
		Scenes.RegisterAll();
		Host.RegisterScene("Main", () => {
			Scenes.BuildMain();
			Scenes.Add<TeleportMove>(GameObject.Find("Player"));
			Room lab = GameObject.Find("Lab").GetComponent<Room>();
			// The far room has an empty portal list and its own floor at x = 100.
			Room far = Scenes.Add<Room>(Scenes.Go("Far"), r => r.connectedPortals = new List<RoomPortal>());
			Scenes.Add<BoxCollider>(Scenes.Go("FarFloor", far.transform), b => { b.transform.position = new Vector3(100, -0.05f, 0); b.size = new Vector3(40, 0.1f, 40); });
			// Makes a destination point at height 1 above the given x.
			Transform Spot(float x) { Transform t = Scenes.Go("Spot").transform; t.position = new Vector3(x, 1, 0); return t; }
			Scenes.Add<MuseoTour>(Scenes.Go("MuseoTour"), t => t.destinations = new[] {
				new MuseoTour.Destination { pos = Spot(0), room = lab, waitTime = 5f },
				new MuseoTour.Destination { pos = Spot(100), room = far, waitTime = 5f },
				new MuseoTour.Destination { room = lab, changeDimension = true, waitTime = 5f } });
		});
		SaveManager.isNewGame = true;
		SceneManager.LoadScene("Main");
		Host.RunSeconds(1f, 0.05f);
		// The tour turns saving off for its whole run.
		Assert.True(SaveManager.instance.disableSaves);
		// Within a second the tour is already at the stop logged as number 1, the Far room at x =
		// 100, so the log counts from zero.
		Assert.True(Logged("Teleporting into destination number 1"));
		Assert.Equal("Far", Player.instance.GetCurrentRoom().name);
		Assert.Equal(100f, Player.instance.transform.position.x, 1);
		// After the 5 s wait the tour moves on to the stop that changes the dimension.
		Host.RunSeconds(5f, 0.05f);
		Assert.True(Logged("Changing dimension"));
		// After 5 s more it has wrapped around to the first stop, back in the lab at x = 0.
		Host.RunSeconds(5f, 0.05f);
		Assert.Equal("Lab", Player.instance.GetCurrentRoom().name);
		Assert.Equal(0f, Player.instance.transform.position.x, 1);
		// T pauses the tour; the rift transition it started switches the dimension and its autosave is skipped.
		Press(KeyCode.T);
		// Six seconds after T, the player is still in the lab, in the dark dimension, and the
		// autosave was skipped.
		Host.RunSeconds(6f, 0.05f);
		Assert.Equal("Lab", Player.instance.GetCurrentRoom().name);
		Assert.Equal(DimensionManager.Dimension.DARK, DimensionManager.instance.currentDimension);
		Assert.True(Logged("Saves disabled - skipping Autosave save."));
	}
}
