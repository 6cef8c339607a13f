using UnityEngine;

// Copies the transform (position, rotation) from one transform to another
// For composing objects out of multiple existing objects
public class CopyTransform : MonoBehaviour
{
    public Transform srcTransform; // Leave null if using player transform
    public Transform destTransform; // Leave null to use this transform

    public bool copyRotation = false;
    public bool useLocalRotation = false;

    public bool copyPosition = false;
    public bool usePlayerTransform = false;

    public bool usePositionOffset;
    public Vector3 positionOffset;
    public Vector3 vrPositionOffset;

    public bool useLateUpdate = true;

	void Update()
    {
        if (!useLateUpdate)
            Copy();
    }

    void LateUpdate()
    {
        if (useLateUpdate)
            Copy();
    }

    public void Copy()
    {
        if (usePlayerTransform && (Player.instance != null))
            srcTransform = Player.instance.transform;

        if (srcTransform == null)
            return;

        Transform dest = destTransform ?? transform;

        if (copyPosition)
        {
            dest.position = srcTransform.position;

            if (usePositionOffset)
                dest.position += (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) ? positionOffset : vrPositionOffset;
        }

        if (copyRotation)
        {
            if (useLocalRotation)
                dest.rotation = srcTransform.localRotation;
            else
                dest.rotation = srcTransform.rotation;
        }
    }
}
