using UnityEngine;
using System.Threading;

public class FrameRateSlower : MonoBehaviour {

	public enum Rate {
		NORMAL,
		BAD,
		WORSE,
		FUCKING_HORRIBLE
	}

	public Rate rate = Rate.NORMAL;
	// Use this for initialization
	void Start () {
		DebugInputManager.RequestKeyCode(KeyCode.I, this, KeyCode.RightControl, "Better framerate");
		DebugInputManager.RequestKeyCode(KeyCode.O, this, KeyCode.RightControl, "Worse framerate");
	}
	
	// Update is called once per frame
	void Update () {
		bool worse = DebugInputManager.GetKeyDown(KeyCode.O, this, KeyCode.RightControl);
		bool better = DebugInputManager.GetKeyDown(KeyCode.I, this, KeyCode.RightControl);
		if (worse || better) {
			int newRate = (int)rate;
			Rate oldRate = rate;
			if (better) {
				newRate -= 1;
			} else if (worse) {
				newRate += 1;
			}
			// The rate is clamped to the enum range, so pressing past either end leaves the rate
			// unchanged and logs nothing.
			rate = (Rate)Mathf.Clamp(newRate, (int)Rate.NORMAL, (int)Rate.FUCKING_HORRIBLE);
			if (rate != oldRate) {
				Debug.Log("Frame rate is now: " + rate);
			}
		}
		int milliseconds = 0;
		switch (rate) {
			case Rate.BAD:
				milliseconds = 50;
				break;
			case Rate.WORSE:
				milliseconds = 66;
				break;
			case Rate.FUCKING_HORRIBLE:
				milliseconds = (1000 / 10);
				break;
		}
		if (milliseconds > 0) {
			// Sleeping adds the delay to every frame, so 50 ms alone keeps the game below 20 fps.
			Thread.Sleep(milliseconds);
		}
	}
}
