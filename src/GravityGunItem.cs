/*
 * Suspends gravity and adds drag on the attached Rigidbody while a caller keeps calling
 * GravityGunThisFrame. The first FixedUpdate without such a call restores the saved gravity flag,
 * subtracts the same drag and removes the component.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GravityGunItem : MonoBehaviour {
    private const float additionalDrag = 2f;
    private const float additionalAngularDrag = 0.5f;
    private bool thisFrame;
    private bool useGravity;
    private Rigidbody rb;
    
	// Use this for initialization
	void Start () {
	    if(GetComponent<Rigidbody>() == null)
	    {
	        Destroy(this);
	        return;
	    }
        rb = GetComponent<Rigidbody>();
	    useGravity = rb.useGravity;
	    rb.useGravity = false;
	    rb.drag += additionalDrag;
	    rb.angularDrag += additionalAngularDrag;
	}

    public void GravityGunThisFrame()
    {
        thisFrame = true;
    }

    private void FixedUpdate()
    {
        if (!thisFrame)
        {
            rb.useGravity = useGravity;
            rb.drag -= additionalDrag;
            rb.angularDrag -= additionalAngularDrag;
            Destroy(this);
        }
        // Cleared after every physics step, so the caller must call again before the next step to
        // keep the effect.
        thisFrame = false;
    }
}
