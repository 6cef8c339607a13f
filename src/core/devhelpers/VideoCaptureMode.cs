/*
 * Stores a global capture mode; trailer mode stops the titan ambient sound and normal mode plays
 * it, but only when that instance exists.
 */
using UnityEngine;

public class VideoCaptureMode {
	
	public enum Mode
	{
		NORMAL,
		GAMEPLAY_TRAILER_MODE
	}

	public static Mode currentMode;

    public static void SetMode(Mode mode)
    {
        currentMode = mode;

        if (AmbientSoundAreaTitan.instance != null)
        {
            if (mode == Mode.GAMEPLAY_TRAILER_MODE)
                AmbientSoundAreaTitan.instance.Stop();
            else if (mode == Mode.NORMAL)
                AmbientSoundAreaTitan.instance.Play();
        }
    }
}
