// Tests of the Lua scripting: the script engine and its API, the console, its queries, and the scene and room scripts.
using System;
using System.IO;
using LUAScriptEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Test helpers that build scenes in code: the script console prefab, a lab scene with a lamp, and
/// rooms.
/// </summary>
static class ScriptingScene {
	// The prefab ScriptEngine instantiates: a canvas with the ConsoleController and the hidden console under it.
	public static void RegisterConsolePrefab() {
		// The root gets a RectTransform at creation so the cast to RectTransform below succeeds; a
		// plain GameObject would make that cast throw.
		GameObject root = new GameObject("ScriptConsole", typeof(RectTransform));
		root.AddComponent<Canvas>();
		((RectTransform)root.transform).sizeDelta = new Vector2(800f, 600f);
		// The console window sits under the canvas root; the console test expects its final size
		// to follow from the root's 800 by 600.
		GameObject window = Child(root, "Console");
		window.AddComponent<FitUI>();
		Console console = window.AddComponent<Console>();
		console.m_scriptInput = Child(window, "Input").AddComponent<InputField>();
		console.m_output = Child(window, "Output").AddComponent<Text>();
		console.m_scrollbar = Child(window, "Scrollbar").AddComponent<Scrollbar>();
		// The controller sits on the root and not on the window, so it keeps running while it
		// hides and shows the window.
		ConsoleController controller = root.AddComponent<ConsoleController>();
		controller.m_consoleGO = window;
		controller.m_console = console;
		Host.RegisterResource("Prefabs/GUI/ScriptConsole", root);
	}

	/// <summary>
	/// Each child gets a RectTransform and is parented with worldPositionStays false, so it keeps
	/// its local layout under the parent.
	/// </summary>
	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A scene with the console prefab registered, a lamp with a child bulb, and what the builder adds.
	public static void Load(string scene, Action build = null) {
		// Only the builder is registered here; it runs when LoadScene loads the scene, so the
		// prefab is registered again on every load.
		Host.RegisterScene(scene, () => {
			RegisterConsolePrefab();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			GameObject lamp = new GameObject("Lamp");
			lamp.AddComponent<Light>();
			// The bulb is the lamp's first and only child, so both the path "Lamp/Bulb" and
			// GetChild(t, 0) in the tests reach it.
			new GameObject("Bulb").transform.SetParent(lamp.transform, false);
			// The builder runs after the lamp exists, so objects it adds can look the lamp up.
			build?.Invoke();
		});
		SceneManager.LoadScene(scene);
		// One step after loading, so the new scene's components have run before the test inspects
		// them.
		Host.Step(0.1f);
	}

	// A room as the level holds it: inactive on start, a spawn point and a ceiling light, no portals yet.
	public static Room Room(string name) {
		GameObject go = new GameObject(name);
		new GameObject("Spawn").transform.SetParent(go.transform, false);
		GameObject light = new GameObject("Ceiling");
		light.AddComponent<Light>();
		light.transform.SetParent(go.transform, false);
		Room room = go.AddComponent<Room>();
		// The room starts inactive, and the room test expects its ceiling light to be disabled
		// until the room is activated.
		room.activeOnStart = false;
		// An empty list rather than null, for a room that has no portals yet.
		room.connectedPortals = new System.Collections.Generic.List<RoomPortal>();
		return room;
	}
}

public class ScriptingTests : GameTest {
	/// <summary>
	/// Scripts are written to the LUA folder under the game folder with a .lua extension; callers
	/// pass the name without the extension, as RunScriptFromFile("dim") does.
	/// </summary>
	void WriteScript(string name, string code) {
		Directory.CreateDirectory(Path.Combine(GameFolder, "LUA"));
		File.WriteAllText(Path.Combine(GameFolder, "LUA", name + ".lua"), code);
	}

	[Fact]
	public void ScriptEngineRunsFunctionsFileStringsAndFiles() {
		// lamp() is defined only in this file, so the string script below works only if the engine
		// has loaded this file first.
		WriteScript("mfg__functions", "function lamp() return GetComponent(GetGameObject(\"Lamp\"), \"Light\") end");
		WriteScript("dim", "SetActive(GetGameObject(\"Lamp/Bulb\"), false)");
		ScriptingScene.Load("Lab");
		ScriptEngine engine = ScriptEngine.GetInstace();

		// With true as the second argument, the call returns what the script printed; the string
		// "2.5" is turned into the float intensity, which the float assertion checks.
		string res = engine.RunScriptFromString("i = GetProperty(lamp(), \"intensity\") i.SetAnyValue(\"2.5\") print(i.Value)", true);
		engine.RunScriptFromFile("dim");

		Assert.Equal("2.5", res);
		Assert.Equal(2.5f, GameObject.Find("Lamp").GetComponent<Light>().intensity);
		Assert.False(GameObject.Find("Lamp").transform.GetChild(0).gameObject.activeSelf);
		Assert.NotNull(GameObject.Find("ScriptConsole(Clone)"));
		Assert.Equal("Bulb", engine.RunScriptFromString("t = GetComponent(GetGameObject(\"Lamp\"), \"Transform\") print(GetProperty(GetChild(t, 0), \"name\").Value)", true));
		Assert.Contains("activeSelf", engine.RunScriptFromString("print(table.concat(GetProperties(GetGameObject(\"Lamp\").ID), \" \"))", true));
		// Components are listed in index order: Transform, which every GameObject has, comes
		// before the Light added later.
		Assert.Equal("0: Transform, 1: Light", engine.RunScriptFromString("c = GetGameObject(\"Lamp\") print(table.concat(GetComponents(c.ID), \", \"))", true));
	}

