// Replacement of cInput: Keys, the Xbox 360 pad's inputs by cInput's names (Unity's Windows layout).
public static class Keys {
	public const string XboxA = "JoystickButton0";
	public const string XboxB = "JoystickButton1";
	public const string XboxX = "JoystickButton2";
	public const string XboxY = "JoystickButton3";
	public const string XboxBumperLeft = "JoystickButton4";
	public const string XboxBumperRight = "JoystickButton5";
	public const string XboxBack = "JoystickButton6";
	public const string XboxStart = "JoystickButton7";
	public const string XboxLStickButton = "JoystickButton8";
	public const string XboxRStickButton = "JoystickButton9";
	public const string XboxLStickLeft = "Joy Axis 1-";
	public const string XboxLStickRight = "Joy Axis 1+";
	public const string XboxLStickUp = "Joy Axis 2-";
	public const string XboxLStickDown = "Joy Axis 2+";
	public const string XboxRStickLeft = "Joy Axis 4-";
	public const string XboxRStickRight = "Joy Axis 4+";
	public const string XboxRStickUp = "Joy Axis 5-";
	public const string XboxRStickDown = "Joy Axis 5+";
	public const string XboxDPadLeft = "Joy Axis 6-";
	public const string XboxDPadRight = "Joy Axis 6+";
	public const string XboxDPadDown = "Joy Axis 7-";
	public const string XboxDPadUp = "Joy Axis 7+";
	public const string XboxTriggerLeft = "Joy Axis 9+";
	public const string XboxTriggerRight = "Joy Axis 10+";
}
