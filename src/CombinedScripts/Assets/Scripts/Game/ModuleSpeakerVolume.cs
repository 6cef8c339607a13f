/*
 * Shows a volume level as a bar of LEDs, lighting indices 0 through volume. It starts at the top
 * level.
 */
using UnityEngine;

public class ModuleSpeakerVolume : MonoBehaviour {

    public LedLight[] leds;

    private int volume;

    private void Start() {
        volume = leds.Length - 1;
    }

    public void VolumeUp() {
        volume++;
        UpdateLeds();
    }

    public void VolumeDown() {
        volume--;
        UpdateLeds();
    }

    private void UpdateLeds() {

        // With 5 LEDs the range is 0 to 4. VolumeUp at 4 steps to 5 and is clamped back, so extra
        // presses change nothing.
        volume = Mathf.Clamp(volume, 0, leds.Length - 1);

        for(int i = 0; i < leds.Length; i++) {

            if(i <= volume) {
                leds[i].SetOn();
            } else {
                leds[i].SetOff();
            }

        }

    }

}
