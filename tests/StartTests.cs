// Tests of the start: Boot runs through the logos, the intro video and the async load to the menu room's main menu.
using System;
using System.IO;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class StartTests : GameTest {
	[Fact]
	public void BootReachesTheMainMenu() {
		// Texture quality 1 is read from this file at boot and checked after the menu loads. The
		// language and camera mode lines checked at the end are not in it, so they must be written
		// back by the game.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_texquality=1\n");
		Scenes.RegisterAll();
		SceneManager.LoadScene("Boot");
		var boot = Object.FindObjectOfType<BootLoader>();
		Assert.NotNull(Object.FindObjectOfType<MasterAudio>());
		Assert.NotNull(Object.FindObjectOfType<SceneLoader>());
		// One second in, the first logo is still up.
		Host.RunSeconds(1f);
		Assert.True(boot.logoMF.activeSelf);
		// This allows at most 1200 steps of 1/60 s, which is 20 s of game time, to leave Boot. The
		// loop stops as soon as another scene is active.
		for (int i = 0; i < 1200 && SceneManager.GetActiveScene().name == "Boot"; i++) Host.Step(1f / 60f);
		// The scene that just became active runs two frames before it is checked.
		Host.RunFrames(2);

		Assert.Equal("TheRoom", SceneManager.GetActiveScene().name);
		Assert.Equal(MainMenu.GameState.MainMenu, MainMenu.instance.GetGameState());
		Assert.True(MainMenu.instance.mainMenuContainer.activeInHierarchy);
		Assert.True(Cursor3D.instance.gameObject.activeInHierarchy);
		Assert.True(GameObject.Find("ingame_music_menu").GetComponentInChildren<AudioSource>().isPlaying);
		Assert.Equal(1, QualitySettings.masterTextureLimit);
		Assert.True(Logged("Texture quality: <from options: 1>"));
		string cfg = File.ReadAllText(Path.Combine(GameFolder, "Pollen.cfg"));
		Assert.Contains("pollen_texquality=1", cfg);
		Assert.Contains("pollen_language=0", cfg);
		Assert.Contains("pollen_cameramode=0", cfg);
	}

	[Fact]
	public void NewGameFromTheMainMenuLandsInMainStandingAndInControl() {
		// The volume of 80 here is the 0.8 that the mixer check expects.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_general_volume=80\n");
		Scenes.RegisterAll();
		SceneManager.LoadScene("TheRoom");
		Host.RunFrames(2);
		// Play opens the save menu, and the first slot's button starts a new game in slot 0.
		MainMenu.instance.mainMenuContainer.transform.Find("Play").GetComponent<PlayerInteraction>().Action();
		SaveMenu.instance.optionParent.GetComponentInChildren<SaveSlot>().saveButton.Action();
		Assert.True(Logged("New game slot 0"));
		var scenes = new System.Collections.Generic.List<string>();
		// The loop records each scene once, in the order it first becomes active, for at most 120
		// s of 0.1 s steps. The step that makes Main active also records it before the loop ends.
		for (int i = 0; i < 1200 && SceneManager.GetActiveScene().name != "Main"; i++) {
			Host.Step(0.1f);
			if (!scenes.Contains(SceneManager.GetActiveScene().name)) scenes.Add(SceneManager.GetActiveScene().name);
		}
		Host.RunSeconds(6f, 0.1f); // the landing's sounds, then the controls are given back

		Assert.Equal(new[] { "TheRoom", "SceneChangeText", "LandingPod", "Main" }, scenes);
		Assert.Equal(MainMenu.GameState.InGame, MainMenu.instance.GetGameState());
		Assert.True(Player.instance.HasControls());
		Assert.True(Player.instance.GetComponent<FirstPersonCharacter>().grounded);
		Assert.InRange(Player.instance.transform.position.y, 0.9f, 1f); // the feet on the floor, held up to the controller's catch radius
		AudioConfig.instance.masterGroup.audioMixer.GetFloat("MasterVolume", out float master);
		Assert.Equal(Sound.ToMixerVol(0.8f), master, 3); // the set volume, not lowered by the scene changes' fades
		// The ray down from the player finds the room's floor: the player's room is awake.
		Assert.True(Logged("Player: the current room is Lab"));
		Assert.True(Player.instance.GetCurrentRoom().IsActive());
		// Every sound, variation and bus the game's code asked for on the way stands in the start's MasterAudio.
		Assert.DoesNotContain(log, l => l.Contains("could not find sound") || l.Contains("Could not find bus") || l.Contains("Could not find variation"));
	}
}
