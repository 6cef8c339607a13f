/*
 * Plays one sound when the hinge's absolute angle rises past tolerance and another when it falls
 * back under it.
 */
using UnityEngine;

public class HingeJointSound : MonoBehaviour
{
    public HingeJoint joint;
    public string fromMinSound;
    public string toMinSound;

    private float prevAngle;

    public float tolerance = 1f;

    private void Update()
    {
        float newAngle = Mathf.Abs(joint.angle);

        if(newAngle > tolerance && prevAngle <= tolerance)
        {
            Sound.PlaySound(fromMinSound, gameObject);
        }
        else if(newAngle < tolerance && prevAngle >= tolerance)
        {
            Sound.PlaySound(toMinSound, gameObject);
        }

        // Kept each frame so that only crossings trigger sounds, not holding still.
        prevAngle = newAngle;
    }
}
