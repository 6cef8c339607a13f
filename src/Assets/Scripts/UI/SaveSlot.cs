/*
 * Holds one save-slot row with a press action and a delete action, both given the slot's label.
 * The delete button can be hidden, and SetNextInteraction links this slot down to the next control
 * and that control back up to it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SaveSlot : MonoBehaviour
{
    public Text saveLabel;
    public System.Action<Text> onPress;

    public System.Action<Text> onDelete;
    public PlayerInteraction saveButton;
    public PlayerInteraction deleteButton;

    public void Press()
    {
        // onPress and onDelete are called without a null check and must be assigned before the
        // buttons are used.
        onPress(saveLabel);
    }

    public void Delete()
    {
        onDelete(saveLabel);
    }

    public void SetLabel(string newLabel)
    {
        saveLabel.text = newLabel;
    }

    public void SetDeleteButton( bool enabled )
    {
        if (deleteButton != null)
        {
            deleteButton.transform.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Links both directions at once, so nextPi must not be null.
    /// </summary>
    public void SetNextInteraction( PlayerInteraction nextPi )
    {
        saveButton.native.naviNextDown = nextPi;
        nextPi.native.naviNextUp = saveButton;
    }
}
