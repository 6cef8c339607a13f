/*
 * Drops the battery once it has been moved past halfway. It gains a 9 kg rigidbody with a push and
 * a spin, plus collision sounds, and after one second its interaction and this script are
 * disabled.
 */
using UnityEngine;

public class EmergencyBattery : MonoBehaviour {
    private GeneralInteraction gi;

    void Awake()
    {
        this.gi = this.GetComponent<GeneralInteraction>();
    }

    public void Move(float percetage)
    {
        // The Rigidbody check makes this happen only once, because later calls find the body
        // already there.
        if(percetage > 0.5f && GetComponent<Rigidbody>() == null)
        {
            Rigidbody rigidbody = this.gameObject.AddComponent<Rigidbody>();
            rigidbody.mass = 9.0f;
            rigidbody.AddForce(this.transform.parent.forward * 8.0f);
            rigidbody.angularVelocity = this.transform.right * 10.0f;

            //libes rigidbody sounds but also plays nice clanging metal sound when battery falls down
            RigidbodySounds rbSounds = this.gameObject.AddComponent<RigidbodySounds>();
            rbSounds.impulseSound = "metal_collision";
            rbSounds.impulseLimit = 0.5f;

            rigidbody.angularDrag = 2.0f;

            this.gi.selectable = false;
            this.Invoke("DisableAll", 1.0f);
        }
    }

    void DisableAll()
    {
        this.gi.enabled = false;
        this.enabled = false;
    }
}
