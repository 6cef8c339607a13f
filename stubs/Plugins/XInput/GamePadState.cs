// Replacement of XInputDotNetPure (beside the game's GamePad): the pad's state, player index and dead zone; Imports is the device, a stand-in with no pad connected.
namespace XInputDotNetPure {
	public enum PlayerIndex { One, Two, Three, Four }

	public enum GamePadDeadZone { Circular, IndependentAxes, None }

	public struct GamePadState {
		public struct RawState {
			public uint dwPacketNumber;
			public ushort wButtons;
			public byte bLeftTrigger, bRightTrigger;
			public short sThumbLX, sThumbLY, sThumbRX, sThumbRY;
		}

		bool isConnected;
		RawState state;

		public GamePadState(bool isConnected, RawState rawState, GamePadDeadZone deadZone) {
			this.isConnected = isConnected;
			state = rawState;
		}

		public bool IsConnected {
			get { return isConnected; }
		}

		public uint PacketNumber {
			get { return state.dwPacketNumber; }
		}
	}

	// The XInput device: no pad is connected here, so every read answers ERROR_DEVICE_NOT_CONNECTED.
	public static class Imports {
		public const uint ErrorDeviceNotConnected = 1167;

		public static uint XInputGamePadGetState(uint playerIndex, out GamePadState.RawState state) {
			state = new GamePadState.RawState();
			return ErrorDeviceNotConnected;
		}

		public static void XInputGamePadSetState(uint playerIndex, float leftMotor, float rightMotor) { }
	}
}
