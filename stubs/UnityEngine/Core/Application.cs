// Engine stand-in: Application, the player's facts (Windows player of "Pollen") and quitting.
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27
	}
	public enum SystemLanguage {
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
		English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19,
		Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
		Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39,
		ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static bool inLogCallback;

		public static string dataPath => Host.DataPath;
		public static string persistentDataPath => Host.PersistentDataPath;
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		/// <summary>
		/// Fixed in this stub whatever the machine, like systemLanguage; Unity reports the actual
		/// platform and language.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool genuine => true;
		public static bool genuineCheckAvailable => true;
		public static string version => "1.0";
		public static string unityVersion => "5.4.0f3";
		public static string productName => "Pollen";
		public static string companyName => "Mindfield Games";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
		public static string loadedLevelName => SceneManager.GetActiveScene().name;
		public static void LoadLevel(int index) => SceneManager.LoadScene(index);
		public static void LoadLevel(string name) => SceneManager.LoadScene(name);

		public static void Quit() {
			if (Host.QuitRequested) return;
			Host.QuitRequested = true;
			Lifecycle.Broadcast("OnApplicationQuit", null);
		}
		/// <summary>
		/// Only logs the URL; Unity opens it with the system's default handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		internal static void RaiseLog(string condition, LogType type) {
			if (inLogCallback || logMessageReceived == null) return;
			inLogCallback = true;
			try {
				// The stack trace is always empty here; Unity can pass the trace of the logged
				// message.
				logMessageReceived(condition, "", type);
			} finally {
				inLogCallback = false;
			}
		}

		internal static void Reset() {
			logMessageReceived = null;
			targetFrameRate = -1;
			runInBackground = false;
			backgroundLoadingPriority = ThreadPriority.BelowNormal;
		}
	}
}
