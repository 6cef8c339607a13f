/*
 * Holds the global gravity mode and applies it to Physics.gravity as a straight-down vector. Every
 * call is passed on to the player first, and an actual change is wrapped in RigidbodySleep
 * notifications so bodies asleep before the switch are put back to sleep after it.
 */
using UnityEngine;

public class Gravity
{
    public enum Mode
    {
        TITAN,
        EARTH
    }

    public const float TITAN_GRAVITY = -1.352f;
    public const float EARTH_GRAVITY = -9.78f;

    private static bool first = true;

    private static Mode currentMode;

    public static Mode GetMode()
    {
        return currentMode;
    }

    public static void SetMode(Mode mode, bool forceChange = false)
    {
        Debug.Log("Setting gravity mode: " + mode);

        Player.instance.SetGravityMode(mode);

        // first forces the gravity write on the first call, even when the requested mode equals
        // TITAN, the enum's default value.
        if (currentMode != mode || first)
        {
            first = false;

            RigidbodySleep.GravityWillChange();

            switch (mode)
            {
            case Mode.TITAN:
                Physics.gravity = new Vector3(0, TITAN_GRAVITY, 0);
                break;
            case Mode.EARTH:
                Physics.gravity = new Vector3(0, EARTH_GRAVITY, 0);
                break;
            }
            
            RigidbodySleep.GravityChanged();
        }

        currentMode = mode;
    }
}
