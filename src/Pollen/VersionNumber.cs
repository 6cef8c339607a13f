// The game's version number, as saves record it.
using UnityEngine;

public static class VersionNumber {
	public static string versionNumber {
		get { return Application.version; }
	}
}
