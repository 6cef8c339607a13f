// Test base: each test is a fresh play session of the game: the engine reset, fresh data folders,
// the game's static fields set back to their initial values (as Unity's domain reload does), and the log recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
	protected readonly string root;
	protected readonly List<string> log = new List<string>();

	protected GameTest() {
		Host.Reset();
		root = Path.Combine(Path.GetTempPath(), "pollen-tests", Guid.NewGuid().ToString("N"));
		Host.DataPath = Path.Combine(root, "Pollen_Data");
		Host.PersistentDataPath = Path.Combine(root, "Persistent");
		Directory.CreateDirectory(Host.DataPath);
		Directory.CreateDirectory(Host.PersistentDataPath);
		ReloadStatics();
		Application.logMessageReceived += (message, stackTrace, type) => log.Add(message);
	}

	public virtual void Dispose() {
		Host.Reset();
		try { Directory.Delete(root, true); } catch (IOException) { }
	}

	/// <summary>The folder of Pollen.cfg, Save/ and LUA/ (Utils.GetDataPath).</summary>
	protected string GameFolder => Path.GetFullPath(Path.Combine(Host.DataPath, ".."));

	protected bool Logged(string part) => log.Exists(l => l.Contains(part));

	static void ReloadStatics() {
		foreach (Type type in typeof(Player).Assembly.GetTypes()) {
			if (type.ContainsGenericParameters) continue;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsLiteral || f.IsInitOnly) continue;
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
			try { type.TypeInitializer?.Invoke(null, null); } catch (TargetInvocationException) { }
		}
	}
}