	[Fact]
	public void BootsGlobalRunsMainsScriptWhenMainLoads() {
		// The counter shows whether Main's script ran more than once; the assertion expects "1".
		WriteScript("Main", "mainRuns = (mainRuns or 0) + 1 SetActive(GetGameObject(\"Lab\"), false)");
		Scenes.RegisterAll();
		SceneManager.LoadScene("Boot");
		Host.Step(0.1f);
		SceneManager.LoadScene("Main");
		// Find returns null for an inactive object, so this shows that Main's script disabled Lab.
		Assert.Null(GameObject.Find("Lab"));
		Assert.Equal("1", ScriptEngine.GetInstace().RunScriptFromString("print(mainRuns)", true));
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void RoomRunsItsScriptWhenItActivates() {
		// The script name has no ':' or '>', while the room is named "Lab: Storage>"; the test
		// expects the room's script to be found by that name anyway.
		WriteScript("Lab Storage", "SetActive(GetGameObject(\"Lamp\"), false)");
		// Set inside the builder, so it has a value only after Load has run the scene.
		Room lab = null;
		ScriptingScene.Load("Main", () => {
			new GameObject("RoomManager").AddComponent<RoomManager>();
			lab = ScriptingScene.Room("Lab: Storage>");
			ScriptingScene.Room("Cave");
		});
		Light ceiling = lab.GetComponentInChildren<Light>();
		Assert.False(ceiling.enabled);
		Assert.True(GameObject.Find("Lamp").activeSelf);

		// Activating another room must not run the lab's script; the lamp stays active.
		RoomManager.instance.ActivateRoomByName("Cave");
		Assert.True(GameObject.Find("Lamp").activeSelf);
		RoomManager.instance.ActivateRoomByName("Lab: Storage>");
		Assert.True(ceiling.enabled);
		Assert.Null(GameObject.Find("Lamp"));
	}

	// The game scene: Global creates the script engine, which brings the console; the player and cInput's bindings.
	Console OpenConsole() {
		// This setting turns on the script console that the backslash key opens.
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_p_script_console=1\n");
		ScriptingScene.Load("Lab", () => {
			new GameObject("cInput").AddComponent<cInputInitializer>();
			new GameObject("Global").AddComponent<Global>();
			Scenes.BuildPlayer();
		});
		PressKey(KeyCode.Backslash);
		return ConsoleController.instance.m_console;
	}

	/// <summary>
	/// The key is held for one step and released for the next, so the game sees one press and one
	/// release.
	/// </summary>
	static void PressKey(KeyCode key) {
		Host.SetKey(key, true);
		Host.Step(0.1f);
		Host.SetKey(key, false);
		Host.Step(0.1f);
	}

	/// <summary>
	/// The whole output text is returned, not just the new line, so callers check it with EndsWith
	/// or Contains.
	/// </summary>
	static string Enter(Console console, string line) {
		console.m_scriptInput.text = line;
		PressKey(KeyCode.Return);
		return console.m_output.text;
	}

	[Fact]
	public void ConsoleOpensOnItsKeyRunsTheTypedLineAndCloses() {
		Console console = OpenConsole();
		Assert.True(console.gameObject.activeInHierarchy);
		Assert.True(console.m_scriptInput.isFocused);
		Assert.False(Player.instance.HasControls());
		Assert.True(Cursor.visible);
		// 780 by 580 is 20 less than the root's 800 by 600 in each dimension.
		Assert.Equal(new Vector2(780f, 580f), ((RectTransform)console.transform).sizeDelta);

		// The console echoes the typed line after " > ", then shows the result on the next line.
		Assert.EndsWith(" > print(1+2)\n3", Enter(console, "print(1+2)"));
		Assert.Contains("3", log);

		PressKey(KeyCode.Backslash);
		Assert.False(console.gameObject.activeInHierarchy);
		Assert.True(Player.instance.HasControls());
		Assert.False(Cursor.visible);
	}

	[Fact]
	public void ConsoleOpensInMainWithItsInputFocused() {
		File.WriteAllText(Path.Combine(GameFolder, "Pollen.cfg"), "pollen_p_script_console=1\n");
		Scenes.RegisterAll();
		SceneManager.LoadScene("Boot"); // Global's script engine brings the console
		Host.Step(0.1f);
		SceneManager.LoadScene("Main");
		Host.RunFrames(12);
		PressKey(KeyCode.Backslash);
		Assert.True(ConsoleController.instance.m_console.m_scriptInput.isFocused);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void ConsoleQueriesReadAndSetMembers() {
		Console console = OpenConsole();
		Light lamp = GameObject.Find("Lamp").GetComponent<Light>();
		GameObject.Find("Lamp").transform.position = new Vector3(1, 2, 3);

		// Query syntax is #object[component].member; reading a member prints its value as
		// Vector3's ToString writes it.
		Assert.EndsWith("\n" + new Vector3(1, 2, 3), Enter(console, "#Lamp[Transform].position"));
		Enter(console, "#Lamp[Light].intensity = 2");
		Assert.Equal(2f, lamp.intensity);
		// '|' separates path parts, and comma-separated values set the Vector3.
		Enter(console, "#Lamp|Bulb[Transform].localPosition = 0, 1, 0");
		Assert.Equal(Vector3.up, GameObject.Find("Lamp/Bulb").transform.localPosition);
		// Queries are translated into Lua, and the generated code appears in the log.
		Assert.Contains("c = GetComponent(c, \"Transform\")", log);
		Assert.Contains("GameObject <Nope> is not found.", Enter(console, "#Nope[Light].intensity"));
		Assert.Contains("Component with type <Camera> is not found.", Enter(console, "#Lamp[Camera].fieldOfView"));
		// Neither failed query changed the intensity set earlier.
		Assert.Equal(2f, lamp.intensity);
	}
}
