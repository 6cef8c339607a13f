/*
 * Wraps a GeneralInteraction slider whose value is a 0..1 completion fraction and shows it as a
 * whole number between minValue and maxValue plus a suffix. Update watches the slider each frame
 * and raises onValueChanged when the fraction changes, whether from dragging or from the value
 * setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsSlider : MonoBehaviour
{
    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Text valueText;
    public GeneralInteraction slider;

    public float minValue;
    public float maxValue;

    /// <summary>
    /// Stored as given, in the real min..max range, while value is normalized 0..1.
    /// </summary>
    float defaultValue;
    public System.Action<float> onValueChanged;

    float prevValue;
    public string suffix = string.Empty;


    public void SetDefaultValue(float valueBetweenMinMax)
    {
        defaultValue = valueBetweenMinMax;
    }

    public float GetDefaultValue()
    {
        return defaultValue;
    }

    public float value
    {
        get
        {
            return slider.GetCompletionPercentage();
        }
        set
        {
            slider.SetValue(value);
            // The assigned value also becomes the slider's initial position, and the change is
            // reported at once, before Update sees it.
            slider.initialPos = value;
            ValueChanged();
        }
    }

    private void ValueChanged()
    {
        if(onValueChanged != null)
        {
            onValueChanged(value);
        }
        UpdateValueText();
    }

    public void UpdateValueText()
    {
        // The displayed number is truncated, e.g. range 0..200 at 0.333 shows 66.
        valueText.text = ((int)Mathf.Lerp(minValue, maxValue, value)) + suffix;
    }

    void Update()
    {
        if(prevValue != value)
        {
            ValueChanged();
            prevValue = value;
        }
    }

    public void SetLabel(string newLabel)
    {
        text.text = newLabel;
    }
}
