// The VR tab of the options menu: hand controls, their mode, body rotation and snap turning, shown as Settings hold them.
using UnityEngine;

public class VRMenu : Singleton<VRMenu> {
	public PlayerInteraction menuTab;
	public bool shouldUpdateVRTab = false;

	private Transform optionParent;
	private Vector3 elementPosition = Vector3.zero;
	private OptionsToggle handControls;
	private OptionsMultiOption handControlMode;
	private OptionsMultiOption vrRotation;
	private OptionsToggle snapTurn;
	private bool updating = false;

	protected override void OnAwake() {
		Debug.Log("Initialize VR settings...");
		// While updating is true, OnChanged returns at once, so callbacks fired while building the
		// tab never reach Player.
		updating = true;
		// Fills optionParent and the starting elementPosition by ref. Each Create call below
		// advances elementPosition to stack the options.
		TabsMenu.InitTabMenu(transform, ref optionParent, ref elementPosition);
		Singleton<ElementCreator>.instance.ResetMenu();
		handControls = Singleton<ElementCreator>.instance.CreateToggle("Hand Controls", optionParent, ref elementPosition, Settings.OPTION_HANDCONTROLS, true, (bool v) => OnChanged());
		ElementCreator.GoBackOnUp(handControls.gameObject, menuTab);
		// The stored index follows the order of this array: 0 is "Teleport", the default.
		handControlMode = Singleton<ElementCreator>.instance.CreateMultiOption("Hand Control Mode", optionParent, ref elementPosition, Settings.OPTION_HANDCONTROL_MODE, 0, new string[] { "Teleport", "Point", "Move", "None" }, (int v) => OnChanged());
		vrRotation = Singleton<ElementCreator>.instance.CreateMultiOption("VR Rotation", optionParent, ref elementPosition, Settings.OPTION_VR_CONTROLS, 0, new string[] { "Decoupled", "Coupled", "Head Only" }, (int v) => OnChanged());
		snapTurn = Singleton<ElementCreator>.instance.CreateToggle("Snap Turning", optionParent, ref elementPosition, Settings.OPTION_SNAPTURN, false, (bool v) => OnChanged());
		updating = false;
	}

	void Update() {
		// Other code can request a refresh by setting the flag. The refresh then runs once on the
		// next frame.
		if (shouldUpdateVRTab)
			UpdateVRTab();
	}

	// Shows the options as Settings now hold them (Player.UpdateVRSettings may have changed them).
	public void UpdateVRTab() {
		// The flag is cleared first, so a request made before the tab is built is dropped rather
		// than repeated.
		shouldUpdateVRTab = false;
		// handControls is null until OnAwake has built the tab.
		if (handControls == null)
			return;
		// Setting the controls may fire their callbacks. updating stops these from calling
		// UpdateVRSettings again, which would loop.
		updating = true;
		handControls.isOn = Settings.GetBoolDefault(Settings.OPTION_HANDCONTROLS, true);
		handControlMode.SetSelectedIndex(Settings.GetIntDefault(Settings.OPTION_HANDCONTROL_MODE, 0));
		vrRotation.SetSelectedIndex(Settings.GetIntDefault(Settings.OPTION_VR_CONTROLS, 0));
		snapTurn.isOn = Settings.GetBoolDefault(Settings.OPTION_SNAPTURN, false);
		updating = false;
	}

	void OnChanged() {
		if (updating || Player.instance == null)
			return;
		// Player applies the new Settings and may change them. The tab is then redrawn from
		// whatever Settings hold afterwards.
		Player.instance.UpdateVRSettings();
		UpdateVRTab();
	}
}
