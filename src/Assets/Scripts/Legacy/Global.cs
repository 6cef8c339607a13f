/*
 * Keeps game-wide static flags, runs a per-scene Lua script on each scene load, and logs a
 * hardware report once at startup, also sending part of it as an analytics event. Awake subscribes
 * to scene loads, and Start marks the object persistent so that subscription outlives the first
 * scene. Update flips the gender flag when a debug key combination is pressed.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.VR;


// Magic object that doesn't get destroyed between scenes, and
// stores various global variables relating to status/progress of the game, scene management, etc.
public class Global : MonoBehaviour {
	/// <summary>
	/// Static, so one value is shared by all code regardless of scene; Update flips it on Shift+G.
	/// </summary>
	public static bool isFemale = false;
	public static bool isPatient = false;

    void Awake()
    {
        // Subscribing in Awake registers the handler before Start runs, so every later scene load
        // triggers a script run.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        LUAScriptEngine.ScriptEngine sE = LUAScriptEngine.ScriptEngine.GetInstace();
        // Takes the name from the active scene rather than from the loaded scene argument; for
        // example, active scene "Menu" runs the script file named "Menu".
        string sceneName = SceneManager.GetActiveScene().name;
        sE.RunScriptFromFile(sceneName);
    }

    // Use this for initialization
    void Start () {
		// Without this the object, and with it the scene-load subscription, would be destroyed on
		// the next scene change.
		DontDestroyOnLoad(this);
		OutputSystemInformation();
        // Update checks the same key and modifier pair, so both calls must use matching codes.
        DebugInputManager.RequestKeyCode(KeyCode.G, this, KeyCode.RightShift, "Switch gender");
    }

	// Dump system configuration when the game is run
	private void OutputSystemInformation()
	{
		StringBuilder toOutput = new StringBuilder();
		// Builds one multi-line text block, section headers followed by name: value lines, so the
		// log gets a single message.
		toOutput.Append("COMMON\n").Append("\n");
		toOutput.Append("======").Append("\n");
		toOutput.Append(Application.productName + " v" + Application.version
			+ " by " + Application.companyName + " (" + Application.genuineCheckAvailable + " " + Application.genuine + ")").Append("\n");

		toOutput.Append("unityVersion: " + Application.unityVersion).Append("\n");
        toOutput.Append("systemLanguage: " + Application.systemLanguage).Append("\n");
		toOutput.Append("platform: " + Application.platform).Append("\n");
		toOutput.Append("operatingSystem: " + SystemInfo.operatingSystem).Append("\n");
		toOutput.Append("processorType: " + SystemInfo.processorType + " (" + SystemInfo.processorCount + " cores)").Append("\n");
		toOutput.Append("systemMemorySize: " + SystemInfo.systemMemorySize).Append("\n");

		toOutput.Append(string.Empty).Append("\n");

		toOutput.Append("GRAPHICS").Append("\n");
		toOutput.Append("========").Append("\n");
		toOutput.Append("graphicsDeviceId: " + SystemInfo.graphicsDeviceID).Append("\n");
		toOutput.Append("graphicsDeviceName: " + SystemInfo.graphicsDeviceName).Append("\n");
		toOutput.Append("graphicsDeviceType: " + SystemInfo.graphicsDeviceType).Append("\n");
		toOutput.Append("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor + " (" + SystemInfo.graphicsDeviceVendorID + ")").Append("\n");
		toOutput.Append("graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion).Append("\n");
		toOutput.Append("graphicsMemorySize: " + SystemInfo.graphicsMemorySize).Append("\n");
		toOutput.Append("graphicsMultiThreaded: " + SystemInfo.graphicsMultiThreaded).Append("\n");
		toOutput.Append("graphicsShaderLevel: " + SystemInfo.graphicsShaderLevel).Append("\n");
		toOutput.Append("npotSupport: " + SystemInfo.npotSupport).Append("\n");
		toOutput.Append("supportedRenderTargetCount: " + SystemInfo.supportedRenderTargetCount).Append("\n");
		toOutput.Append("supportsComputeShaders: " + SystemInfo.supportsComputeShaders).Append("\n");
		toOutput.Append("supportsInstancing: " + SystemInfo.supportsInstancing).Append("\n");
		toOutput.Append("supportsSparseTextures: " + SystemInfo.supportsSparseTextures).Append("\n");
		toOutput.Append("currentResolution: " + Screen.currentResolution).Append("\n");
		toOutput.Append("dpi: " + Screen.dpi).Append("\n");
		toOutput.Append("fullScreen: " + Screen.fullScreen).Append("\n");

        // Stays empty when no joystick is reported; otherwise takes the last name, provided the
        // first entry is not null. For example, names {"", "Pad"} yield "Pad".
        string controllerInUse = string.Empty;
        if (Input.GetJoystickNames().Length > 0 && Input.GetJoystickNames()[0] != null)
        {
            controllerInUse = Input.GetJoystickNames()[Input.GetJoystickNames().Length - 1];
        }
        // Analytics for hardware configuration
        string eventName = "gpuInfo";
		// Sends a separate, smaller hardware and VR summary to Unity Analytics; the text report is
		// logged regardless of this outcome.
		AnalyticsResult result = Analytics.CustomEvent(eventName, new Dictionary<string, object>
		{
            {"gpuDevice", SystemInfo.graphicsDeviceName},
			{"gpuMemory", SystemInfo.graphicsMemorySize},
			{"gpuVersion", SystemInfo.graphicsDeviceVersion},
            {"resolutionWidth", Screen.width},
            {"resolutionHeight", Screen.height},
            {"vr", VRDevice.isPresent},
            {"vrDevice", VRDevice.model},
            {"language", Application.systemLanguage.ToString()},
            {"controller", controllerInUse},
        });
		// A failed send is only logged and does not stop the report below.
		if (result != AnalyticsResult.Ok)
		{
			Debug.Log("Unable to gather gpuInfo: " + result);
		}

		Debug.Log(toOutput.ToString());
	}

    // Update is called once per frame
    void Update () {
        // Toggles once per key-down frame, so holding the keys flips the flag only once.
        if (DebugInputManager.GetKeyDown(KeyCode.G, this, KeyCode.RightShift))
            isFemale = !isFemale;
    }
}
