/*
 * Moves a 3D menu cursor with the mouse inside a box and gives the ray used to point with it. It
 * does nothing during unpaused gameplay. It hides itself in screen camera mode or while a hand
 * control mode is active.
 */
using System;
using UnityEngine;

public class Cursor3D : Singleton<Cursor3D>
{
    public Transform cursor;
    public BoxCollider boundsBox;

    private const float MOVEMENT_MULTIPLIER = 0.24f;

    void Update()
    {
		if (MainMenu.instance.isInGame && !MainMenu.instance.isPaused) return;
			
		if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA || Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none)
        {
            if (cursor.gameObject.activeSelf)
            {
                cursor.gameObject.SetActive(false);
            }
            return;
        }

        if (!cursor.gameObject.activeSelf)
        {
            cursor.gameObject.SetActive(true);
        }

        // The step lies in the cursor's own up/right plane. Each mouse axis is multiplied by 0.24,
        // the player's per-axis multiplier and the frame time.
        var tempPos = cursor.position + 
            cursor.up * Input.GetAxis("Mouse Y") * MOVEMENT_MULTIPLIER * Player.instance.mouseYmultiplier * Time.deltaTime + 
            cursor.right * Input.GetAxis("Mouse X") * MOVEMENT_MULTIPLIER * Player.instance.mouseXmultiplier * Time.deltaTime;
            
           
        // A step that would leave the bounds box is dropped entirely, so the cursor stops short of
        // the edge instead of sliding along it.
        if (boundsBox.bounds.Contains(tempPos))
        {
            cursor.position = tempPos;
        }
    }

    public Ray GetCursorRay()
    {
        Debug.DrawRay(cursor.position, cursor.forward, Color.red);
        return new Ray(cursor.position, cursor.forward);
    }
}
