using System;
using System.Text;
using Steamworks;
using UnityEngine;

class SteamManager : MonoBehaviour
{
	private static SteamManager m_instance;
	private static SteamManager Instance{
		get{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<SteamManager>();
				if (m_instance == null)
				{
                    m_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
				}
			}
			
			return m_instance;
		}
	}
	
	private bool m_bInitialized = false;
    public static bool Initialized {
        get {
            return Instance.m_bInitialized;
        }
    }

    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	static void SteamAPIDebugTextHook( int nSeverity, StringBuilder pchDebugText ) {
		Debug.LogWarning(pchDebugText);
	}

	void Awake() {
		if (m_instance != null)
		{
            Destroy(gameObject);

			return;
		}

        m_instance = this;
        DontDestroyOnLoad(gameObject);

		if( !Packsize.Test() ) {
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			
			// Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
			// remove steam_appid.txt from the game depot. steam_appid.txt is only there so that you can run
			// scenes from the Editor without restarting the game.
			if( SteamAPI.RestartAppIfNecessary(AppId_t.Invalid) ) {
				Application.Quit();
				return;
			}
		} catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/documentation/max_one_sentence#SteamAPI_Init
		m_bInitialized = SteamAPI.Init();
		if( !m_bInitialized ) {
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			return;
		}
		AchievementSystem.Managers.AchievementManager.GetInstance().Initialize();
	}

	// OnEnable is called when the Object is enabled, right after Awake().
	void OnEnable() {
		if (m_instance == null)
		{
			m_instance = this;
		}

		if (!m_bInitialized) {
			return;
		}

		if (m_SteamAPIWarningMessageHook == null) {
			// Set up our callback to receive warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to receive warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnDestroy is called when the Object is destroyed. This is later than FixedUpdate().
	void OnDestroy() {
		m_instance = null;

		if (!m_bInitialized) {
			return;
		}

		SteamAPI.Shutdown();
	}

	// Update is called every frame.
	void Update() {
		if (!m_bInitialized) {
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}

	public static void UnlockAchievement( string achi)
	{
        if (Initialized) {
            bool done = false;
            SteamUserStats.GetAchievement(achi, out done);
            if (!done) {
                if (!SteamUserStats.SetAchievement(achi)) {
                    Debug.LogError("Couldn't set Steam achi " + achi);
                } 
                else if ( !SteamUserStats.StoreStats() ) {
                    Debug.LogError("Couldn't store Steam achi " + achi);
                }
            } else {
                Debug.Log("User has already unlocked Steam achi " + achi);
            }
        }
	}

	public static void SaveToCloud()
	{
	}
}
