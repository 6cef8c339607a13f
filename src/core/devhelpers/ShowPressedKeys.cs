/*
 * Writes a list of the last ten key presses above the keys currently held, as a full-screen label.
 * Start adds a LogNotifier that shows exceptions if the object has none. SetOn must run before
 * anything is drawn, because it fills lastKeys with keyCount empty rows and OnGUI shifts that
 * fixed-length list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowPressedKeys : Singleton<ShowPressedKeys> {

	bool isOn;
	Rect rect;
    List<string> lastKeys = new List<string>();
	int keyCount = 10;

    void Start() {
        if (GetComponent<LogNotifier>() == null) {
            LogNotifier ln = gameObject.AddComponent<LogNotifier>();
            ln.processException = true;
        }
    }

	public void SetOn(bool newIsOn) {
        lastKeys.Clear();
        for (int i = 0; i < keyCount; i++)
            lastKeys.Add(string.Empty);
		isOn = newIsOn;
		rect = new Rect (1, 1, Screen.width, Screen.height);
	}

    void OnGUI() {
        if (isOn) {
            string keyText = GetPressedKeys();
            string holdText = GetHoldKeys();
            // Drops the oldest row so the list keeps keyCount entries. OnGUI can run several times
            // a frame, so one press may take up several rows.
            lastKeys.RemoveAt(0);
            lastKeys.Add(keyText);
            string outputText = string.Empty;
            for (int i = 0; i < lastKeys.Count; i++)
                outputText += lastKeys[i] + "\n";
            outputText += "\n";
            outputText += holdText;
            GUI.Label(rect, outputText);
        }
    }

	string GetHoldKeys() {
		string keys = string.Empty;
		foreach(KeyCode kc in System.Enum.GetValues(typeof(KeyCode))) {
			if (Input.GetKey(kc)) {
				if (keys != string.Empty)
					keys += "+";
				keys += kc;
			}
		}
		return keys;
	}

	string GetPressedKeys() {
		// The "RUN: " prefix makes keys non-empty, so the first key gets a separator. For example,
		// holding Run and pressing W gives "RUN: +W".
		string keys = (cInput.GetKBMbutton("Run") || cInput.GetJOYbutton("Run")) ? "RUN: " : string.Empty;
		foreach(KeyCode kc in System.Enum.GetValues(typeof(KeyCode))) {
			if (Input.GetKeyDown(kc)) {
				if (keys != string.Empty)
					keys += "+";
				keys += kc;
			}
		}
		return keys;
	}
}
