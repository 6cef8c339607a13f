// Engine stand-in: Host, the player loop and the outside world's controls (the only non-Unity API).
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Host {
		// Raised after each fixed step's FixedUpdate messages, with the fixed delta (physics integrates here).
		internal static event Action<float> FixedStepped;
		// Raised once a frame after LateUpdate, with Time.deltaTime (audio advances here).
		internal static event Action<float> FrameStepped;
		// Raised by Reset after the objects are gone and the core's state is cleared.
		internal static event Action Resetting;

		static string persistentDataPath = Path.Combine(Path.GetTempPath(), "Pollen", "PersistentData");
		public static string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Pollen_Data");
		public static string PersistentDataPath {
			get => persistentDataPath;
			set {
				persistentDataPath = value;
				PlayerPrefs.Forget();
			}
		}
		public static bool QuitRequested { get; internal set; }
		public static int FrameCount => Time.frameCount;
		public static Vector3 mousePosition { get; set; }

		// One frame: time, input, scene loading, fixed steps, Start, Update, Invoke, coroutines,
		// LateUpdate, the cameras' rendering, end-of-frame coroutines, then the objects Destroy marked are destroyed.
		public static void Step(float dt) {
			Time.BeginFrame(dt);
			Input.BeginFrame();
			SceneManager.StepLoads();
			Lifecycle.RunStarts();
			while (Time.fixedDeltaTime > 0 && Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 1e-6) {
				Time.fixedTimeValue += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try {
					Lifecycle.Send("FixedUpdate");
					FixedStepped?.Invoke(Time.fixedDeltaTime);
					Coroutines.Resume(Coroutines.Phase.Fixed);
				} finally {
					Time.inFixedStep = false;
				}
			}
			Lifecycle.RunStarts();
			Lifecycle.Send("Update");
			Lifecycle.RunInvokes();
			Coroutines.Resume(Coroutines.Phase.Normal);
			Lifecycle.Send("LateUpdate");
			FrameStepped?.Invoke(Time.deltaTime);
			Camera.RenderAll();
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			Lifecycle.RunDestroys();
			Lifecycle.Compact();
		}

		public static void RunFrames(int n, float dt = 1f / 60f) {
			for (int i = 0; i < n; i++) Step(dt);
		}
		public static void RunSeconds(float s, float dt = 1f / 60f) => RunFrames((int)Math.Ceiling(s / dt - 1e-4), dt);

		// Destroys every object (OnDisable/OnDestroy are sent) and clears all engine state: time, input,
		// coroutines, the active scene, PlayerPrefs' cache, quitting. Registered scenes and resources and the
		// data paths are kept, unless clearRegistrations is true.
		public static void Reset(bool clearRegistrations = false) {
			foreach (var go in GameObject.Live.ToArray())
				if (Object.Alive(go) && go.transform.parent == null) go.DestroyNow();
			Lifecycle.Clear();
			Coroutines.Clear();
			SceneManager.Reset(clearRegistrations);
			if (clearRegistrations) Resources.registered.Clear();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			PlayerPrefs.Forget();
			Analytics.Analytics.sent.Clear();
			mousePosition = Vector3.zero;
			QuitRequested = false;
			Resetting?.Invoke();
		}

		// The custom events the game sent to Unity Analytics, oldest first.
		public static System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IDictionary<string, object>>> AnalyticsEvents => Analytics.Analytics.sent;

		public static void RegisterScene(string name, Action builder) => SceneManager.Register(name, builder);
		// A GameObject registered here becomes an asset (a prefab): out of the scene, never updated, kept by scene loads.
		public static void RegisterResource(string path, Object obj) => Resources.Register(path, obj);

		public static void SetKey(KeyCode key, bool down) {
			if (down) Input.keysHeld.Add(key); else Input.keysHeld.Remove(key);
		}
		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		public static void SetButton(string name, bool down) {
			if (down) Input.buttonsHeld.Add(name); else Input.buttonsHeld.Remove(name);
		}
		public static void SetAxis(string name, float value) => Input.axes[name] = value;
		// The engine's collision message: OnCollisionEnter to both objects, each seeing the other's collider and the contact.
		public static void Collide(Collider a, Collider b, Vector3 relativeVelocity) {
			a.gameObject.SendMessage("OnCollisionEnter", new Collision(b, relativeVelocity, Contact(a, b)), SendMessageOptions.DontRequireReceiver);
			b.gameObject.SendMessage("OnCollisionEnter", new Collision(a, relativeVelocity, Contact(b, a)), SendMessageOptions.DontRequireReceiver);
		}
		// The contact as `self` sees it: the middle of where the two bounds meet (their overlap, or the gap between them),
		// the normal pointing from `other` to `self` along the axis where they overlap least.
		static ContactPoint[] Contact(Collider self, Collider other) {
			Bounds s = self.bounds, o = other.bounds;
			Vector3 lo = Vector3.Max(s.min, o.min), hi = Vector3.Min(s.max, o.max), overlap = hi - lo, normal = Vector3.zero;
			int axis = overlap.x <= overlap.y && overlap.x <= overlap.z ? 0 : overlap.y <= overlap.z ? 1 : 2;
			normal[axis] = s.center[axis] < o.center[axis] ? -1 : 1;
			return new[] { new ContactPoint((lo + hi) * 0.5f, normal, self, other) };
		}
	}
}
