/*
 * Sets up every input binding in Awake, so the cInput mappings exist before any script's Start
 * reads them. It first scans joystick names to set the shared is360 flag, then sets global cInput
 * options, bars some keys from binding, and registers each named action. Axes are built afterwards
 * from pairs of action names, so an action must be registered before any axis that names it.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
public class cInputInitializer : MonoBehaviour {

  /// <summary>
  /// Read by other code as a static; stays false unless the joystick scan meets a name containing
  /// "360".
  /// </summary>
  public static bool is360;

  void Awake() {
    string[] names = Input.GetJoystickNames();
    Debug.Log("Connected " + names.Length + " pads.");
    // Reset on each Awake because a static value outlives this object and would otherwise keep an
    // earlier result.
    is360 = false;
    // Walks ports from last to first, skipping empty names. A name with "One" ends the scan with
    // false, and one with "360" ends it with true. Any other name falls through to the next lower
    // port, e.g. names {"pad 360", ""} skip index 1 and set true at index 0.
    for(int x = names.Length - 1; x >= 0; x--) {
      if(names[x] != string.Empty) {
        Debug.Log("Connected: " + names[x] + " to port " + x);
        if(names[x].Contains("One")) {
          break;
        }
        if(names[x].Contains("360")) {
          is360 = true;
          break;
        }
      }
    }

    // Needed because inputs repeat below: XboxLStickUp drives both Forwards and MenuStickUp, and
    // XboxTriggerLeft drives both Zoom and Teleport.
    cInput.allowDuplicates = true;

    cInput.deadzone = .001f;

    cInput.gravity = 3f;
    cInput.sensitivity = 3f;

    cInput.ForbidKey("Escape");
    cInput.ForbidKey("Return");
    cInput.ForbidKey("F1");
    cInput.ForbidKey("F3");
    cInput.ForbidKey("F4");
    cInput.ForbidKey("F5");
    cInput.ForbidKey("F6");
    cInput.ForbidKey("F7");
    cInput.ForbidKey("F8");
    cInput.ForbidKey("F9");
    cInput.ForbidKey("F10");
    cInput.ForbidKey("F11");
    cInput.ForbidKey("F12");

    // Arguments are action name, keyboard/mouse primary and secondary, then joystick primary and
    // secondary; "None" leaves a slot empty.
    cInput.SetKBMandJOYKeys("Forwards", "W", "None", Keys.XboxLStickUp, "None");
    cInput.SetKBMandJOYKeys("Backwards", "S", "None", Keys.XboxLStickDown, "None");
    cInput.SetKBMandJOYKeys("Left", "A", "None", Keys.XboxLStickLeft, "None");
    cInput.SetKBMandJOYKeys("Right", "D", "None", Keys.XboxLStickRight, "None");

		cInput.SetKBMandJOYKeys("LookUp", "None", "None", Keys.XboxRStickLeft, "None");
		cInput.SetKBMandJOYKeys("LookDown", "None", "None", Keys.XboxRStickRight, "None");
		cInput.SetKBMandJOYKeys("TurnLeft", "None", "None", Keys.XboxRStickDown, "None");
		cInput.SetKBMandJOYKeys("TurnRight", "None", "None", Keys.XboxRStickUp, "None");

		cInput.SetKBMandJOYKeys("Interact", "Mouse0", "E", Keys.XboxTriggerRight, "None");
		cInput.SetKBMandJOYKeys("Use", "Mouse2", "R", Keys.XboxX, "None");
    cInput.SetKBMandJOYKeys("Rotate", "Mouse1", "None", Keys.XboxBumperRight, "None");
    cInput.SetKBMandJOYKeys("Flashlight", "F", "None", Keys.XboxA, "None");
    cInput.SetKBMandJOYKeys("Crouch", "LeftControl", "C", Keys.XboxB, "None");
		cInput.SetKBMandJOYKeys("Run",	"LeftShift", "None", Keys.XboxBumperLeft, "None");
		cInput.SetKBMandJOYKeys("Jump", "Space", "None", Keys.XboxY, "None");
    cInput.SetKBMandJOYKeys("Zoom", "Z", "None", Keys.XboxTriggerLeft, "None");
    // The joystick slot is a raw button name for the first pad rather than a Keys constant.
    cInput.SetKBMandJOYKeys("Reset Tracking", "F2", "None", "Joystick1Button6", "None");

		cInput.SetKBMandJOYKeys("Script Console", "Backslash", "None", "None", "None");

		cInput.SetKBMandJOYKeys("Inventory", "Tab", "None", Keys.XboxDPadDown, "Joy Axis 8-");



    cInput.SetKBMandJOYKeys("Localize", "Q", "None", Keys.XboxRStickButton, "None");

		// Each axis pairs a negative action with a positive one by name; several axes here reuse
		// the same LookUp/LookDown and TurnLeft/TurnRight pairs.
		cInput.SetAxisKBMandJOY("Object Rotation X", "LookUp", "LookDown");
		cInput.SetAxisKBMandJOY("Object Rotation Y", "TurnLeft", "TurnRight");

		cInput.SetAxisKBMandJOY("Interact X", "LookUp", "LookDown");
		cInput.SetAxisKBMandJOY("Interact Y", "TurnLeft", "TurnRight");

    cInput.SetAxisKBMandJOY("Horizontal", "Left", "Right");
    // Backwards is the negative side and Forwards the positive, so holding W moves this axis
    // toward +1.
    cInput.SetAxisKBMandJOY("Vertical", "Backwards", "Forwards");

		cInput.SetAxisKBMandJOY("Right Stick X", "LookUp", "LookDown");
		cInput.SetAxisKBMandJOY("Right Stick Y", "TurnLeft", "TurnRight");
    cInput.SetAxisKBMandJOY("Left Stick X", "Left", "Right");
    cInput.SetAxisKBMandJOY("Left Stick Y", "Backwards", "Forwards");


    cInput.SetAxisSensitivity("JOY Right Stick X", 1f);
    cInput.SetAxisSensitivity("JOY Right Stick Y", 1f);
    cInput.SetAxisSensitivity("JOY Left Stick X", 1f);
    cInput.SetAxisSensitivity("JOY Left Stick Y", 1f);

    cInput.AxisInverted("JOY Right Stick X", false);
    cInput.AxisInverted("JOY Right Stick Y", false);
    cInput.AxisInverted("JOY Left Stick X", false);
    cInput.AxisInverted("JOY Left Stick Y", false);
 
    // menu item control buttons
    cInput.SetKBMandJOYKeys("DPadDown", "None", "None", Keys.XboxDPadDown, "None");
    cInput.SetKBMandJOYKeys("DPadUp", "None", "None", Keys.XboxDPadUp, "None");
    cInput.SetKBMandJOYKeys("DPadLeft", "None", "None", Keys.XboxDPadLeft, "None");
    cInput.SetKBMandJOYKeys("DPadRight", "None", "None", Keys.XboxDPadRight, "None");
 
    cInput.SetKBMandJOYKeys("MenuStickUp", "None", "None", Keys.XboxLStickUp, "None");
 
    cInput.SetKBMandJOYKeys("MenuStickDown", "None", "None", Keys.XboxLStickDown, "None");
    cInput.SetKBMandJOYKeys("MenuStickLeft", "None", "None", Keys.XboxLStickLeft, "None");
    cInput.SetKBMandJOYKeys("MenuStickRight", "None", "None", Keys.XboxLStickRight, "None");
 
    cInput.SetAxisKBMandJOY("MenuStickUpDown", "MenuStickUp", "MenuStickDown");
    cInput.SetAxisKBMandJOY("MenuStickLeftRight", "MenuStickLeft", "MenuStickRight");
 
    cInput.SetKBMandJOYKeys("MenuBumperLeft", "None", "None", Keys.XboxBumperLeft, "None");
    cInput.SetKBMandJOYKeys("MenuBumperRight", "None", "None", Keys.XboxBumperRight, "None");

    cInput.SetKBMandJOYKeys("Teleport",	"X",	"None",	Keys.XboxTriggerLeft,	"None");
  }
}
