using System;
using UnityEngine;
using Steamworks;
using Achievement = AchievementSystem.Achievements.Achievement;
using SteamAchievement = AchievementSystem.Achievements.SteamAchievement;
using AchievementSystem.Achievements;

namespace AchievementSystem.Managers
{
	//base achievement manager to be derived from
	//specific for each platform
	public class AchievementManager
	{
		//On success delegate
		public delegate void OnInitSuccessHandler();
		public event OnInitSuccessHandler OnInitSuccess;
		
		//On failure delegate
		public delegate void OnInitFailHandler();
		public event OnInitFailHandler OnInitFail;
		
		//singleton pattern
		public static AchievementManager m_instance = null;
		
		//array of achievements for given platform
		protected Achievement[] m_achievements;
		public static bool m_inited = false;
		
		//creates correct achievement manager for platform
		public static AchievementManager GetInstance()
		{
			if (m_instance != null)
				return m_instance;
			//build for PS4
			if (Application.platform == RuntimePlatform.PS4)
				m_instance = new PSAchievementManger ();
			//Windows builds and editor with Steam
			else if (Application.platform == RuntimePlatform.WindowsPlayer || 
			         Application.platform == RuntimePlatform.WindowsEditor)
				m_instance = new SteamAchievementManger ();
			
			return m_instance;
		}
		
		//tests achievements for unlock conditions
		public void TestAchievements ()
		{
			if (!SteamManager.Initialized)
				return;
			
			if (m_achievements == null)
				return;
				
			//check conditions and unlock accordingly
			for (int i=0; i<m_achievements.Length; ++i) {
				if(m_achievements[i].EvaluateCondition()) {
					m_achievements[i].Unlock();
				}			
			}
		}
		
		//send init failure delegate calls
		public void SendInitFail()
		{
			if (OnInitFail != null)
				OnInitFail ();
		}
		//send init success delegate calls
		public void SendInitSuccess()
		{
			if (OnInitSuccess != null)
				OnInitSuccess ();
		}
		
		//initialize the manager (interface)
		public virtual void Initialize ()
		{

		}
		
		//gets the array of achievements
		public Achievement[] GetAchievements ()
		{
			return m_achievements;
		}
		
		//clear all achievements
		public void ClearAllAchievements ()
		{
			if (m_achievements != null) {
				for (int i = 0; i < m_achievements.Length; ++i) {
					m_achievements [i].Unlocked = false;
					m_achievements[i].Clear();
				}
			}
		}
	}
	
	// class to control steam achievements
	public class SteamAchievementManger : AchievementManager
	{	
		//steam delegates
		private Callback<UserStatsReceived_t> m_UserStatsReceived;
		private Callback<UserAchievementStored_t> m_UserAchievementStored;

		private bool bInit = true;
		
		//Constructor to initialize callbacks
		public SteamAchievementManger () : base ()
		{
			bInit = true;
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create (OnStatsReceived);
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create (OnAchievementStored);
		}

		//gets the available stats
		public override void Initialize ()
		{
			//if we aren't initialized, don't attempt anything
			if (!SteamManager.Initialized)
			{
				SendInitFail ();
				return;
			}
			SteamUserStats.RequestCurrentStats();
		}
		
		//called when achievements update from steam, get unlocked state
		private void OnAchievementStored (UserAchievementStored_t pCallback) 
		{
			Debug.Log(pCallback.m_nGameID.ToString());
		}
		
		//called when steam is initialized; get achievements
		private void OnStatsReceived (UserStatsReceived_t pCallback) 
		{
			//we aren't initialized; exit
			if (!SteamManager.Initialized)
				return;

			if (bInit == true)
			{
				string[] inames = {"BREAKONTHROUGH", "THECABLEGUY", "THELIBRARIAN", "VACUUMSUCKS", 
				"DATADRIVENDEATH", "THEGREATESTFAN", "BROWNCOLLARWORKER", "THISONEGOESTO11", 
				"CARGOCULTISTS", "KEYACCOUNTMANAGER", "TAPPINGKILLEDMUSIC", "RERECORDINGKILLEDTAPE", 
				"WILDBUNCH", "DEARDOC", "MARATHONMAN", "VIRTUALFIREPLACE", "BASKETCASE", "READYORNOT", 
				"IMAFRAIDDAVE", "THEOTHERCABLEGUY", "THEPAPERBOY", "THEPAPERGIRL", "DASMODEL", "MAKINGIMPACT",
				"FLOORISLAVA", "ONEWAYTRIP", "WEAREINAHURRY", "RIESA"};
				
				m_achievements = new Achievement[inames.Length];
				
				for (uint i = 0; i< inames.Length; ++i)
				{
					string iname = inames[i];
					
					//get condition name (to avoid string name errors)
					string conditionstr = string.Format("{0}_CONDITION", iname).ToUpper();
					SteamAchievement newAch = new SteamAchievement(conditionstr);
					
					bool unlocked = false;
					SteamUserStats.GetAchievement(iname, out unlocked);
					newAch.ID = iname;
					newAch.Unlocked = unlocked;
					m_achievements[i] = newAch;
				}
				SendInitSuccess();
				this.bInit = false;
				m_inited = true;
			}
		}
	}
	
	//derived achievement manager for PS4
	public class PSAchievementManger : AchievementManager
	{
		public PSAchievementManger () : base () 
		{
		}
	}
}
