// Engine stand-in: VR settings, device and tracking with no headset present.
using System;

namespace UnityEngine.VR {
	public enum VRDeviceType { Unknown = -1, None, Stereo, Split, Oculus, PlayStationVR }

	public enum VRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }

	public static class VRSettings {
		static VRSettings() {
			Host.Resetting += () => {
				enabled = false;
				renderScale = 1f;
				eyeTextureResolutionScale = 1f;
				showDeviceView = true;
				requestedDevice = null;
			};
		}

		internal static string requestedDevice;

		public static bool enabled { get; set; }
		public static float renderScale { get; set; } = 1f;
		public static float eyeTextureResolutionScale { get; set; } = 1f;
		public static bool showDeviceView { get; set; } = true;

		public static VRDeviceType loadedDevice {
			get { return VRDeviceType.None; }
		}

		public static string loadedDeviceName {
			get { return ""; }
		}

		public static string[] supportedDevices {
			get { return new string[0]; }
		}

		/// <summary>
		/// Only records the name; Unity loads the device at the start of the next frame, while
		/// loadedDevice here stays None.
		/// </summary>
		public static void LoadDeviceByName(string deviceName) {
			requestedDevice = deviceName;
		}
	}

	public static class VRDevice {
		public static bool isPresent {
			get { return false; }
		}

		public static string model {
			get { return ""; }
		}

		public static string family {
			get { return ""; }
		}

		public static float refreshRate {
			get { return 0f; }
		}

		public static IntPtr GetNativePtr() {
			return IntPtr.Zero;
		}
	}

	public static class InputTracking {
		public static bool disablePositionalTracking { get; set; }

		public static Vector3 GetLocalPosition(VRNode node) {
			return Vector3.zero;
		}

		public static Quaternion GetLocalRotation(VRNode node) {
			return Quaternion.identity;
		}

		public static void Recenter() { }
	}
}
