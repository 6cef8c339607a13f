/*
 * Shows a world-space help prompt for one input action, with a keyboard/mouse panel and a joypad
 * panel under the first child, and fades it in or out by changing sprite alpha. Awake finds the
 * panels and fills the keyboard text from the cInput bindings through GetText and
 * HandleSpecialCases. Update opens or closes the prompt by player distance and pulses the text
 * color. It also swaps panels when the last used controller changes, and closes the prompt on the
 * action's button press, on a rift transition, or under any hand control mode other than none.
 * Show and Hide switch between the ScaleUp and ScaleDown coroutines, and the scalingUp and
 * scalingDown flags keep the distance checks from restarting a fade that is already running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class TutorialPopUp : MonoBehaviour
{
    /// <summary>
    /// When set, Awake starts the prompt invisible: texts disabled, sprite alpha 0, container
    /// inactive and showing false.
    /// </summary>
    public bool startHidden;
    /// <summary>
    /// When set, Update opens the prompt when the player is closer than minActivationDistance world
    /// units and closes it when farther; at exactly that distance neither happens.
    /// </summary>
    public bool activateByDistance;
    public float minActivationDistance = 2f;
    /// <summary>
    /// Lets a press of the bound cInput button close the prompt while it is showing.
    /// </summary>
    public bool hideOnPress = true;

    private GameObject helpMessageKBM;
    private GameObject helpMessageJOY;
    private GameObject helpMessageContainer;
    private SpriteRenderer joyActionSprite;
    private SpriteRenderer kbmActionSprite;

    
    private const float popUpSpeed = 3f;
    private const float popDownSpeed = 5f;
    
    /// <summary>
    /// scalingUp and scalingDown are true only while the matching coroutine runs; Update reads them
    /// so it does not restart a fade every frame.
    /// </summary>
    private bool scalingUp;
    private bool scalingDown;
    /// <summary>
    /// Set only by HidePermanently; it blocks distance activation and the panel setup in Show, and
    /// makes ScaleDown deactivate the whole GameObject.
    /// </summary>
    private bool permanentHiding;
    /// <summary>
    /// Gates the per-frame work in Update; set by Awake or a Show call that gets past its checks,
    /// cleared by every hide path.
    /// </summary>
    public bool showing;

    /// <summary>
    /// Base cInput action name; GetText prefixes it with "KBM " to look up keyboard bindings, while
    /// Update polls it unprefixed for hideOnPress.
    /// </summary>
    public string buttonActionName;
    /// <summary>
    /// The keyboard text pulses between these two colors while showing.
    /// </summary>
    private Color color1 = Color.white;
    private Color color2 = new Color(0.4857f, 0.3816f, 0.1327f, 1f);

    /// <summary>
    /// Controller seen on the previous showing frame; a change triggers Show so the matching panel
    /// is swapped in.
    /// </summary>
    private ControlMethod.Controller lastController;

    Text kbmUIText;
    Text joyUIText;

    public Sprite tutorialActionSprite;
    public Sprite tutorialActionSpriteKBM;

    /// <summary>
    /// currentButtonAnims holds indices into buttonAnims to enable on the joypad panel; values that
    /// match no index are ignored.
    /// </summary>
    public GameObject[] buttonAnims;
    public int[] currentButtonAnims;
    public enum ButtonAnimType { ROTATE_OBJECT, MOUSE_MOVEMENT, INVENTORY, PERSON_READ, THROW_OBJECT, USE_OBJECT } // indices into buttonAnims

    /// <summary>
    /// Expects child 0 to hold children named JOY and KBM, each with a Text below it and a
    /// TutorialImage child with a SpriteRenderer; if one is missing, the lookup fails here with an
    /// exception.
    /// </summary>
    void Awake()
    {
        helpMessageContainer = transform.GetChild(0).gameObject;
        helpMessageJOY = helpMessageContainer.transform.FindChild("JOY").gameObject;
        helpMessageKBM = helpMessageContainer.transform.FindChild("KBM").gameObject;

        kbmUIText = helpMessageKBM.GetComponentInChildren<Text>();
        joyUIText = helpMessageJOY.GetComponentInChildren<Text>();

        kbmActionSprite = helpMessageKBM.transform.FindChild("TutorialImage").GetComponent<SpriteRenderer>();
        joyActionSprite = helpMessageJOY.transform.FindChild("TutorialImage").GetComponent<SpriteRenderer>();

        kbmUIText.text = kbmUIText.text.ToLower();
        joyUIText.text = joyUIText.text.ToLower();

        if (startHidden)
        {
            joyUIText.enabled = kbmUIText.enabled = showing = false;
            SetIntensity(0f);
            helpMessageContainer.SetActive(false);
        }
        else
        {
            showing = true;
        }


        // Runs after the startHidden branch, so the binding names are filled in whether or not the
        // prompt starts hidden.
        SetTexts(buttonActionName, buttonActionName);
    }

    /// <summary>
    /// Writes the keyboard bindings found by GetText into the keyboard text and clears the joypad
    /// text.
    /// </summary>
    public void SetTexts(string kbmText, string joyText)
    {
        this.kbmUIText.text = GetText("KBM ");
        this.joyUIText.text = string.Empty;
    }

    void ReplaceActionTexts()
    {
        if (!string.IsNullOrEmpty(buttonActionName))
        {
            kbmUIText.text = kbmUIText.text.Replace("kbmaction", GetText("KBM ")).ToLower();
            joyUIText.text = joyUIText.text.Replace("joyaction", GetText("JOY ")).ToLower();
        }
        else if (showing)
        {
            Debug.LogWarning("Trying to open tutorial pop up for null button", gameObject);
        }
    }

    /// <summary>
    /// Reads cInput binding slots 1 and 2 for prefix plus buttonActionName, skips slots reported as
    /// "None", makes each name readable through HandleSpecialCases and joins them with " / ". For
    /// example, with buttonActionName "Use" the looked-up key is "KBM Use"; slots "Mouse0" and
    /// "None" give "Left Mouse", and two "None" slots give an empty string.
    /// </summary>
    string GetText(string prefix)
    {
        string text = string.Empty;

        for (int i = 1; i < 3; i++)
        {
            string foundText = cInput.GetText(prefix + buttonActionName, i);

            if (foundText != "None")
            {
                if (text != string.Empty)
                {
                    text += " / ";
                }

                text += HandleSpecialCases(foundText);
            }
        }
        return text;
    }

    /// <summary>
    /// Maps raw cInput key and axis names to short on-screen labels; the JoystickButtonN form and
    /// the Joystick1–4 forms of a button share one label, as do the Joy and Joy1–4 forms of an
    /// axis. Null and any name without a case come back unchanged, so "Space" stays "Space".
    /// </summary>
    public static string HandleSpecialCases(string text)
    {
        if (text != null)
        {
            switch (text)
            {
                case "Mouse0": return "Left Mouse";
                case "Mouse1": return "Right Mouse";
                case "Mouse2": return "Middle Mouse";

                case "Mouse Wheel Up": return "M. Wheel Up";
                case "Mouse Wheel Down": return "M. Wheel Down";

                case "JoystickButton0":
                case "Joystick1Button0":  
                case "Joystick2Button0":
                case "Joystick3Button0":
                case "Joystick4Button0": return "A Button ";
                case "JoystickButton1":
                case "Joystick1Button1":
                case "Joystick2Button1":
                case "Joystick3Button1":
                case "Joystick4Button1": return "B Button ";
                case "JoystickButton2":
                case "Joystick1Button2":
                case "Joystick2Button2":  
                case "Joystick3Button2":  
                case "Joystick4Button2": return "X Button ";
                case "JoystickButton3":
                case "Joystick1Button3":
                case "Joystick2Button3":
                case "Joystick3Button3":
                case "Joystick4Button3": return "Y Button ";
                case "JoystickButton6":
                case "Joystick1Button6":
                case "Joystick2Button6":
                case "Joystick3Button6":
                case "Joystick4Button6": return "Back Button ";
                case "JoystickButton7":
                case "Joystick1Button7":
                case "Joystick2Button7":
                case "Joystick3Button7":
                case "Joystick4Button7": return "Start Button ";
                case "JoystickButton8":
                case "Joystick1Button8":
                case "Joystick2Button8":
                case "Joystick3Button8":
                case "Joystick4Button8": return "L. Stick Press";
                case "JoystickButton9":
                case "Joystick1Button9":
                case "Joystick2Button9":
                case "Joystick3Button9":
                case "Joystick4Button9": return "R. Stick Press";
                case "JoystickButton4":
                case "Joystick1Button4":
                case "Joystick2Button4":
                case "Joystick3Button4":
                case "Joystick4Button4": return "L. Bumper";
                case "JoystickButton5":
                case "Joystick1Button5":
                case "Joystick2Button5":
                case "Joystick3Button5":
                case "Joystick4Button5": return "R. Bumper";
                case "Joy Axis 3-":
                case "Joy1 Axis 3-":
                case "Joy2 Axis 3-":
                case "Joy3 Axis 3-":
                case "Joy4 Axis 3-": return "L. Trigger Up";
                case "Joy Axis 9+":
                case "Joy1 Axis 9+":
                case "Joy2 Axis 9+":
                case "Joy3 Axis 9+":
                case "Joy4 Axis 9+": return "L. Trigger Down";
                case "Joy Axis 9-":
                case "Joy1 Axis 9-":
                case "Joy2 Axis 9-":
                case "Joy3 Axis 9-":
                case "Joy4 Axis 9-": return "L. Trigger Up";
                case "Joy Axis 10+":
                case "Joy1 Axis 10+":
                case "Joy2 Axis 10+":
                case "Joy3 Axis 10+":
                case "Joy4 Axis 10+": return "R. Trigger Down";
                case "Joy Axis 10-":
                case "Joy1 Axis 10-":
                case "Joy2 Axis 10-":
                case "Joy3 Axis 10-":
                case "Joy4 Axis 10-": return "R. Trigger Up";
                case "Joy Axis 2+":
                case "Joy1 Axis 2+":
                case "Joy2 Axis 2+":
                case "Joy3 Axis 2+":
                case "Joy4 Axis 2+": return "L. Stick Down";
                case "Joy Axis 2-":
                case "Joy1 Axis 2-":
                case "Joy2 Axis 2-":
                case "Joy3 Axis 2-":
                case "Joy4 Axis 2-": return "L. Stick Up";
                case "Joy Axis 1-":
                case "Joy1 Axis 1-":
                case "Joy2 Axis 1-":
                case "Joy3 Axis 1-":
                case "Joy4 Axis 1-": return "L. Stick Left";
                case "Joy Axis 1+":
                case "Joy1 Axis 1+":
                case "Joy2 Axis 1+":
                case "Joy3 Axis 1+":
                case "Joy4 Axis 1+": return "L. Stick Right";
                case "Joy Axis 4-":
                case "Joy1 Axis 4-":
                case "Joy2 Axis 4-":
                case "Joy3 Axis 4-":
                case "Joy4 Axis 4-": return "R. Stick Left";
                case "Joy Axis 4+":
                case "Joy1 Axis 4+":
                case "Joy2 Axis 4+":
                case "Joy3 Axis 4+":
                case "Joy4 Axis 4+": return "R. Stick Right";
                case "Joy Axis 5-":
                case "Joy1 Axis 5-":
                case "Joy2 Axis 5-":
                case "Joy3 Axis 5-":
                case "Joy4 Axis 5-": return "R. Stick Up";
                case "Joy Axis 5+":
                case "Joy1 Axis 5+":
                case "Joy2 Axis 5+":
                case "Joy3 Axis 5+":
                case "Joy4 Axis 5+": return "R. Stick Down";
                case "Joy Axis 6-":
                case "Joy1 Axis 6-":
                case "Joy2 Axis 6-":
                case "Joy3 Axis 6-":
                case "Joy4 Axis 6-": return "DPad Left";
                case "Joy Axis 6+":
                case "Joy1 Axis 6+":
                case "Joy2 Axis 6+":
                case "Joy3 Axis 6+":
                case "Joy4 Axis 6+": return "DPad Right";
                case "Joy Axis 7-":
                case "Joy1 Axis 7-":
                case "Joy2 Axis 7-":
                case "Joy3 Axis 7-":
                case "Joy4 Axis 7-": return "DPad Down";
                case "Joy Axis 7+":
                case "Joy1 Axis 7+":
                case "Joy2 Axis 7+":
                case "Joy3 Axis 7+":
                case "Joy4 Axis 7+": return "DPad Up";
            }
        }

        return text;
    }

	/// <summary>
	/// Order matters: the hand-control check returns before anything else, then distance may call
	/// Show or Hide, and only then does the showing block run, so a prompt opened by distance is
	/// pulsed and checked in the same frame.
	/// </summary>
	void Update ()
    {
        // Any hand control mode other than none suppresses the prompt; it is hidden once, and
        // nothing else here runs until the mode returns to none.
        if (Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none)
        {
            if (showing)
            {
                Hide();
            }

            return;
        }

        if (activateByDistance && !permanentHiding)
        {
            float d = Vector3.Distance(Player.instance.transform.position, transform.position);
            // The activeSelf and scaling checks keep Show or Hide from being called again every
            // frame while the container is already in the requested state.
            if (d < minActivationDistance && !helpMessageContainer.activeSelf && !scalingUp)
            {
                Show();
            }
            else if (d > minActivationDistance && helpMessageContainer.activeSelf && !scalingDown)
            {
                Hide();
            }
        }


        if (showing)
        {
            // |sin(3t)| sweeps 0 to 1 and back every π/3 ≈ 1.05 seconds; at t = 0.52 s it is close
            // to 1, so the text sits near color2.
            var intencity = Mathf.Abs(Mathf.Sin(Time.time * 3f));
            kbmUIText.color = Color.Lerp(color1, color2, intencity);

            // Calling Show again reruns the panel choice, so switching between joypad and
            // keyboard/mouse swaps the visible panel and restarts the fade-in.
            if (lastController != ControlMethod.instance.lastControllerUsed)
            {
                Show();
            }
            lastController = ControlMethod.instance.lastControllerUsed;


            // Polls the plain action name, not the "KBM "-prefixed key used for the text lookup.
            if (hideOnPress && buttonActionName != string.Empty && cInput.GetButtonDown(buttonActionName))
            {
                Hide();
            }

            if (Player.instance.IsRiftTransitioning())
            {
                Hide();
            }
        }

    }



    /// <summary>
    /// Returns early under any hand control mode. The container is activated whenever tutorials are
    /// on, even when permanently hidden; choosing the panel, setting sprites and starting ScaleUp
    /// happen only when not permanently hidden and tutorials are on.
    /// </summary>
    public void Show()
    {
        if (Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none)
        {
            return;
        }

        if (helpMessageContainer != null && GameplayMenu.tutorialOn)
        {
            helpMessageContainer.SetActive(true);
        }

        if (!permanentHiding && GameplayMenu.tutorialOn)
        {
            ControlMethod.instance.UpdateLastInput();

            if (tutorialActionSprite != null)
            {
                joyActionSprite.sprite = tutorialActionSprite;
                // The keyboard panel falls back to the joypad sprite when no keyboard sprite is
                // set.
                kbmActionSprite.sprite = tutorialActionSpriteKBM != null ? tutorialActionSpriteKBM : tutorialActionSprite;
            }
            else
            {
                Debug.LogError("Null sprites in TutorialPopUp!", gameObject);
            }
            helpMessageContainer.SetActive(true);

            // All button animations are turned off first, so only those listed in
            // currentButtonAnims end up on, and none for keyboard/mouse.
            for (int i = 0; i < buttonAnims.Length; i++)
            {
                buttonAnims[i].SetActive(false);
            }


            if (ControlMethod.instance.lastControllerUsed == ControlMethod.Controller.JOYPAD)
            {
                helpMessageJOY.SetActive(true);


                if (currentButtonAnims != null)
                {
                    for (int i = 0; i < buttonAnims.Length; i++)
                    {
                        for (int j = 0; j < currentButtonAnims.Length; j++)
                        {
                            if (i == currentButtonAnims[j])
                            {
                                buttonAnims[i].SetActive(true);
                            }   
                        }
                    }
                    
                }

                helpMessageKBM.SetActive(false);
            }
            else
            {
                helpMessageKBM.SetActive(true);
                helpMessageJOY.SetActive(false);
            }

            // The string overload of StopCoroutine only stops coroutines started by name, which is
            // why both fades are started with StartCoroutine(string).
            StopCoroutine("ScaleDown");

            scalingDown = false;
            // Unity cannot start a coroutine on an inactive GameObject, so the fade-in is skipped
            // then; the scale is reset to one before fading in.
            if (gameObject.activeInHierarchy)
            {
                transform.localScale = Vector3.one;
                StartCoroutine("ScaleUp");
            }

            showing = true;
        }
    }

    /// <summary>
    /// Cancels any fade-in and fades out; showing turns false at once so Update stops pulsing and
    /// polling, while the container stays active until ScaleDown ends.
    /// </summary>
    public void Hide()
    {
        StopCoroutine("ScaleUp");
        scalingUp = false;
        showing = false;
        StartCoroutine("ScaleDown");
    }

    /// <summary>
    /// Skips the fade: alpha drops to 0 and the container is deactivated in the same call.
    /// </summary>
    public void HideImmediately()
    {
        scalingUp = false;
        showing = false;

        SetIntensity(0f);
        if (helpMessageContainer != null)
        {
            helpMessageContainer.SetActive(false);
        }
    }

    /// <summary>
    /// The flag keeps later Show calls from opening the panels and makes ScaleDown deactivate this
    /// GameObject when the fade ends.
    /// </summary>
    public void HidePermanently()
    {
        permanentHiding = true;
        Hide();
    }

    /// <summary>
    /// Fades alpha from 1 to 0 over 0.65 seconds with SmoothStep easing; at t = 0.325 s the ratio
    /// is 0.5 and alpha is 0.5.
    /// </summary>
    IEnumerator ScaleDown()
    {
        scalingDown = true;

        float t = 0f;
        while (t < 0.65f)
        {
            t += Time.deltaTime;

            float value = Mathf.SmoothStep(1f, 0f, t / 0.65f);

            SetIntensity(value);

            yield return null;
        }
        // Forces the exact end value, then deactivates the container, and with permanentHiding the
        // whole object; the texts are disabled last because SetIntensity does not touch them.
        SetIntensity(0f);
        if (helpMessageContainer != null)
        {
            helpMessageContainer.SetActive(false);
        }

        if (permanentHiding)
        {
            gameObject.SetActive(false);
        }

        joyUIText.enabled = kbmUIText.enabled = false;

        scalingDown = false;
    }

    /// <summary>
    /// Enables the texts at once, then fades sprite alpha from 0 to 1 over the same 0.65 seconds,
    /// ending at exactly 1.
    /// </summary>
    IEnumerator ScaleUp()
    {
        scalingUp = true;

        joyUIText.enabled = kbmUIText.enabled = true;

        float t = 0f;
        while (t < 0.65f)
        {
            t += Time.deltaTime;

            float value = Mathf.SmoothStep(0f, 1f, t / 0.65f);

            SetIntensity(value);

            yield return null;
        }
        SetIntensity(1f);
        scalingUp = false;
    }

    /// <summary>
    /// Filled on the first SetIntensity call, including inactive children; renderers added under
    /// this object afterwards are not picked up.
    /// </summary>
    SpriteRenderer[] spriteRenderers;

    /// <summary>
    /// Sets only the alpha of each cached SpriteRenderer and keeps its RGB.
    /// </summary>
    void SetIntensity(float intensity)
    {
        if (spriteRenderers == null)
        {
            spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        }

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            Color newColor = spriteRenderers[i].color;
            newColor.a = intensity;
            spriteRenderers[i].color = newColor;
        }
    }
}
