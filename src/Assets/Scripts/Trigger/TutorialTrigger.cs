/*
 * Shows a tutorial prompt through the player whenever a qualifying object enters, or only the
 * first time when onlyOnce is set.
 */
using UnityEngine;

public class TutorialTrigger : TriggerBase
{
    public bool onlyOnce;

    /// <summary>
    /// Set on first show and never cleared here.
    /// </summary>
    bool isShown;

    public int[] buttonAnims;

    public Sprite tutorialActionSprite;
    public string kbmAction = "KBMACTION";
    public string joyAction = "JOYACTION";
    public string actionButton = "Button";

    public bool hideOnPress = true;

    public override void TriggerEnter(Collider other)
    {
        if (onlyOnce == false || isShown == false)
        {
            isShown = true;
            Player.instance.ShowTutorial(kbmAction, joyAction, actionButton, tutorialActionSprite, hideOnPress, buttonAnims);
        }
    }
}
