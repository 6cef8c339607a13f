// Test base: each test is a fresh play session of the game: the engine reset, fresh data folders,
// the game folder as the working folder (as the player runs in its install folder), the game's and the plug-ins' static fields set back to their initial values (as Unity's domain reload does), and the log recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
	protected readonly string root;
	protected readonly List<string> log = new List<string>();
	/// <summary>
	/// The field initializer reads this before the constructor changes the working folder, so
	/// Dispose can put it back.
	/// </summary>
	readonly string workingFolder = Environment.CurrentDirectory;

	protected GameTest() {
		Host.Reset(true);
		// Each test gets its own folder, named by a 32-digit Guid, so no save or config outlives
		// its test.
		root = Path.Combine(Path.GetTempPath(), "pollen-tests", Guid.NewGuid().ToString("N"));
		Host.DataPath = Path.Combine(root, "Pollen_Data");
		Host.PersistentDataPath = Path.Combine(root, "Persistent");
		Directory.CreateDirectory(Host.DataPath);
		Directory.CreateDirectory(Host.PersistentDataPath);
		// This comes after DataPath is set, since GameFolder is DataPath's parent, which is
		// `root`.
		Environment.CurrentDirectory = GameFolder;
		Physics.queriesHitTriggers = false; // the project's physics settings, as examples/Start sets them
		ReloadStatics();
		Application.logMessageReceived += (message, stackTrace, type) => log.Add(message);
	}

	public virtual void Dispose() {
		Host.Reset();
		Environment.CurrentDirectory = workingFolder;
		// If a file is still held open, the folder stays in the temp folder and the test does not
		// fail.
		try { Directory.Delete(root, true); } catch (IOException) { }
	}

	/// <summary>The folder of Pollen.cfg, Save/ and LUA/ (Utils.GetDataPath).</summary>
	protected string GameFolder => Path.GetFullPath(Path.Combine(Host.DataPath, ".."));

	/// <summary>
	/// This is a case-sensitive substring match against every message recorded since the
	/// constructor.
	/// </summary>
	protected bool Logged(string part) => log.Exists(l => l.Contains(part));

	// The start's Main (its scenes registered) with the level objects `build` adds to it, loaded and run past the frames the character waits.
	protected static Player LoadMain(Action build = null) {
		Scenes.RegisterAll();
		if (build != null) Host.RegisterScene("Main", () => {
			Scenes.BuildMain();
			build();
		});
		UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
		Host.RunFrames(12);
		return Player.instance;
	}

	// MasterAudio as the scene initializer makes it: a group per sound, each with one variation playing a blank clip of `seconds`.
	public static void Audio(float seconds, params string[] sounds) {
		GameObject ma = new GameObject("MasterAudio");
		// Kept inactive while MasterAudio and its groups are added, because Unity holds back Awake
		// until activation, when the groups exist.
		ma.SetActive(false);
		ma.AddComponent<MasterAudio>();
		foreach (string sound in sounds) Scenes.SoundGroup(ma.transform, sound, seconds);
		ma.SetActive(true);
	}

	// A trigger volume with `T`; `on` false: its collider starts off (Switch turns it on).
	public static T Zone<T>(string name, Vector3 position, Vector3 size, bool on = true) where T : Component {
		var go = Scenes.Go(name);
		go.transform.position = position;
		Scenes.Add<BoxCollider>(go, b => { b.size = size; b.isTrigger = true; b.enabled = on; });
		return Scenes.Add<T>(go);
	}

	// Turns a trigger volume's collider on, or off after moving its box away (the engine sends Exit only to pairs that part while
	// both stay on); runs two frames (a fixed step) in between: the engine sends Enter or Exit.
	public static void Switch(Component zone, bool on) {
		BoxCollider box = zone.GetComponent<BoxCollider>();
		// Off: the box moves 10000 m up with its collider still on, the two frames send Exit, then
		// it moves back and is turned off. On: away is zero and only enabled changes.
		Vector3 away = on ? Vector3.zero : Vector3.up * 10000f;
		box.enabled |= on;
		box.center += away;
		Host.RunFrames(2);
		box.center -= away;
		box.enabled &= on;
	}

	// Whether a variation of MasterAudio's sound group is playing.
	public static bool Playing(string group) =>
		MasterAudio.Instance.transform.Find(group).GetComponentsInChildren<AudioSource>().Any(a => a.isPlaying);

	static IEnumerable<Type> Bases(Type type) {
		for (Type b = type.BaseType; b != null; b = b.BaseType) yield return b;
	}

	static void ReloadStatics() {
		IEnumerable<Type> types = typeof(Player).Assembly.GetTypes().Concat(typeof(cInput).Assembly.GetTypes());
		// Closed generic bases such as Singleton<Player> hold statics too.
		types = types.Concat(types.SelectMany(t => Bases(t)).Where(t => t.IsConstructedGenericType).Distinct().ToList());
		foreach (Type type in types) {
			// Only a closed type has static storage, so an open generic definition is passed over.
			if (type.ContainsGenericParameters) continue;
			// DeclaredOnly: an inherited static is reset once, in the pass over the type that
			// declares it.
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsLiteral || f.IsInitOnly) continue;
				// For example, an int becomes 0, a Vector3 becomes (0, 0, 0) and any reference
				// becomes null.
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
			// Without a static constructor, the defaults just set are already the initial values.
			if (type.TypeInitializer == null) continue;
			// The static constructor has run already; it is called again as plain code, which .NET allows.
			DynamicMethod rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, type.Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Call, type.TypeInitializer);
			il.Emit(OpCodes.Ret);
			// An initializer that throws leaves that type's fields at their defaults; the
			// remaining types are still reset.
			try { ((Action)rerun.CreateDelegate(typeof(Action)))(); } catch (Exception) { }
		}
	}
}
