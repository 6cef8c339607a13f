/*
 * Shows one option out of a list and steps through it with left and right arrows. SetSelectedIndex
 * is the single point of change. It reports the index to valueChangedCallback, refreshes the shown
 * text, and dims and disables an arrow at either end of the list. The text comes from localization
 * when isLocalized is set, with the raw entry as fallback. SetElements must be called before any
 * selection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class OptionsMultiOption : MonoBehaviour
{
    public System.Action<int> valueChangedCallback;
    public Text text;
    public Text optionText;
    List<string> elements;
    int selectedIndex;
    Localize localize;
    public Transform leftArrow;
    public Transform rightArrow;
    public bool isLocalized = true;

	/// <summary>
	/// X position of the left arrow, set by SetBackArrow; the starting value is replaced whenever
	/// SetBackArrow is called.
	/// </summary>
	float backArrowX = 0.5f;

    /// <summary>
    /// Selects the first entry equal to element; if none matches, the selection is left unchanged.
    /// </summary>
    public void SetSelectedElement( string element )
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if(elements[i] == element)
            {
                SetSelectedIndex(i);
                return;
            }
        }
    }

    void OnEnable()
    {
        Localize();
    }

    /// <summary>
    /// An out-of-range index falls back to 0, e.g. index 5 with three entries selects entry 0. The
    /// callback runs even when the index is unchanged, and at index 0 the left arrow is disabled.
    /// </summary>
    public void SetSelectedIndex(int index)
    {
        if (index < 0 || index >= elements.Count)
        {
            index = 0;
        }

        selectedIndex = index;

        if(valueChangedCallback != null)
        {
            valueChangedCallback(index);
        }

        Localize();
        SetArrowVisibility(leftArrow, index > 0);
        SetArrowVisibility(rightArrow, index < elements.Count - 1);
    }

    private void SetArrowVisibility( Transform arrowRoot, bool visible )
    {
        SpriteRenderer renderer = arrowRoot.GetComponentInChildren<SpriteRenderer>();
        if(renderer != null)
        {
            Color c = renderer.color;
            // A visible arrow is tinted 2 with alpha 1; a hidden one is tinted 0.5 with alpha 0.25
            // and also made unselectable.
            float highlight = visible == false ? 0.5f : 2f;
            c.r = highlight;
            c.g = highlight;
            c.b = highlight;
            c.a = visible == false ? 0.25f : 1f;
            renderer.color = c;   
        }

        PlayerInteraction interaction = arrowRoot.GetComponent<PlayerInteraction>();
        if(interaction != null)
        {
            interaction.selectable = visible;
        }

        // If this was the keyfocus, swap the keyfocus over to the other one.
        if (visible == false && MenuNavigation.keyFocus == interaction )
        {
            if(interaction == leftArrow.GetComponent<PlayerInteraction>())
            {
                MenuNavigation.keyFocus = rightArrow.GetComponent<PlayerInteraction>();
            }
            else
            {
                MenuNavigation.keyFocus = leftArrow.GetComponent<PlayerInteraction>();
            }
            
        }
    }

    /// <summary>
    /// Returns early before any elements are set or when the index is beyond the list. The Localize
    /// component on optionText is added on first use; an empty or missing translation falls back to
    /// the raw entry.
    /// </summary>
    private void Localize()
    {
        if(elements == null)
        {
            return;
        }

        if(elements.Count <= selectedIndex)
        {
            Debug.LogError("Invalid selected index in MultiOption: " + selectedIndex, this.gameObject);
            return;
        }

        if(isLocalized)
        {
            if(localize == null)
            {
                localize = optionText.gameObject.AddComponent<Localize>();
            }

            if(selectedIndex < 0 || selectedIndex >= elements.Count)
            {
                return;
            }

            string defaultPhrase = elements[selectedIndex];
            
            localize.mTerm = defaultPhrase;

            string localized = defaultPhrase;
            if (defaultPhrase != null && defaultPhrase != string.Empty)
			{
				localized = LocalizationManager.GetTermTranslation(defaultPhrase);
            }

            if (localized == string.Empty || localized == null)
            {
                optionText.text = elements[selectedIndex];
            }
            else
            {
                optionText.text = localized;
            }
        }
        else
        {
            optionText.text = elements[selectedIndex];
        }
    }

    /// <summary>
    /// Replaces the list with a copy of options; selectedIndex is kept, so callers select again
    /// afterwards.
    /// </summary>
    public void SetElements( string[] options )
    {
        if(elements!= null)
        {
            elements.Clear();
        }

        elements = new List<string>(options);
    }

    /// <summary>
    /// Prev and Next stop at the ends of the list instead of wrapping.
    /// </summary>
    public void Prev()
    {
        if(selectedIndex > 0)
        {
            SetSelectedIndex(selectedIndex - 1);
        }
    }

    public void Next()
    {
        if(selectedIndex < elements.Count - 1)
        {
            SetSelectedIndex(selectedIndex + 1);
        }
    }

    public void SetLabel( string newLabel )
    {
        text.text = newLabel;
    }

	/// <summary>
	/// Only the left arrow moves. The option text is then centred between the two arrows in world x
	/// and z, keeping its own height.
	/// </summary>
	public void SetBackArrow( float newX )
	{
		backArrowX = newX;
		leftArrow.transform.localPosition = new Vector3(backArrowX, leftArrow.localPosition.y, leftArrow.localPosition.z);

		// Recenter the option text.
		Vector3 newOptionPos = (rightArrow.position + leftArrow.position)*0.5f;
		optionText.transform.position = new Vector3( newOptionPos.x, optionText.transform.position.y, newOptionPos.z );
	}
}
