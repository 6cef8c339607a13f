/*
 * Builds the control-binding tab for either keyboard and mouse or gamepad, chosen by isKBM when
 * the menu is created on awake. Look options come first, followed by one input box per action,
 * named through GetActionName with a "KBM " or "JOY " prefix. Clicking a box starts a cInput key
 * scan through InputBoxAction and remembers the action and slot. LateUpdate watches
 * cInput.scanning and, on the first frame after a scan ends, calls UpdateInputLabels. That method
 * warns when the new key is already shown on a box and then reloads every label from cInput.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class InputMenu : Singleton<InputMenu> {

    /// <summary>
    /// Set while cInput is scanning and cleared one LateUpdate after the scan ends. InputBoxAction
    /// uses it to refuse new scans in that gap, and OnAwake resets it because the field is static.
    /// </summary>
    public static bool wasScanning = false;

    public PlayerInteraction menuTab;

    private Transform optionParent;

    /// <summary>
    /// Parallel lists: CreateNewInputBox adds to both together, so inputs[i] is the box for the
    /// action inputNames[i], and UpdateInputLabels depends on that pairing.
    /// </summary>
    private List<OptionsInput> inputs = new List<OptionsInput>();
    private List<string> inputNames = new List<string>();

    /// <summary>
    /// Read only while the menu is built on awake, so changing it later does not rebuild the
    /// options or rename the actions.
    /// </summary>
    public bool isKBM = true;

    /// <summary>
    /// Defaults for the mouse range, which the pollen_p_min_mousesensitivity and
    /// pollen_p_max_mousesensitivity settings can override. The gamepad range has no such override.
    /// </summary>
    public const float minMouseSensitivity = 0.1f;
    public const float maxMouseSensitivity = 2f;
    public const float minGamepadSensitivity = 0.4f;
    public const float maxGamepadSensitivity = 5f;

    private Vector3 elementPosition = Vector3.zero;

    /// <summary>
    /// The action and slot (1 primary, 2 secondary) of the last scan started; an empty lastAction
    /// means no new key is waiting to be checked.
    /// </summary>
    private int lastInputId;
    private string lastAction = string.Empty;

    protected override void OnAwake() {
        Debug.Log("Initialize input settings...");

        wasScanning = false;
        TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);
        CreateOptionsMenu();
    }

    /// <summary>
    /// Refreshes labels each time the tab is shown, so they match cInput after bindings have
    /// changed while the tab was hidden.
    /// </summary>
    private void OnEnable() {
        UpdateInputLabels();
    }

    private void CreateOptionsMenu() {

        //Reset the manu
        Singleton<ElementCreator>.instance.ResetMenu();

        // The tab menu is hidden while the confirmation dialog is open, and both answers show it
        // again. Only a confirmed answer resets cInput and reloads the labels.
        var option = Singleton<ElementCreator>.instance.CreateButton("Reset to Defaults", optionParent, ref elementPosition, delegate {
            Singleton<TabsMenu>.instance.Hide();
            Singleton<ConfirmationDialog>.instance.ShowQuestion(LocalizationManager.GetTermTranslation("Popup: Revert inputs confirmation"), delegate {
                cInput.ResetInputs();
                UpdateInputLabels();
                Singleton<TabsMenu>.instance.Show();
            }, () => Singleton<TabsMenu>.instance.Show());
        }, "none");
        ElementCreator.GoBackOnUp(option.gameObject, menuTab);

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        if (isKBM) {
            // Creates an invert y option

            Singleton<ElementCreator>.instance.CreateToggle("Invert Y", optionParent, ref elementPosition, "pollen_inverty", false, (bool v) => {
                Player.instance.SetInvertMouseY(v);
            });

            // Creates an invert x option
            Singleton<ElementCreator>.instance.CreateToggle("Invert X", optionParent, ref elementPosition, "pollen_invertx", false, (bool v) => {
                Player.instance.SetInvertMouseX(v);
            });

            // Mouse smoothing
            Singleton<ElementCreator>.instance.CreateToggle("Mouse Smoothing", optionParent, ref elementPosition, "pollen_mousesmooth", true, (bool v) => {
                if (Player.instance != null) {
                    SimpleMouseRotator[] mouselooks = Player.instance.GetComponentsInChildren<SimpleMouseRotator>(true);
                    if (mouselooks != null) {
                        foreach (SimpleMouseRotator rotator in mouselooks) {
                            if (rotator != null) {
                                rotator.smooth = v;
                            }
                        }
                    }
                }
            });

            // Mathf.Lerp clamps its t to 0..1, so v acts as a fraction of the range. With the
            // default range, 0.5 gives 0.1 + 0.5 × 1.9 = 1.05, applied to both axes.
            Singleton<ElementCreator>.instance.CreateSlider("Mouse Sensitivity", optionParent, ref elementPosition, "pollen_mousesensitivity", 40, 1, 100, "", (float v) => {
                float min = !Settings.HasSetting("pollen_p_min_mousesensitivity") ? minMouseSensitivity : Settings.GetFloat("pollen_p_min_mousesensitivity");
                float max = !Settings.HasSetting("pollen_p_max_mousesensitivity") ? maxMouseSensitivity : Settings.GetFloat("pollen_p_max_mousesensitivity");
                v = Mathf.Lerp(min, max, v);
                Player.instance.SetMouseXMultipier(v);
                Player.instance.SetMouseYMultipier(v);
            });
        } else {

            // Invert Y option
            Singleton<ElementCreator>.instance.CreateToggle("Invert Y", optionParent, ref elementPosition, "pollen_inverty_gamepad", false, (bool v) => {
                Player.instance.SetInvertGamepadY(v);
            });

            // Invert X option
            Singleton<ElementCreator>.instance.CreateToggle("Invert X", optionParent, ref elementPosition, "pollen_invertx_gamepad", false, (bool v) => {
                Player.instance.SetInvertGamepadX(v);
            });

            // Gamepad acceleration
            Singleton<ElementCreator>.instance.CreateToggle("Gamepad acceleration", optionParent, ref elementPosition, "pollen_joyacceleration", false, (bool v) => {
                Player.instance.bodyRotator.isStickAcceleration = v;
                Player.instance.headRotator.isStickAcceleration = v;
            });

            // Creates a sensitivity scroll bar
            Singleton<ElementCreator>.instance.CreateSlider("Gamepad Sensitivity", optionParent, ref elementPosition, "pollen_joysensitivity", 30, 1, 100, "", (float v) => {
                // Uses the constant range only, so 0.5 gives 0.4 + 0.5 × 4.6 = 2.7 for both axes.
                v = Mathf.Lerp(minGamepadSensitivity, maxGamepadSensitivity, v);
                Player.instance.SetGamepadXMultipier(v);
                Player.instance.SetGamepadYMultipier(v);
            });
        }

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        // Input boxes - keys to activate commands in the game

        CreateNewInputBox("Interact", "Interact");

        CreateNewInputBox("Rotate", "Rotate");

        CreateNewInputBox("Use carried", "Use");

        CreateNewInputBox("Flashlight", "Flashlight");

        CreateNewInputBox("Zoom", "Zoom");

        CreateNewInputBox("Inventory", "Inventory");

        CreateNewInputBox("Read", "Localize");

        // Restarts the layout from the parent's local position, offset by one horizontal and one
        // vertical gap, so the boxes from Run on are laid out from this new origin instead of
        // below Read.
        elementPosition = optionParent.localPosition + new Vector3(ElementCreator.elementGapHorizontal, ElementCreator.elementGapVertical, 0);

        CreateNewInputBox("Run", "Run");

        CreateNewInputBox("Crouch", "Crouch");

        CreateNewInputBox("Jump", "Jump");

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        CreateNewInputBox("Forward", "Forwards");

        CreateNewInputBox("Backward", "Backwards");

        CreateNewInputBox("Strafe Left", "Left");

        CreateNewInputBox("Strafe Right", "Right");

        CreateNewInputBox("Turn Left", "LookUp");

        CreateNewInputBox("Turn Right", "LookDown");

        CreateNewInputBox("Look Up", "TurnRight");

        CreateNewInputBox("Look Down", "TurnLeft");

        Singleton<ElementCreator>.instance.CreateVerticalGap(ref elementPosition);

        CreateNewInputBox("VR Reset", "Reset Tracking");
    }

    private void CreateNewInputBox(string label, string action) {

        // The prefixed name is assigned before the lambdas are built, so both callbacks capture
        // it, for example "KBM Interact" or "JOY Interact".
        action = GetActionName(action);
        inputNames.Add(action);

        // Slot 1 fills and triggers the primary key and slot 2 the secondary; the callbacks go
        // through the singleton instance rather than this.
        this.inputs.Add(Singleton<ElementCreator>.instance.CreateInputBox(label, optionParent, ref elementPosition, cInput.GetText(action, 1), cInput.GetText(action, 2), (Text v) => {
            Singleton<InputMenu>.instance.InputBoxAction(action, 1, v, label);
        }, (Text v) => {
            Singleton<InputMenu>.instance.InputBoxAction(action, 2, v, label);
        }));
    }

    public void InputBoxAction(string action, int inputId, Text label, string labelText) {
        // Ignored while a scan is running and also in the frame after one ends, before LateUpdate
        // has refreshed the labels.
        if (!wasScanning && !cInput.scanning) {
            this.lastInputId = inputId;
            this.lastAction = action;
            Debug.Log("Init key change for " + cInput.GetText(action, 0) + inputId + " Scanning for a new key...");
            cInput.ChangeKey(action, inputId, false, true, true, true);
            // The label shows the localized prompt until UpdateInputLabels overwrites it with the
            // key cInput has stored.
            label.text = LocalizationManager.GetTermTranslation("Popup: Press a key");
        }
    }

    public void UpdateInputLabels() {

        string newKeyString = string.Empty;
        // Reads the key just stored for the remembered action and slot; with no pending action the
        // duplicate check below is skipped.
        if (this.lastAction != string.Empty) {
            newKeyString = cInput.GetText(this.lastAction, this.lastInputId);
            Debug.Log("New defined key: " + newKeyString);
        }

        for (int i = 0; i < inputs.Count; i++) {

            // If you are unlucky to press already defined value
            if (newKeyString != string.Empty) {
                // Each box is compared before its own labels are reloaded, so the check runs
                // against the keys shown before this refresh. Clearing newKeyString after the
                // first match means at most one notice, naming that box's label. For example,
                // binding Jump to a key shown on Run reports Run. Only a notice is shown; the
                // bindings themselves are not changed here.
                if (inputs[i].GetPrimaryKey() == newKeyString || inputs[i].GetSecondaryKey() == newKeyString) {
                    newKeyString = string.Empty;
                    lastAction = string.Empty;
                    Singleton<TabsMenu>.instance.Hide();
                    Singleton<ConfirmationDialog>.instance.ShowInformation(LocalizationManager.GetTermTranslation("Popup: Dublicate Input") + inputs[i].label.text, () => Singleton<TabsMenu>.instance.Show());
                }
            }
            inputs[i].SetPrimary(cInput.GetText(inputNames[i], 1));
            inputs[i].SetSecondary(cInput.GetText(inputNames[i], 2));
        }
        // Cleared so that a later refresh, such as from OnEnable, does not repeat the duplicate
        // check for the same change.
        lastAction = string.Empty;
    }

    /// <summary>
    /// Calls the callback once for each camera that Player.GetAllCameras returns, in list order.
    /// </summary>
    private void IteratePlayerCameras(System.Action<Camera> callback) {
        List<Camera> cameras = Player.instance.GetAllCameras();
        foreach (Camera camera in cameras) {
            callback(camera);
        }
    }

    private void LateUpdate() {
        // Hides the cursor for the whole scan. The first LateUpdate with scanning off reloads the
        // labels, clears the flag and shows the cursor again.
        if (cInput.scanning) {
            wasScanning = true;
            Utils.ShowCursor(false);
        } else if (wasScanning) {
            UpdateInputLabels();
            wasScanning = false;
            Utils.ShowCursor(true);
        }
    }

    /// <summary>
    /// Binding names are kept separately for each device set, so the same action, such as "Jump",
    /// maps to "KBM Jump" or "JOY Jump".
    /// </summary>
    private string GetActionName(string action) {
        if (isKBM) {
            return "KBM " + action;
        } else {
            return "JOY " + action;
        }
    }
}
