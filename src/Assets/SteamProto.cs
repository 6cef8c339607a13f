/*
 * Tries out Steam achievements: Start registers Steam callbacks and requests the user's stats,
 * OnStatsReceived logs the achievement count and the state of BREAKONTHROUGH and then sets it, and
 * Update writes the change to Steam.
 */
using UnityEngine;
using Steamworks;

public class SteamProto : MonoBehaviour
{
	private CGameID m_gameID;
	private Callback<UserStatsReceived_t> m_UserStatsReceived;
	private Callback<UserAchievementStored_t> m_UserAchievementStored;

	/// <summary>
	/// Set after an achievement changes; Update then calls StoreStats once and clears the flag.
	/// </summary>
	bool bStore;
	
	void Start()
	{
		if (!SteamManager.Initialized)
			return;
		
		m_gameID = new CGameID (SteamUtils.GetAppID ());
		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create (OnStatsReceived);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create (OnAchievementStored);

		bool data = SteamUserStats.RequestCurrentStats ();
	}
	
	void OnDisable()
	{
	}
	
	void Update()
	{
		if(bStore)
		{
			SteamUserStats.StoreStats();
			bStore = false;
		}
	}
	
	void OnAchievementStored (UserAchievementStored_t pCallback) 
	{
		Debug.Log (pCallback.m_nGameID.ToString());
	}
	
	void OnStatsReceived (UserStatsReceived_t pCallback) 
	{
		if (!SteamManager.Initialized)
			return;
		
		Debug.Log (SteamUserStats.GetNumAchievements());
		
		bool data = true;
		SteamUserStats.GetAchievement ("BREAKONTHROUGH", out data);
		Debug.Log (data);
		
		Debug.Log ("About to add achievement.");
        SteamUserStats.SetAchievement ("BREAKONTHROUGH");
        bStore = true;
	}
}
