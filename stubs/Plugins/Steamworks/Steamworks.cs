// Stand-in of Steamworks.NET: no Steam client runs unless a test sets SteamAPI.standInClientRunning; achievements kept in memory, callbacks delivered on RunCallbacks.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks {
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

	public struct AppId_t {
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;

		public AppId_t(uint value) {
			m_AppId = value;
		}

		public override string ToString() {
			return m_AppId.ToString();
		}
	}

	public struct CGameID {
		public ulong m_GameID;

		public CGameID(AppId_t nAppID) {
			m_GameID = nAppID.m_AppId;
		}

		public override string ToString() {
			return m_GameID.ToString();
		}
	}

	public struct UserStatsReceived_t {
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t {
		public ulong m_nGameID;
		public bool m_bGroupAchievement;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public static class Packsize {
		public static bool Test() {
			return true;
		}
	}

	public static class SteamAPI {
		// Only tests set this: it stands for a running Steam client with the game's licence.
		public static bool standInClientRunning;
		public static AppId_t standInAppId = new AppId_t(0);

		internal static bool initialized;
		internal static readonly Queue<System.Action> pending = new Queue<System.Action>();

		/// <summary>
		/// Always false here, so the game never relaunches. In Steamworks the call returns true
		/// when the game was not started through Steam.
		/// </summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) {
			return false;
		}

		public static bool Init() {
			initialized = standInClientRunning;
			return initialized;
		}

		public static bool IsSteamRunning() {
			return standInClientRunning;
		}

		public static void Shutdown() {
			initialized = false;
			pending.Clear();
		}

		public static void RunCallbacks() {
			int count = pending.Count;
			// Only actions queued before this call run. Results they post wait for the next call.
			for (int k = 0; k < count && pending.Count > 0; k++) pending.Dequeue()();
		}
	}

	public static class SteamClient {
		internal static SteamAPIWarningMessageHook_t warningHook;

		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) {
			warningHook = pFunction;
		}
	}

	public static class SteamUtils {
		public static AppId_t GetAppID() {
			return SteamAPI.standInAppId;
		}
	}

	public static class SteamUserStats {
		static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
		static readonly HashSet<string> unstored = new HashSet<string>();
		static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

		public static bool RequestCurrentStats() {
			if (!SteamAPI.initialized) return false;
			Callback<UserStatsReceived_t>.Post(new UserStatsReceived_t { m_nGameID = SteamAPI.standInAppId.m_AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved) {
			pbAchieved = false;
			if (!SteamAPI.initialized) return false;
			// In this stub, a name never set or cleared reads as not achieved and still returns
			// true. Steamworks returns false for a name the game does not define.
			achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName) {
			if (!SteamAPI.initialized) return false;
			achievements[pchName] = true;
			unstored.Add(pchName);
			return true;
		}

		public static bool ClearAchievement(string pchName) {
			if (!SteamAPI.initialized) return false;
			achievements[pchName] = false;
			unstored.Add(pchName);
			return true;
		}

		public static bool GetStat(string pchName, out int pData) {
			pData = 0;
			if (!SteamAPI.initialized) return false;
			stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static uint GetNumAchievements() {
			// This counts only names set or cleared since start, not the achievements the game
			// defines.
			return SteamAPI.initialized ? (uint)achievements.Count : 0;
		}

		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) {
			if (!SteamAPI.initialized) return false;
			Callback<UserAchievementStored_t>.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.standInAppId.m_AppId, m_rgchAchievementName = pchName, m_nCurProgress = nCurProgress, m_nMaxProgress = nMaxProgress });
			return true;
		}

		public static bool StoreStats() {
			if (!SteamAPI.initialized) return false;
			foreach (string name in unstored) Callback<UserAchievementStored_t>.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.standInAppId.m_AppId, m_rgchAchievementName = name });
			unstored.Clear();
			return true;
		}
	}

	public class Callback<T> {
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func) {
			Callback<T> callback = new Callback<T> { func = func };
			registered.Add(callback);
			return callback;
		}

		public void Unregister() {
			registered.Remove(this);
		}

		// Queues the result; RunCallbacks hands it to every callback registered for T.
		internal static void Post(T param) {
			SteamAPI.pending.Enqueue(() => {
				foreach (Callback<T> callback in registered.ToArray()) callback.func(param);
			});
		}
	}
}
