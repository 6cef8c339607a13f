/*
 * Lets the player scrub a legacy Animation clip with hand or mouse input, or play it outright, and
 * saves how far it got. Start either freezes the clip at startAmount or, with autoPlay, stops it
 * until interaction begins. Each Interact moves the clip time from input and fires min, max or
 * always triggers. Releasing past autoPlayToEndValue switches to autoPlay and hands off to the
 * AutoPlayToEnd coroutine. SetValue writes a normalized position and pins speed to 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimatedInteraction : NaturalInteraction, IPersistent {

    #region Parameters
    public Animation anim;
    public string animationName;
    public bool useX = false;
    public bool useY = true;
    public bool invertXInput = false;
    public bool invertYInput = false;
    public bool oneWay = false;
    public bool autoPlay = true;
    /// <summary>
    /// In manual mode, speed scales input into seconds of clip time per call. In autoPlay mode it
    /// is the playback speed.
    /// </summary>
    public float speed = 1.0f;
    public bool autoPlayToEnd = true;
    /// <summary>
    /// Fraction of the clip, 0 to 1, beyond which letting go finishes the clip automatically.
    /// </summary>
    public float autoPlayToEndValue = 0.5f;
    public bool disableCollidersAfterFinish = false;
    public float startAmount = 0;
    #endregion

    /// <summary>
    /// Once true, Interact ignores all input. It is set when a one-way clip reaches its end or when
    /// autoplay-to-end takes over.
    /// </summary>
    private bool used = false;

    private string saveId;

    /// <summary>
    /// Normalized progress that gets saved. SetValue, one-way completion and AutoPlayToEnd update
    /// it.
    /// </summary>
    private float completion;

    #region Save/Load

    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {

        Dictionary<string, string> data = new Dictionary<string, string>();

        SaveManager.SavePersistentFloat(completion, "CompletionPercentage", ref data);
        SaveManager.SavePersistentBool(used, "used", ref data);
        // Only the first collider's state is saved, and Load applies it to every collider.
        if(colliders.Length > 0) {
            SaveManager.SavePersistentBool(colliders[0].enabled, "colliders", ref data);
        }

        return data;

    }

    public void Load(Dictionary<string, string> data) {

        // The local value is passed to SetValue, which stores it in the completion field.
        float completion = SaveManager.LoadPersistentFloat("CompletionPercentage", ref data);
        startAmount = completion;
        SetValue(startAmount);

        // used is restored after SetValue so a finished interaction stays locked after loading.
        used = SaveManager.LoadPersistentBool("used", ref data);

        if(colliders.Length > 0) {

            bool collidersEnabled = SaveManager.LoadPersistentBool("colliders", ref data);

            for(int i = 0; i < colliders.Length; i++) {
                colliders[i].enabled = collidersEnabled;

            }

        }

    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public void InitPersistent() {

        if(anim == null) {

            enabled = false;
            Debug.LogError("No animation found on animated interaction!", gameObject);
            return;

        }

        if(Application.isPlaying) {

            saveId = "animatedinteraction_" + SaveManager.CreateIDForStaticGameObject(gameObject);
            Singleton<SaveManager>.instance.AddPersistentObject(this);

        }
    }

    #endregion Save/Load

    protected override void Start() {

        base.Start();

        // Manual mode plays the clip at speed 0 so its state exists and its time can be scrubbed.
        if(autoPlay == false) {

            anim[animationName].speed = 0;
            anim.Play(animationName);

        } else {

            anim.Stop();

        }

        SetValue(startAmount);

    }

    //override from NaturalInteraction. Start interaction from hand
    public override bool StartInteraction(Hand interactHand = null) {

        base.StartInteraction(interactHand);

        if(autoPlay == false) {

            // Camera movement is turned off while scrubbing, and StopInteraction turns it back on.
            SetPlayerCameraMovement(false);

        } else {

            anim[animationName].speed = speed;
            anim.Play(animationName);

        }

        return true;

    }

    public override void StopInteraction() {

        smoothCameraDisable = true;

        base.StopInteraction();

        SetPlayerCameraMovement(true);

        // Example: release at 60% with a threshold of 0.5, and the clip plays forward at speed
        // while AutoPlayToEnd finishes it. Release at 40%, and the clip stays frozen where it was.
        if (!used && autoPlayToEnd) {

            float value = anim[animationName].time / anim[animationName].length;

            if (value > autoPlayToEndValue) {

                autoPlay = true;
                used = true;

                anim[animationName].speed = speed;
                anim.Play();

                StartCoroutine("AutoPlayToEnd");

            }
        }

    }

    //override from Interaction to update the animation every frame
    public override void Interact() {

        if (!used) {

            base.Interact();

            if (!autoPlay) {

                if (hand != null) {

                    // Only vertical hand velocity counts. In oneWay mode negative values are
                    // clamped away, so the clip can only advance.
                    float y = Singleton<HandControls>.instance.GetVelocity(hand.handID).y;
                    if (oneWay) {
                        y = Mathf.Clamp(y, 0, 1);
                    } else {
                        y = Mathf.Clamp(y, -1, 1);
                    }
                    // Example: y = 0.5 and speed 1 add 0.5 seconds of clip time. Time is not
                    // clamped here, so the fraction can pass 1 or drop below 0.
                    anim[animationName].time += y * speed;
                    SetValue(anim[animationName].time / anim[animationName].length);

                } else {

                    // Controller axes count double compared with the mouse. Inversion comes after
                    // the clamp, so an inverted one-way input runs from -1 to 0.
                    float x = (Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2);
                    float y = (Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2);

                    if (oneWay) {
                        x = Mathf.Clamp(x, 0, 1);
                        y = Mathf.Clamp(y, 0, 1);
                    } else {
                        x = Mathf.Clamp(x, -1, 1);
                        y = Mathf.Clamp(y, -1, 1);
                    }

                    if (invertXInput) {
                        x = -x;
                    }

                    if (invertYInput) {
                        y = -y;
                    }

                    // The flags only decide whether any movement counts. Once one passes, x and y
                    // are both added.
                    if ((useX && x != 0) || (useY && y != 0)) {
                        anim[animationName].time += (y + x) * speed;
                        SetValue(anim[animationName].time / anim[animationName].length);
                    }
                }

            }

            float percent = anim[animationName].time / anim[animationName].length;
            // Only one-way clips lock at the end. Two-way clips can still be scrubbed back.
            if (oneWay && percent >= 1) {
                anim[animationName].time = anim[animationName].length;
                completion = GetCompletionPercentage();
                used = true;
                TestForDisableColliders();
                StopInteraction();
            }

            TestForTriggers(percent);
        }
    }

    #region Accessors

    public override float GetCompletionPercentage() {
        return anim[animationName].time / anim[animationName].length;
    }

    /// <summary>
    /// Converts v to clip seconds, e.g. 0.25 of a 4 s clip is 1 s. The clip then plays at speed 0
    /// so the pose shows without advancing.
    /// </summary>
    public void SetValue(float v) {
        completion = v;
        anim[animationName].time = v * anim[animationName].length;
        anim[animationName].speed = 0;
        anim.Play();
    }

    #endregion Accessors

    private void TestForDisableColliders() {

        if (disableCollidersAfterFinish) {

            for (int i = 0; i < colliders.Length; i++) {
                colliders[i].enabled = false;
            }

        }

    }

    /// <summary>
    /// Below 0 fires Minimum and above 1 fires Maximum, when the configured trigger allows it.
    /// Always fires on every call, whatever the value.
    /// </summary>
    private void TestForTriggers(float v) {

        if (v <= 0) {
            if (trigger == Trigger.MinAndMax || trigger == Trigger.Minimum)
                FireTrigger(Trigger.Minimum);
        }
        else if (v >= 1) {
            if (trigger == Trigger.MinAndMax || trigger == Trigger.Maximum)
                FireTrigger(Trigger.Maximum);
        }
        if (trigger == Trigger.Always) {
            FireTrigger(Trigger.Always);
        }

    }

    /// <summary>
    /// Waits one frame at a time until the clip stops. It then pins the state to the end and fires
    /// triggers as if at 1.
    /// </summary>
    private System.Collections.IEnumerator AutoPlayToEnd() {
        
        while (anim.isPlaying)
            yield return null;
        
        TestForDisableColliders();
        completion = 1;
        anim[animationName].time = anim[animationName].length;
        TestForTriggers(1);
    }

}
