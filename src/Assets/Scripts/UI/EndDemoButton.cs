/*
 * Shows or hides an "end demo" menu entry, depending on whether the main menu is in its MainMenu
 * state and MegaPrefs holds the END_DEMO_OPTION key. Update re-runs the check whenever the game
 * state changes or the object is re-enabled. Showing the entry raises the play button and inserts
 * the entry between play and options in up/down navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EndDemoButton : MonoBehaviour
{
    public const string END_DEMO_OPTION = "pollen_p_show_enddemo_option";
    public PlayerInteraction interaction;
    public GameObject container;

    public PlayerInteraction playButton;
    public PlayerInteraction optionsButton;

    MainMenu.GameState prevGameState;
    /// <summary>
    /// Forces one Setup pass after each enable, even if the game state has not changed.
    /// </summary>
    bool doSetup = false;

    private void OnEnable()
    {
        doSetup = true;
    }

    private void Update()
    {
        if(Singleton<MainMenu>.instance != null)
        {
            if(Singleton<MainMenu>.instance.GetGameState() != prevGameState || doSetup)
            {
                Setup();
                prevGameState = Singleton<MainMenu>.instance.GetGameState();
                doSetup = false;
            }
        }
    }

    void Setup()
    {
        bool buttonOn = Singleton<MainMenu>.instance.GetGameState() == MainMenu.GameState.MainMenu
            && MegaPrefs.HasKey(END_DEMO_OPTION);

        SetButton(buttonOn);
    }

    void SetButton( bool enabled )
    {
        // With any reference missing, nothing is changed and the current layout stays as it is.
        if(interaction == null || container == null || playButton == null || optionsButton == null)
        {
            Debug.LogError("End Demo button cannot find interaction or container. Unassigned reference? Disabling the end demo button.");
            Debug.LogError("interaction=" + interaction + " container=" + container);
            return;
        }

        interaction.enabled = enabled;
        container.SetActive(enabled);

        // The play button sits at local y 0 when the entry is hidden and moves up 0.13 to make
        // room when it is shown.
        playButton.transform.localPosition = (!enabled ? 0f : 0.13f)*Vector3.up;

        if (enabled)
        {
            playButton.native.naviNextDown = interaction;
            optionsButton.native.naviNextUp = interaction;
        }
        else
        {
            playButton.native.naviNextDown = optionsButton;
            optionsButton.native.naviNextUp = playButton;
        }
    }
}
