// Stand-in of the SteamVR plugin: no tracked device is valid, so controllers read no buttons, zero axes and zero motion.
using UnityEngine;

namespace Valve.VR {
	public enum EVRButtonId {
		k_EButton_System = 0, k_EButton_ApplicationMenu = 1, k_EButton_Grip = 2,
		k_EButton_DPad_Left = 3, k_EButton_DPad_Up = 4, k_EButton_DPad_Right = 5, k_EButton_DPad_Down = 6, k_EButton_A = 7,
		k_EButton_Axis0 = 32, k_EButton_Axis1 = 33, k_EButton_Axis2 = 34, k_EButton_Axis3 = 35, k_EButton_Axis4 = 36,
		k_EButton_SteamVR_Touchpad = 32, k_EButton_SteamVR_Trigger = 33, k_EButton_Max = 64
	}
}

public class SteamVR_TrackedObject : MonoBehaviour {
	public enum EIndex { None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8, Device9, Device10, Device11, Device12, Device13, Device14, Device15 }

	public EIndex index;
	public bool isValid;

	public void SetDeviceIndex(int index) {
		if (System.Enum.IsDefined(typeof(EIndex), index)) this.index = (EIndex)index;
	}
}

public class SteamVR_Controller {
	public class Device {
		public uint index { get; private set; }
		/// <summary>
		/// valid is never set in this stub, so it stays false.
		/// </summary>
		public bool valid { get; private set; }
		public Vector3 velocity { get { return Vector3.zero; } }
		public Vector3 angularVelocity { get { return Vector3.zero; } }

		public Device(uint i) {
			index = i;
		}

		public bool GetPress(Valve.VR.EVRButtonId buttonId) { return false; }
		public bool GetPressDown(Valve.VR.EVRButtonId buttonId) { return false; }
		public bool GetPressUp(Valve.VR.EVRButtonId buttonId) { return false; }
		public bool GetTouchDown(Valve.VR.EVRButtonId buttonId) { return false; }
		public Vector2 GetAxis(Valve.VR.EVRButtonId buttonId = Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) { return Vector2.zero; }
		public void TriggerHapticPulse(ushort durationMicroSec = 500, Valve.VR.EVRButtonId buttonId = Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) { }
	}

	/// <summary>
	/// This stub makes a new Device on each call, whereas SteamVR returns the same Device for a
	/// given index.
	/// </summary>
	public static Device Input(int deviceIndex) {
		return new Device((uint)deviceIndex);
	}
}
