/*
 * Publishes the joystick d-pad state each frame through four static flags. On the first update it
 * reads the pollen_menu_dpad_allowed setting, which defaults to true, and writes it back. Holding
 * Joy Axis 6 at exactly -1 for over 5 s stops d-pad reading for the rest of this component's life
 * and clears the flags. That change is not written to the settings.
 */
using UnityEngine;

public class DPadButtons : MonoBehaviour
{
    public static bool up;
    public static bool down;
    public static bool left;
    public static bool right;

    private string xAxisName;
    private string yAxisName;

    private bool isInited = false;
    float minusHTime = 0;
	bool menuDpadAllowed = true;
		

    private void Update()
    {
        if (!isInited)
        {
        	menuDpadAllowed = Settings.GetBoolDefault ("pollen_menu_dpad_allowed", true);
			Settings.SetBool ("pollen_menu_dpad_allowed", menuDpadAllowed);
			Settings.Flush ();

            right = left = down = up = false;

            isInited = true;
        }

        if (menuDpadAllowed)
        {
            if (cInput.GetJOYbutton("DPadRight"))
            {
                right = true;
            }
            else
            {
                right = false;
            }

            if (cInput.GetJOYbutton("DPadLeft"))
            {
                left = true;
            }
            else
            {
                left = false;
            }

            if (cInput.GetJOYbutton("DPadUp"))
            {
                up = true;
            }
            else
            {
                up = false;
            }

            if (cInput.GetJOYbutton("DPadDown"))
            {
                down = true;
            }
            else
            {
                down = false;
            }

			if (Input.GetAxis ("Joy Axis 6") == -1) 
			{
				// The check comes before adding the frame time, so the switch happens on the first
				// frame after more than 5 s have built up. Any other axis value resets the
				// counter.
				if (minusHTime > 5) 
				{
					menuDpadAllowed = false;
					right = left = down = up = false;
				}
				minusHTime += Time.deltaTime;
			} 
			else 
			{
				minusHTime = 0;
			}
        }
    }
}
