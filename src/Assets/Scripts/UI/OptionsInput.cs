/*
 * Holds one key-binding row with a primary and a secondary key. The raw key strings are stored
 * separately from the displayed text, which passes through TutorialPopUp.HandleSpecialCases.
 * Pressing either key invokes the matching callback with its label, so the handler can rewrite it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionsInput : MonoBehaviour
{
    public Text label;
    public Text primaryKeyLabel;
    public Text secondaryKeyLabel;

    public System.Action<Text> onPrimaryKeyChange;
    public System.Action<Text> onSecondaryKeyChange;

    string primaryKey;
    string secondaryKey;

    public PlayerInteraction primaryButton;
    public PlayerInteraction secondaryButton;

    public string GetPrimaryKey()
    {
        return primaryKey;
    }

    public string GetSecondaryKey()
    {
        return secondaryKey;
    }

    /// <summary>
    /// Invoked without a null check, so onPrimaryKeyChange must be assigned before the primary
    /// button is pressed; the same applies to SecondaryKey.
    /// </summary>
    public void PrimaryKey()
    {
        onPrimaryKeyChange(primaryKeyLabel);
    }

    public void SecondaryKey()
    {
        onSecondaryKeyChange(secondaryKeyLabel);
    }

    public void SetLabel(string labelText)
    {
        label.text = labelText;
    }

    public void SetPrimary(string primaryKeyText)
    {
        primaryKey = primaryKeyText;
        primaryKeyLabel.text = TutorialPopUp.HandleSpecialCases(primaryKeyText);
    }

    public void SetSecondary(string secondaryKeyText)
    {
        secondaryKey = secondaryKeyText;
        secondaryKeyLabel.text = TutorialPopUp.HandleSpecialCases(secondaryKey);
    }
}
