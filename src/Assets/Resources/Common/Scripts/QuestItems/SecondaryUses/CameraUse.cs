/*
 * Makes a carried Polaroid's secondary use take a picture, with a sound that depends on the
 * result. While the camera is carried and rotated away from its initial pose, its local yaw is
 * held to the front half.
 */
using UnityEngine;

public class CameraUse : SecondaryUse
{
    private Polaroid polaroidCamera;
    private Quaternion lastRotation;

    public override void Awake()
    {
        isDefault = false;
    }

    void Start()
    {
        polaroidCamera = GetComponent<Polaroid>();
    }

    public override void Use()
    {
        // A new picture plays the configured sound, and hitting the picture limit plays the pickup
        // sound. Any other result is silent.
        var result = polaroidCamera.TakePicture();
        if (result == Polaroid.TakePictureResult.TOOK_PICTURE)
        {
            Sound.PlaySound(sound, gameObject);
        }
        else if(result == Polaroid.TakePictureResult.MAX_PICTURES_TAKEN)
        {
            Sound.PlaySound("camera_pickup", gameObject);
        }
    }

    public override void UpdateOnCarry()
    {
        //fix to make camera not spin all the way around when player does not carry object
        if (!Player.instance.IsInIntialCarriedObjectRotation())
        {
            var currentY = transform.localEulerAngles.y;
            // Yaw above 270 or below 90 counts as facing forward and is remembered. For example,
            // at 100 degrees the last remembered world rotation is restored instead.
            if (currentY > 270f || currentY < 90f)
            {
                lastRotation = transform.rotation;
            }
            else
            {
                transform.rotation = lastRotation;
            }
        }
    }
}
