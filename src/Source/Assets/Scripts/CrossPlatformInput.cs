// Axis input read through the game's input bindings (cInput), the same on every platform.
public static class CrossPlatformInput {
	public static float GetAxis(string name) {
		return cInput.GetAxis(name);
	}
}
