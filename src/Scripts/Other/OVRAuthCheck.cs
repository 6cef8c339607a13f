/*
 * Asks the Oculus platform whether the user owns the app, and quits when the check returns an
 * error. On success this component disables itself, and OnDisable then enables the listed
 * behaviours. An empty appId counts as success without any check. Update pumps platform callbacks
 * until the reply arrives.
 */
using UnityEngine;

// requires Oculus platform SDK
public class OVRAuthCheck : MonoBehaviour
{
	public string appId;
	public MonoBehaviour[] enableOnSuccess;

	private bool success;

	void Start()
    {
        if (string.IsNullOrEmpty(appId))
        {
            success = true;
            enabled = false;
            return;
        }
        Oculus.Platform.Core.Initialize(appId);
        Oculus.Platform.Entitlements.IsUserEntitledToApplication().OnComplete(EntitlementChecked);
	}

    void OnDisable()
    {
        if (success)
        {
            for (int i = 0; i < enableOnSuccess.Length; i++)
                enableOnSuccess[i].enabled = true;
        }
    }

    void Update()
	{
		Oculus.Platform.Request.RunCallbacks();
	}

    void EntitlementChecked(Oculus.Platform.Message msg)
    {
        if (!msg.IsError)
        {
            Debug.Log("User OK");
            success = true;
            enabled = false;
        }
        else
        {
            Debug.Log("User BAD");
            Application.Quit();
        }
    }
}
