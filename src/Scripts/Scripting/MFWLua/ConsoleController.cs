/*
 * Shows or hides the script console with the "Script Console" button, but only while
 * m_enableConsole and the "pollen_p_script_console" setting are both true. Showing disables player
 * controls and debug input and shows the cursor. Hiding reverses all three. While enabled, it
 * matches the console object's active state to m_visible every frame and refocuses the console
 * while it is visible. The object persists across scene loads.
 */
using UnityEngine;

public class ConsoleController : Singleton<ConsoleController> 
{
    public GameObject m_consoleGO;
    public bool m_visible;
    public Console m_console;

    // Workaround until I find out how to disable key repeating in Unity
    private bool m_acceptKeys = true;

    public bool m_enableConsole = true;

    // Use this for initialization
    void Start () 
    {
        DontDestroyOnLoad(this);
        
        // Applies the Inspector's starting visibility before any toggle happens.
        m_consoleGO.SetActive(m_visible);
    }

	// Update is called once per frame
	void Update () 
    {
        if (m_enableConsole && Settings.GetBool("pollen_p_script_console"))
        {
            if (m_acceptKeys)
            {
                if (cInput.GetButton("Script Console"))
                {
                    // Cleared on the first frame the button reads as held, so holding it down
                    // toggles only once.
                    m_acceptKeys = false;

                    if (m_visible)
                    {
                        m_visible = false;
                        Player.instance.SetControls(true);
                        DebugInputManager.debugInputEnabled = true;
                        Utils.ShowCursor(false);
                    }
                    else
                    {
                        m_visible = true;
                        Player.instance.SetControls(false);
                        DebugInputManager.debugInputEnabled = false;
                        Utils.ShowCursor(true);
                    }
                }
            }

            if (cInput.GetButtonUp("Script Console"))
            {
                // Only the release re-arms toggling, so each press flips m_visible exactly once.
                m_acceptKeys = true;
            }

            if (m_consoleGO != null)
            {
                m_consoleGO.SetActive(m_visible);

                if (m_visible)
                {
                    // Called on every visible frame, so focus keeps returning to the input field.
                    m_console.SetFocus();
                }
            }
        }
	}
}
