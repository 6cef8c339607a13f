/*
 * Forwards a press to the assigned onPress action and shows a label.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsButton : MonoBehaviour
{
    public Text label;
    public System.Action onPress;
    public void Press()
    {
        onPress();
    }

    public void SetLabel(string newLabel)
    {
        label.text = newLabel;
    }
}
