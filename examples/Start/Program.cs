// The start: does the Unity player's part (registers the game's scenes, loads Boot, runs frames).
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
	public static int Main(string[] args) {
		int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		// The player runs in its install folder, the game folder (Pollen.cfg, Save/, LUA/) beside Pollen_Data.
		System.IO.Directory.SetCurrentDirectory(System.IO.Path.Combine(Host.DataPath, ".."));
		Physics.queriesHitTriggers = false; // the project's physics settings: the player's ground checks pass through triggers
		Scenes.RegisterAll();
		SceneManager.LoadScene("Boot");
		for (int i = 0; i < frames && !Host.QuitRequested; i++) Host.Step(1f / 60f);
		return 0;
	}
}
