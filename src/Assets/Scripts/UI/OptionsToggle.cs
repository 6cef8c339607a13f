/*
 * Shows an on/off state by activating the toggleOn object. Every assignment to isOn runs
 * onValueChanged, including assignments made while setting the control up.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsToggle : MonoBehaviour
{
    public Text label;
    public GameObject toggleOn;

    public System.Action<bool> onValueChanged;

    bool _isOn = true;
    public bool isOn
    {
        get
        {
            return _isOn;
        }
        set
        {
            _isOn = value;

            if (toggleOn != null)
            {
                toggleOn.SetActive(isOn);
            }
            if (onValueChanged != null)
            {
                onValueChanged(isOn);
            }
        }
    }

    /// <summary>
    /// Flips the state through the isOn setter, which already runs onValueChanged; the callback
    /// then runs again here.
    /// </summary>
    void Toggle()
    {
        isOn = !isOn;

        if (onValueChanged != null)
        {
            onValueChanged(isOn);
        }
    }

    public void SetLabel(string newLabel)
    {
        label.text = newLabel;
    }
}
