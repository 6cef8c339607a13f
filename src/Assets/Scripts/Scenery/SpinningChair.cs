/*
 * Turns the chair's spin rate into the push strength of a linked PushBackPlayer each frame,
 * clamped to a maximum of 60.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SpinningChair : MonoBehaviour {

    public PushBackPlayer pushBackPlayer;

    Rigidbody rb;

    float maxPower = 60;

	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody>();
        if (pushBackPlayer == null)
        {
            Debug.LogError("No push back for spinning chair.", gameObject);
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (rb != null && pushBackPlayer != null)
        {
            // The square of the angular speed is scaled by 30, so 1 rad/s gives 30, and from about
            // 1.41 rad/s it stays at 60.
            pushBackPlayer.power = Mathf.Clamp(rb.angularVelocity.sqrMagnitude * 30, 0, maxPower);
        }
        else
        {
            // This branch also runs when only pushBackPlayer is missing; then it re-fetches the
            // Rigidbody every frame and does nothing else.
            rb = GetComponent<Rigidbody>();
            if (rb == null)
            {
                Debug.LogError("No rb attached to spinning chair: Disabling script", gameObject);
                enabled = false;
            }
        }
	}
}
