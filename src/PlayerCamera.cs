// The player camera's shared switches.
public static class PlayerCamera {
	public static bool forceAdaptiveVRDownsample;
}
