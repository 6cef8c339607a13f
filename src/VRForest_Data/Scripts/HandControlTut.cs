/*
 * Shows a localized hand tutorial prompt with the OK button hidden, then reveals the button and
 * stops updating once either hand's ray has stayed visible for more than 0.6 seconds without a
 * break.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandControlTut : MonoBehaviour
{
    float timer = 0;

    public Hand leftHand;
    public Hand rightHand;

    public GameObject okButton;
    public Text message;

    public void OnEnable()
    {
        message.text = I2.Loc.LocalizationManager.GetTermTranslation("tutorial_hand");
        okButton.SetActive(false);
    }

    void Update ()
    {
        if (leftHand.rayRenderer.enabled || rightHand.rayRenderer.enabled)
        {
            timer += Time.deltaTime;
            if (timer > 0.6f)
            {
                okButton.SetActive(true);
                this.enabled = false;
            }
        }
        else
        {
            // A frame with both rays hidden restarts the count from zero.
            timer = 0;
        }
	}
}
