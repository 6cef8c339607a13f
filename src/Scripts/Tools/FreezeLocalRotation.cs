/*
 * Keeps the local rotation captured in Awake, rewriting it every physics step or, with fixedUpdate
 * off, every frame.
 */
using UnityEngine;

public class FreezeLocalRotation : MonoBehaviour
{
    public Quaternion rotationToKeep;
    public bool fixedUpdate = true;

	void Awake()
	{
		rotationToKeep = transform.localRotation;
	}

	void Update()
    {
        if (!fixedUpdate)
            transform.localRotation = rotationToKeep;
	}

    void FixedUpdate()
    {
        if (fixedUpdate)
            transform.localRotation = rotationToKeep;
    }
}
