/*
 * Keeps a storm shield lever, its two LEDs and the shield animations in step, and it mirrors the
 * open state onto a paired controller. When the handle reaches either end, Open or Close sets the
 * state, updates the partner and starts the shield movement.
 */
using UnityEngine;

public class StormShieldController : MonoBehaviour
{
    public LedLight openLed;
    public LedLight closeLed;
    public bool isOpen;
    public GeneralInteraction handle;
    public AnimateLocalRotation[] shields;
    public StormShieldController secondController;
    public BoxCollider push;

    public GameObject playerBlocker;

    // Use this for initialization
    private void Start()
    {
        SetState(isOpen);
        foreach (AnimateLocalRotation shield in shields)
        {
            shield.SetAnimationDoneDelegate(AnimationDone);
        }
    }

    private void UpdateLeds()
    {
        openLed.SetPower(isOpen);
        closeLed.SetPower(!isOpen);
    }

    public void UpdateHandle()
    {
        // The 5% and 95% thresholds only switch state at the ends of the handle's travel, and only
        // away from the current state.
        if (isOpen && handle.GetCompletionPercentage() < 0.05f)
        {
            Close();
        }
        else if (!isOpen && handle.GetCompletionPercentage() > 0.95f)
        {
            Open();
        }
    }

    private void SetState(bool newIsOpen)
    {
        isOpen = newIsOpen;
        UpdateLeds();
        // SetState changes only the LEDs and the handle, not the shields, so the partner's handle
        // follows without playing the shield sounds a second time.
        handle.SetValue(!isOpen ? 0f : 1f);
    }

    private void Open()
    {
        if (playerBlocker != null)
            playerBlocker.SetActive(false);

        isOpen = true;
        secondController.SetState(isOpen);
        UpdateLeds();
        MoveShields();
    }

    private void Close()
    {
        isOpen = false;
        secondController.SetState(isOpen);
        UpdateLeds();
        MoveShields();
    }

    private void MoveShields()
    {
        Sound.PlaySound("storm_shields_switch", gameObject);
        for (int i = 0; i < shields.Length; i++)
        {
            if (shields[i].IsAnimating())
            {
                // A shield that is still moving is continued toward the new target instead of
                // being restarted.
                shields[i].ContinueAnimating(!isOpen);
            }
            else
            {
                shields[i].StartAnimating(!isOpen);
            }
            // Each stress sound starts at a random point within the first 30% of that shield's
            // duration.
            Sound.PlaySoundDelayed("storm_shields_stress", Random.value * shields[i].duration * .3f, shields[i].gameObject);
        }
    }

    public void AnimationDone(SimpleAnimator animator)
    {
        Sound.PlaySound("storm_shields_down", animator.gameObject);
    }
}
