// Stand-in of the Oculus Utilities' OVRInput: no controller is connected, so every button reads false and every axis zero.
using UnityEngine;

public static class OVRInput {
	[System.Flags]
	public enum Controller { None = 0, LTouch = 1, RTouch = 2, Touch = LTouch | RTouch, Remote = 4, Gamepad = 0x10, Active = unchecked((int)0x80000000), All = ~None }

	[System.Flags]
	public enum Button {
		None = 0, One = 1, Two = 2, Three = 4, Four = 8, Start = 0x100, Back = 0x200,
		PrimaryShoulder = 0x1000, PrimaryIndexTrigger = 0x2000, PrimaryHandTrigger = 0x4000, PrimaryThumbstick = 0x8000,
		PrimaryThumbstickUp = 0x10000, PrimaryThumbstickDown = 0x20000, PrimaryThumbstickLeft = 0x40000, PrimaryThumbstickRight = 0x80000,
		SecondaryShoulder = 0x100000, SecondaryIndexTrigger = 0x200000, SecondaryHandTrigger = 0x400000, SecondaryThumbstick = 0x800000,
		SecondaryThumbstickUp = 0x1000000, SecondaryThumbstickDown = 0x2000000, SecondaryThumbstickLeft = 0x4000000, SecondaryThumbstickRight = 0x8000000,
		Any = ~None
	}

	[System.Flags]
	public enum Touch {
		None = 0, One = 1, Two = 2, Three = 4, Four = 8,
		PrimaryIndexTrigger = 0x2000, PrimaryThumbstick = 0x8000, PrimaryThumbRest = 0x1000,
		SecondaryIndexTrigger = 0x200000, SecondaryThumbstick = 0x800000, SecondaryThumbRest = 0x100000,
		Any = ~None
	}

	public enum Axis1D { None = 0, PrimaryIndexTrigger = 1, PrimaryHandTrigger = 4, SecondaryIndexTrigger = 2, SecondaryHandTrigger = 8, Any = ~None }

	public enum Axis2D { None = 0, PrimaryThumbstick = 1, SecondaryThumbstick = 2, Any = ~None }

	/// <summary>
	/// Every read in this stub ignores its arguments and gives false, zero or identity, and
	/// vibration does nothing. The real OVRInput reads and drives the connected Oculus controllers.
	/// </summary>
	public static bool Get(Button button, Controller controllerMask = Controller.Active) { return false; }
	public static bool Get(Touch touch, Controller controllerMask = Controller.Active) { return false; }
	public static float Get(Axis1D axis, Controller controllerMask = Controller.Active) { return 0f; }
	public static Vector2 Get(Axis2D axis, Controller controllerMask = Controller.Active) { return Vector2.zero; }
	public static bool GetDown(Button button, Controller controllerMask = Controller.Active) { return false; }
	public static bool GetUp(Button button, Controller controllerMask = Controller.Active) { return false; }
	public static Controller GetConnectedControllers() { return Controller.None; }
	public static bool GetControllerPositionTracked(Controller controllerType) { return false; }
	public static Vector3 GetLocalControllerVelocity(Controller controllerType) { return Vector3.zero; }
	public static Quaternion GetLocalControllerAngularVelocity(Controller controllerType) { return Quaternion.identity; }
	public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active) { }
}
