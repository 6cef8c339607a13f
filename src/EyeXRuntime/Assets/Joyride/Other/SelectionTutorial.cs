/*
 * Keeps a tutorial sprite on the hand's position each frame, and UpdateSprite shows the Oculus or
 * SteamVR image by camera mode.
 */
using UnityEngine;

public class SelectionTutorial : MonoBehaviour
{
    public SpriteRenderer tutorialSprite;
    public Sprite steamVRTut;
    public Sprite oculusTut;
    public Transform hand; 

	private void Update ()
    {
        transform.position = hand.position;
	}

    public void UpdateSprite()
    {
        tutorialSprite.sprite = Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT ? oculusTut : steamVRTut;
    }
}
