/*
 * Mirrors each snap position's occupancy onto the LED with the same index, and logs a message when
 * every LED is lit.
 */
using UnityEngine;

public class MethanePuzzle : MonoBehaviour
{
    public LedLight[] leds;
    public CollectableSnapPosition[] snapPositions;

    void UpdateLeds()
    {        
        int numberOn = 0;
        // snapPositions must have at least as many entries as leds.
        for (int i = 0; i < leds.Length; i++)
        {
            if (snapPositions[i].GetSnappedbject() != null)
            {
                // LEDs are switched only when their state actually changes.
                if (!leds[i].isOn)
                    leds[i].SetOn();
            } else
            {
                if (leds[i].isOn)
                    leds[i].SetOff();
            }

            if (leds[i].isOn)
                numberOn++;
        }

        // The message is logged on every call while all positions remain filled.
        if (numberOn == leds.Length)
        {
            Debug.Log("Methane puzzle solved");
        }
    }
}
