// Stand-in of the Oculus Spatializer's OSPManager: holds the bypass flag.
public static class OSPManager {
	static bool bypass;

	public static bool GetBypass() {
		return bypass;
	}

	public static void SetBypass(bool value) {
		bypass = value;
	}
}
