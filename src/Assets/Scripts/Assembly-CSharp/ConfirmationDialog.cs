/*
 * Shows one modal message with either Yes and No buttons or an Ok button, stores the caller's
 * callbacks, and runs the matching one when a button handler is called. Each button handler then
 * calls Hide. Hide turns all buttons and the container off and clears the static
 * isConfirmDialogShown flag that other code can read.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConfirmationDialog : Singleton<ConfirmationDialog>
{
    public GameObject container;
    public GameObject yesButton;
    public GameObject noButton;
    public GameObject okButton;
    public Text informationBox;

    private Action yesFunction;
    private Action noFunction;
    private Action okFunction;

    public static bool isConfirmDialogShown;

    private void Start()
    {
        // Starting hidden also resets the static flag.
        Hide();
    }

    public void ShowQuestion(string question, Action yesCallback, Action noCallback)
    {
        informationBox.text = question;
        yesFunction = yesCallback;
        noFunction = noCallback;
        container.SetActive(true);
        yesButton.SetActive(true);
        noButton.SetActive(true);

        isConfirmDialogShown = true;

        Sound.PlaySound("ui_question");
    }

    /// <summary>
    /// okCallback may be left out, because Ok checks for null before calling it.
    /// </summary>
    public void ShowInformation(string information, Action okCallback = null)
    {
        informationBox.text = information;
        okFunction = okCallback;
        container.SetActive(true);
        okButton.SetActive(true);

        isConfirmDialogShown = true;
    }

    public void Yes()
    {
        // Hide runs after the callback, so a dialog the callback opens through this same instance
        // is closed right away.
        yesFunction();
        Hide();
    }

    public void No()
    {
        noFunction();
        Hide();
    }

    public void Ok()
    {
        if (okFunction != null)
        {
            okFunction();
        }

        Hide();
    }

    public void Hide()
    {
        yesButton.SetActive(false);
        noButton.SetActive(false);
        okButton.SetActive(false);
        container.SetActive(false);

        isConfirmDialogShown = false;
    }
}
