/*
 * Toggles a set of LEDs and plays a sound while any of them is lit, stopping the sound when the
 * component is disabled and resuming it on enable if an LED is still on.
 */
using UnityEngine;

public class LabDevice : MonoBehaviour
{   
    public LedLight[] leds;
	public string sound;

	private Sound.SoundRef soundRef;
    public float volume = 1f;

	void OnDisable()
	{
		if (soundRef != null && soundRef.IsPlaying())
			soundRef.Stop();
	}

	void OnEnable()
	{
		if (soundRef != null)
		{
			bool ledOn = false;
			// Sound resumes only if at least one LED is still lit.
			for (int i = 0; i < leds.Length; i++)
			{
				if (leds[i].isOn)
				{
					ledOn = true;
					break;
				}
			}
			if (ledOn)
				soundRef.Play();
		}
	}

    public void ToggleLeds()
    {
        bool ledOn = false;
        // Every LED flips state, and ledOn records whether any of them was switched on.
        for (int i = 0; i < leds.Length; i++)
        {
            if (leds[i].isOn)
                leds[i].SetOff();
            else
            {
                leds[i].SetOn();
                ledOn = true;
            }
        }

        // A null or empty sound name plays nothing.
        if (ledOn && sound != null && sound.Length > 0)
            soundRef = Sound.PlaySound(sound, gameObject, volume);
		else if (soundRef != null && soundRef.IsPlaying())
            soundRef.Stop();
    }    
}
