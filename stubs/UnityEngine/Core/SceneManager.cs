// Engine stand-in: SceneManager, scenes built by the builders the Host registered, in registration order.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene {
		readonly string sceneName;
		internal Scene(string name, int buildIndex) {
			sceneName = name;
			this.buildIndex = buildIndex;
		}
		public string name => sceneName ?? "";
		public int buildIndex { get; }
		/// <summary>
		/// In this stub, loaded and valid both follow the build index alone, so a valid scene that
		/// is not yet loaded cannot occur, unlike Unity, where the two can differ.
		/// </summary>
		public bool isLoaded => buildIndex >= 0;
		public bool IsValid() => buildIndex >= 0;
	}

	public static class SceneManager {
		static readonly List<(string name, Action builder)> scenes = new List<(string, Action)>();
		static readonly List<(AsyncOperation op, int index, LoadSceneMode mode)> pending = new List<(AsyncOperation, int, LoadSceneMode)>();
		static readonly Queue<(int index, LoadSceneMode mode)> queued = new Queue<(int, LoadSceneMode)>();
		static Scene active = new Scene("", -1);
		static bool building;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => active;

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		/// <summary>
		/// In this stub the scene is built at once within this call, unlike Unity, where LoadScene
		/// completes only in the next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) {
			int index = IndexOf(sceneName);
			if (index >= 0) Load(index, mode);
		}
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) {
			if (CheckIndex(sceneBuildIndex)) Load(sceneBuildIndex, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Begin(IndexOf(sceneName), mode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Begin(CheckIndex(sceneBuildIndex) ? sceneBuildIndex : -1, mode);

		static AsyncOperation Begin(int index, LoadSceneMode mode) {
			if (index < 0) return null;
			var op = new AsyncOperation();
			pending.Add((op, index, mode));
			return op;
		}

		static int IndexOf(string sceneName) {
			int i = scenes.FindIndex(s => s.name == sceneName);
			if (i < 0) i = scenes.FindIndex(s => string.Equals(s.name, sceneName, StringComparison.OrdinalIgnoreCase));
			if (i < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
			return i;
		}
		static bool CheckIndex(int index) {
			if (index >= 0 && index < scenes.Count) return true;
			Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		// Async loads: progress rises to 0.9 over three frames, then the scene loads once activation is allowed.
		internal static void StepLoads() {
			foreach (var p in pending.ToArray()) {
				if (p.op.progress < 0.9f) p.op.progress = Math.Min(0.9f, p.op.progress + 0.3f);
				else if (p.op.allowSceneActivation) {
					pending.Remove(p);
					Load(p.index, p.mode);
					p.op.progress = 1f;
					p.op.isDone = true;
				}
			}
		}

		// Single: the loaded objects go (DontDestroyOnLoad ones stay); the builder runs with the scripts' Awake and
		// OnEnable held back until the whole scene stands, as a scene file loads; then sceneLoaded and OnLevelWasLoaded.
		static void Load(int index, LoadSceneMode mode) {
			if (building) {
				queued.Enqueue((index, mode));
				return;
			}
			building = true;
			var scene = new Scene(scenes[index].name, index);
			try {
				if (mode == LoadSceneMode.Single) {
					foreach (var go in GameObject.Live.ToArray())
						if (Object.Alive(go) && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
					active = scene;
					Time.levelLoadTime = Time.timeValue;
				}
				Lifecycle.deferActivation = true;
				try {
					scenes[index].builder();
				} catch (Exception e) {
					Debug.LogException(e);
				} finally {
					Lifecycle.deferActivation = false;
				}
				foreach (var mb in Lifecycle.behaviours.ToArray()) mb.Refresh();
				try {
					sceneLoaded?.Invoke(scene, mode);
				} catch (Exception e) {
					Debug.LogException(e);
				}
				Lifecycle.Broadcast("OnLevelWasLoaded", index);
			} finally {
				building = false;
			}
			if (queued.Count > 0) {
				var q = queued.Dequeue();
				Load(q.index, q.mode);
			}
		}

		internal static void Register(string name, Action builder) {
			int i = scenes.FindIndex(s => s.name == name);
			if (i >= 0) scenes[i] = (name, builder); else scenes.Add((name, builder));
		}

		internal static void Reset(bool clearScenes) {
			pending.Clear();
			queued.Clear();
			building = false;
			active = new Scene("", -1);
			sceneLoaded = null;
			if (clearScenes) scenes.Clear();
		}
	}
}
