/*
 * Builds settings-menu rows at runtime by cloning inactive prefab templates, stacking them down a
 * parent and chaining keyboard navigation between them. Every Create method goes through
 * GetElement, which positions the clone, adds a "Blackout" overlay and links it to the static
 * prevElement so up/down moves between consecutive rows. Call ResetMenu before building a new
 * list, because prevElement carries over between calls. Settings-backed controls write their value
 * to Settings and flush on every change. They then invoke the caller's callback. Rows with two
 * navigable parts start a coroutine that copies the up/down links from one part to the other once
 * they exist.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

/// <summary>
/// Handles creation of menu elements.
/// </summary>
public class ElementCreator : Singleton<ElementCreator>
{
    // Object prefabs.
    public GameObject sliderObject;
    public GameObject toggleObject;
    public GameObject multiObject;
    public GameObject inputObject;
    public GameObject buttonObject;
    public GameObject saveSlotObject;
    public GameObject blackoutObject;

    // Positions for elements when we create them.
    public static float elementGapVertical = 0.083f;
    public static float elementGapHorizontal = -0.86f;
    /// <summary>
    /// Last row linked by GetElement; the next row is placed below it in navigation, and null makes
    /// the next row the default focus.
    /// </summary>
    public static PlayerInteraction prevElement;

    /// <summary>
    /// Templates are deactivated so that clones made by Instantiate start inactive; GetElement
    /// activates each clone only after positioning and parenting it.
    /// </summary>
    protected override void OnAwake()
    {
        sliderObject.SetActive(false);
        toggleObject.SetActive(false);
        multiObject.SetActive(false);
        inputObject.SetActive(false);
        buttonObject.SetActive(false);
        saveSlotObject.SetActive(false);
        blackoutObject.SetActive(false);
    }

    /// <summary>
    /// Points the up navigation of every PlayerInteraction under element at goBackTo, for example
    /// so pressing up from the top row returns to a tab or back button.
    /// </summary>
    public static void GoBackOnUp(GameObject element, PlayerInteraction goBackTo)
    {
        foreach (PlayerInteraction pi in element.GetComponentsInChildren<PlayerInteraction>())
        {
            pi.native.naviNextUp = goBackTo;
        }
    }

    /// <summary>
    /// The input row's navigable part is the child named "PrimaryInput"; it advances the row
    /// position by a full gap.
    /// </summary>
    public OptionsInput CreateInputBox(string label, Transform newParent, ref Vector3 elementPosition, string primaryKeyLabel, string secondaryKeyLabel,
        System.Action<Text> primaryCallback = null, System.Action<Text> secondaryCallback = null)
    {
        GameObject newButton = GetElement(inputObject, newParent, ref elementPosition, "PrimaryInput", 1);

        OptionsInput oi = newButton.GetComponent<OptionsInput>();
        oi.SetLabel(label);
        AddLocalize(oi.label.gameObject, label);
        oi.SetPrimary(primaryKeyLabel);
        oi.SetSecondary(secondaryKeyLabel);

        if (primaryCallback != null)
        {
            oi.onPrimaryKeyChange = primaryCallback;
        }

        if (secondaryCallback != null)
        {
            oi.onSecondaryKeyChange = secondaryCallback;
        }

        // Started by name, so renaming SetupInputBoxes breaks this call without a compile error.
        StartCoroutine("SetupInputBoxes", oi);

        return oi;
    }

    /// <summary>
    /// Polls once per second, up to 60 times, until the primary button has both up and down links.
    /// The down link is only assigned when the following row is created. Those links are then
    /// copied to the secondary button so both columns move to the same rows. On timeout, whatever
    /// links exist, possibly null, are still copied.
    /// </summary>
    private IEnumerator SetupInputBoxes(OptionsInput oi)
    {
        PlayerInteraction primaryPi = oi.primaryButton;
        PlayerInteraction secondaryPi = oi.secondaryButton;

        // Wait for the Next Down and Next Up to be set.
        int nullCount = 0;
        while ((primaryPi.native.naviNextDown == null || primaryPi.native.naviNextUp == null) && nullCount < 60)
        {
            primaryPi = oi.primaryButton;
            nullCount++;
            yield return new WaitForSeconds(1.0f);
        }

        secondaryPi.native.naviNextDown = primaryPi.native.naviNextDown;
        secondaryPi.native.naviNextUp = primaryPi.native.naviNextUp;

        yield return null;
    }

    public SaveSlot CreateSaveSlot(string label, Transform newParent, ref Vector3 elementPosition,
        System.Action<Text> pressCallback = null, System.Action<Text> deleteCallback = null)
    {
        // Save slots use a 1.2 gap multiplier, so each one sits 0.0996 below the previous row
        // instead of 0.083.
        GameObject newButton = GetElement(saveSlotObject, newParent, ref elementPosition, "SaveButton", 1.2f);

        SaveSlot ss = newButton.GetComponent<SaveSlot>();
        ss.saveLabel.text = label;
        AddLocalize(ss.saveLabel.gameObject, label);

        // The label is treated as a localization term; when a translation exists it replaces the
        // raw text, otherwise the label is shown as given.
        if(LocalizationManager.GetTermTranslation(ss.saveLabel.text) != string.Empty)
        {
            ss.saveLabel.text = LocalizationManager.GetTermTranslation(ss.saveLabel.text);
        }

        if (pressCallback != null)
        {
            ss.onPress = pressCallback;
        }

        if (deleteCallback != null)
        {
            ss.onDelete = deleteCallback;
        }

        return ss;
    }

    /// <summary>
    /// The slider control itself works in a normalized 0..1 range while Settings stores the real
    /// value between minValue and maxValue; the callback receives the normalized value.
    /// </summary>
    public OptionsSlider CreateSlider(string label, Transform newParent, ref Vector3 elementPosition, string settingsKey, float defaultValue, float minValue, float maxValue, string suffix, System.Action<float> callback = null)
    {
        GameObject o = GetElement(sliderObject, newParent, ref elementPosition, "Knob", 1f);

        OptionsSlider s = o.GetComponent<OptionsSlider>();
        s.minValue = minValue;
        s.maxValue = maxValue;
        s.SetDefaultValue(Mathf.Clamp(defaultValue, minValue, maxValue));
        s.suffix = suffix;
        s.onValueChanged = (float v) =>
        {
            // Converts the normalized knob position back to the real value, e.g. min 0, max 200, v
            // 0.25 gives 50.
            float castValue = Mathf.Lerp(minValue, maxValue, v);
            Settings.SetFloat(settingsKey, castValue);
            Settings.Flush();
            if (callback != null) callback(v);
        };

        // Reads the stored real value and maps it to 0..1, e.g. stored 50 with range 0..200 gives
        // 0.25. The Max guard avoids division by zero when min equals max, and Clamp01 keeps
        // out-of-range stored values on the track.
        float currentCastValue = Settings.GetFloatDefault(settingsKey, s.GetDefaultValue());
        float vbm = Mathf.Clamp01((currentCastValue - minValue) / Mathf.Max(maxValue - minValue, 0.000001f));
		
        // onValueChanged is already assigned, so this assignment also writes the current value
        // back to Settings and flushes.
        s.value = vbm;
        s.UpdateValueText();
        s.SetLabel(label);
        AddLocalize(s.text.gameObject, label);

        return s;
    }

    public OptionsToggle CreateToggle(string label, Transform newParent, ref Vector3 elementPosition,
        string settingsKey, bool defaultState, System.Action<bool> callback = null)
    {
        GameObject o = GetElement(toggleObject, newParent, ref elementPosition, "Toggle");

        OptionsToggle t = o.GetComponent<OptionsToggle>();
        t.onValueChanged = (bool v) =>
        {
            Settings.SetBool(settingsKey, v);
            Settings.Flush();
            if (callback != null) callback(v);
        };

        // Assigning isOn runs onValueChanged, so the loaded or default state is immediately
        // written back to Settings.
        t.isOn = Settings.GetBoolDefault(settingsKey, defaultState);
        t.SetLabel(label);
        AddLocalize(t.label.gameObject, label);

        return t;
    }

    public OptionsButton CreateButton(string label, Transform newParent, ref Vector3 elementPosition, System.Action callback = null, string interactionSound = null)
    {
        GameObject o = GetElement(buttonObject, newParent, ref elementPosition, "Button", 1f);

        OptionsButton b = o.GetComponent<OptionsButton>();
        b.onPress = callback;
        b.SetLabel(label);
        AddLocalize(b.label.gameObject, label);

        // The sound is only overridden when the button root carries a PlayerInteraction; a child
        // interaction keeps its own sound.
        if (interactionSound != null && o.GetComponent<PlayerInteraction>() != null)
        {
            o.GetComponent<PlayerInteraction>().interactionSound = interactionSound;
        }

        return b;
    }

    public OptionsMultiOption CreateMultiOption(string label, Transform newParent, ref Vector3 elementPosition, string settingsKey, int defaultSelection, 
        string[] options, System.Action<int> callback = null, bool localizeOptions = true, float backArrowX = 0.35f, string interactionSound = null)
    {
        // The right arrow is the navigation anchor for the row; the left arrow gets its links
        // later from SetupMultiOptionArrows.
        GameObject o = GetElement(multiObject, newParent, ref elementPosition, "Right Arrow", 1f);

        OptionsMultiOption mo = o.GetComponent<OptionsMultiOption>();
        mo.SetLabel(label);
        mo.isLocalized = localizeOptions;
        // SetElements must run before SetSelectedIndex, which reads the element count.
        mo.SetElements(options);
        // Assigned before the initial selection so the chosen index is saved to Settings straight
        // away.
        mo.valueChangedCallback = (int v) =>
        {
            Settings.SetInt(settingsKey, v);
            Settings.Flush();
            if (callback != null) callback(v);
        };		

		mo.SetBackArrow( backArrowX );
        
        // With an empty key the stored setting is not read and defaultSelection is used directly.
        if(settingsKey != string.Empty)
        {
            mo.SetSelectedIndex( Settings.GetIntDefault(settingsKey, defaultSelection) );
        }
        else
        {
            mo.SetSelectedIndex( defaultSelection );
        }

  

        AddLocalize(mo.text.gameObject, label);

        StartCoroutine("SetupMultiOptionArrows", mo);

        if(interactionSound != null && o.GetComponent<PlayerInteraction>() != null)
        {
            o.GetComponent<PlayerInteraction>().interactionSound = interactionSound;
        }

        return mo;
    }

    /// <summary>
    /// The blackout is instantiated and then snapped to the parent's world position and rotation,
    /// so the elementPosition argument only matters for the instant of creation.
    /// </summary>
    public GameObject CreateBlackout(Transform newParent, Vector3 elementPosition)
    {
        var o = GameObject.Instantiate(blackoutObject,
                        elementPosition,
                        Quaternion.identity, newParent);

        o.transform.position = newParent.transform.position;
        o.transform.rotation = newParent.transform.rotation;
        return o;
    }

    /// <summary>
    /// Same polling as SetupInputBoxes: waits up to 60 one-second steps for the right arrow to be
    /// linked, then gives the left arrow identical up/down targets.
    /// </summary>
    private IEnumerator SetupMultiOptionArrows(OptionsMultiOption o)
    {
        PlayerInteraction leftArrowPi = o.leftArrow.GetComponent<PlayerInteraction>();
        PlayerInteraction rightArrowPi = o.rightArrow.GetComponent<PlayerInteraction>();

        // Wait for the Next Down and Next Up to be set.
        int nullCount = 0;
        while ((rightArrowPi.native.naviNextDown == null || rightArrowPi.native.naviNextUp == null) && nullCount < 60)
        {
            rightArrowPi = o.rightArrow.GetComponent<PlayerInteraction>();
            nullCount++;
            yield return new WaitForSeconds(1.0f);
        }

        leftArrowPi.native.naviNextDown = rightArrowPi.native.naviNextDown;
        leftArrowPi.native.naviNextUp = rightArrowPi.native.naviNextUp;

        yield return null;
    }

    /// <summary>
    /// Pass the menu's entry control to make the first new row link up to it, or null to make the
    /// first new row the default focus.
    /// </summary>
    public void ResetMenu(PlayerInteraction rootMenu = null)
    {
        prevElement = rootMenu;
    }

    /// <summary>
    /// Expects a direct child named "Blackout", as created by GetElement, and toggles that child's
    /// first child. Every PlayerInteraction under parent becomes unselectable while blacked out, so
    /// navigation skips the row.
    /// </summary>
    public static void SetBlackout(GameObject parent, bool isBlackedout)
    {
        GameObject blackout = parent.transform.FindChild("Blackout").gameObject;
        blackout.transform.GetChild(0).gameObject.SetActive(isBlackedout);
        foreach (PlayerInteraction pic in parent.transform.GetComponentsInChildren<PlayerInteraction>())
        {
            pic.selectable = !isBlackedout;
        }
    }

    /// <summary>
    /// Instantiates goOrig under newParent, moves elementPosition down when needed, and adds a
    /// blackout overlay. It then finds the row's navigable PlayerInteraction and links it below
    /// prevElement. elementPosition is passed by ref so successive calls stack rows.
    /// </summary>
    private GameObject GetElement(GameObject goOrig, Transform newParent, ref Vector3 elementPosition, string playerInteractionObjectName, float gapMultiplier = 1f)
    {
        GameObject newButton = GameObject.Instantiate(goOrig);
        newButton.transform.parent = newParent;
        newButton.transform.localScale = Vector3.one;
        newButton.transform.localRotation = Quaternion.identity;

        // If this is the first item in the list, don't move it on down.
        if (newParent.childCount > 1)
        {
            elementPosition -= elementGapVertical * gapMultiplier * Vector3.up;
        }

        newButton.transform.localPosition = elementPosition;
        newButton.SetActive(true);

        // The overlay is a child of the new row, not of newParent, so it does not affect the child
        // count used above.
        GameObject blackout = CreateBlackout(newButton.transform, newButton.transform.position);
        blackout.transform.name = "Blackout";
        SetBlackout(newButton, false);

        // Attach the newly created button to the previous button so that
        // when you're in the "knob" slider it can move to the next, or if
        // it's at the top/bottom it'll go there.

        PlayerInteraction newInteraction = newButton.GetComponent<PlayerInteraction>();

        // When the root has no PlayerInteraction, the child with the given name is used; if
        // several match, the last one found wins.
        if(newInteraction == null)
        {
            // Search the children of the object we instantiated for a 
            //   player interaction with the name specified.
            PlayerInteraction[] childInteractions = newButton.transform.GetComponentsInChildren<PlayerInteraction>();
            for(int i = 0; i < childInteractions.Length; i++)
            {
                if(childInteractions[i].transform.name == playerInteractionObjectName)
                {
                    newInteraction = childInteractions[i];
                }
            }
        }

        // Without an interaction the row is still returned, but prevElement is left unchanged, so
        // the next row links to the row above this one.
        if(newInteraction == null)
        {
            Debug.LogError(newButton.name + " has no player interaction for menu. Searching player interaction object named " + playerInteractionObjectName, newButton);
            return newButton;
        }

        // The first row of a list becomes the default focus with priority 1; later rows get a
        // two-way up/down link with the previous row.
        if (prevElement == null)
        {
            newInteraction.native.isDefaultFocus = true;
            newInteraction.native.priority = 1;
        }
        else
        {

            if (newInteraction != null)
            {
                newInteraction.native.naviNextUp = prevElement;
            }

            if (prevElement != null)
            {
                prevElement.native.naviNextDown = newInteraction;

            }
        }

        prevElement = newInteraction;

        return newButton;
    }

    /// <summary>
    /// Ensures the label object has a Localize component and sets its term to the given key,
    /// reusing an existing component if present.
    /// </summary>
    private void AddLocalize(GameObject label, string localizeName)
    {
        if (label.gameObject.GetComponent<Localize>() == null)
        {
            label.gameObject.AddComponent<Localize>();
        }
        label.GetComponent<Localize>().mTerm = localizeName;
    }

    /// <summary>
    /// Adds half a row gap, e.g. 0.0415, without creating an element; the next GetElement call
    /// moves down by its own gap on top of this.
    /// </summary>
    public void CreateVerticalGap(ref Vector3 elementPosition)
    {
        elementPosition -= elementGapVertical * Vector3.up * 0.5f;
    }

    /// <summary>
    /// Every PlayerInteraction under element shares the same tooltip box. The text is translated
    /// once here, so a later language change does not update it.
    /// </summary>
    public static void SetTooltip(GameObject element, Text tooltipBox, string tooltipText)
    {
        PlayerInteraction[] pis = element.GetComponentsInChildren<PlayerInteraction>();

        for(int i = 0; i < pis.Length; i++)
        {
            pis[i].native.tooltipTextbox = tooltipBox;
            pis[i].native.tooltipText = LocalizationManager.GetTermTranslation(tooltipText);
        }
    }
}
