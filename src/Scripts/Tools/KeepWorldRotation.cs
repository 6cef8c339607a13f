/*
 * Copies srcTransform's world rotation onto this object each frame, in Update or LateUpdate
 * depending on useLateUpdate.
 */
using UnityEngine;

public class KeepWorldRotation : MonoBehaviour
{
	public Transform srcTransform;

    public bool useLateUpdate = true;

    void Update()
    {
        if (!useLateUpdate)
            SetRotation();
    }

    void LateUpdate()
    {
        if (useLateUpdate)
            SetRotation();
    }

    void SetRotation()
    {
        transform.rotation = srcTransform.rotation;
    }
}
