/*
 * Thin wrapper over the native calls in Imports: reads one pad's raw state into a GamePadState and
 * sets its two vibration motors.
 */
namespace XInputDotNetPure
{
	public class GamePad
	{

		public GamePad()
		{
		}

		//----------------------------------------------------------------------
		// 现在のゲームパッドの状態をゲット
		//----------------------------------------------------------------------
		public static GamePadState GetState( PlayerIndex playerIndex )
		{
			// Uses IndependentAxes when the caller gives no dead-zone mode.
			return GetState( playerIndex, GamePadDeadZone.IndependentAxes );
		}

		//----------------------------------------------------------------------
		// 現在のゲームパッドの状態をゲット
		//----------------------------------------------------------------------
		public static GamePadState GetState( PlayerIndex playerIndex , GamePadDeadZone deadZone )
		{
			GamePadState.RawState state;
			// The native call returns 0 on success; the comparison turns that code into the
			// boolean passed to GamePadState with the raw state and dead-zone mode.
			uint error = Imports.XInputGamePadGetState( (uint)playerIndex , out state );
			
			return new GamePadState( (error == 0) , state , deadZone );
		}
	
		//----------------------------------------------------------------------
		// バイブレーションの有効・無効の設定
		//----------------------------------------------------------------------
		public static void SetVibration( PlayerIndex playerIndex, float leftMotor , float rightMotor )
		{
			// Motor values go straight to the native call without any clamping here.
			Imports.XInputGamePadSetState( (uint)playerIndex, leftMotor, rightMotor );
		}

	}
}
