/*
 * Drives a timed suffocation sequence: a coroutine ramps the emitter force of a FluidVolume found
 * on this object or its children, then drains the player's health, while breathing excitement
 * rises with elapsed time. StartSuffocation launches that coroutine and turns on the helmet
 * pressure light, two hiss sounds and panic breathing. StopSuffocation stops all coroutines and
 * undoes those effects. Elapsed time stops advancing while any menu shows, and
 * StopSuffocationDamage removes the extra drain without ending the sequence.
 */
using System.Collections;
using UnityEngine;
using Fluidity.Volume;
using Fluidity.Simulation;

public class SuffocationFluidLogic : Singleton<SuffocationFluidLogic>
{

    public float phase1Duration = 50;
    public float phase2Duration = 40;
    /// <summary>
    /// Seconds of unpaused phase 3 over which the added drain sums to 1.
    /// </summary>
    public float totalHealthLossDuration = 30;

    FluidVolume fluidVolume;
    Sound.SoundRef hissSound1;
    Sound.SoundRef hissSound2;

    /// <summary>
    /// Once set, nothing in this class clears it, so from then on phase 3 passes only the regen
    /// rate.
    /// </summary>
    bool stopDamage;

    public void StartSuffocation()
    {
        Debug.Log("StartSuffocation");
        StartCoroutine(SuffocationLogic());

        if (Helmet.instance != null)
        {
            Helmet.instance.SetPressureLight(true);

            // Both hisses are attached to the helmet object, and their references are kept so
            // StopSuffocation and OnDisable can stop them.
            hissSound1 = Sound.PlaySound("helmet_leak", Helmet.instance.gameObject, 0.3f, 0.5f);
            hissSound2 = Sound.PlaySound("visor_air_leak_02", Helmet.instance.gameObject, 0.3f, 0.5f);
        }

        BreathingSound.instance.enablePanicSounds = true;
        BreathingSound.instance.minExcitement = 4.1f;
    }

    public void StopSuffocation()
    {
        StopAllCoroutines();
        if (fluidVolume != null && fluidVolume.Simulation != null)
        {
            // Setting the force to zero stops further inflow; the coroutine that was ramping it
            // has already been stopped above.
            fluidVolume.Simulation.emitterForce = 0;
        }

        if (Helmet.instance != null)
        {
            Helmet.instance.SetPressureLight(false);
        }

        if (hissSound1 != null)
        {
            hissSound1.Stop();
            hissSound1 = null;
        }
        if (hissSound2 != null)
        {
            hissSound2.Stop();
            hissSound2 = null;
        }

        BreathingSound.instance.enablePanicSounds = false;
        BreathingSound.instance.minExcitement = 0;
    }

    public void StopSuffocationDamage()
    {
        Debug.Log("Stop damage");
        stopDamage = true;
    }

    void OnDisable()
    {
        // This resets only the sounds and breathing; emitter force and the pressure light keep
        // their current state.
        if (hissSound1 != null)
        {
            hissSound1.Stop();
            hissSound1 = null;
        }
        if (hissSound2 != null)
        {
            hissSound2.Stop();
            hissSound2 = null;
        }

        BreathingSound.instance.enablePanicSounds = false;
        BreathingSound.instance.minExcitement = 0;
    }

    IEnumerator SuffocationLogic()
    {
        // The volume is looked up on every run, first on this object and then in its children;
        // without one the coroutine ends and nothing ramps.
        fluidVolume = GetComponent<FluidVolume>();
        if (fluidVolume == null)
        {
            fluidVolume = GetComponentInChildren<FluidVolume>();
        }
        if (fluidVolume == null)
        {
            Debug.LogError("SuffocationFluidLogic couldn't find the fluid.");
            yield break;
        }


        float t = 0;
        while (true)
        {
            // The Simulation is rechecked every frame, and t still advances on frames where it is
            // missing.
            if (fluidVolume != null && fluidVolume.Simulation != null)
            {
                if (t < phase1Duration)
                {
                    // phase 1
                    // smoothly interpolate to specified emitterForce value
                    float f = t / phase1Duration;
                    // Phase 1 example: with phase1Duration 50, t = 25 gives f = 0.5 and a force of
                    // 0.1.
                    fluidVolume.Simulation.emitterForce = Mathf.Lerp(0f, 0.2f, f);
                }
                else if (t < phase1Duration + phase2Duration)
                {
                    // phase 2
                    float f = (t - phase1Duration) / phase2Duration;
                    // Phase 2 example: with durations 50 and 40, t = 70 gives f = 0.5 and a force
                    // of 0.2 + 0.5 × 14.8 = 7.6.
                    fluidVolume.Simulation.emitterForce = Mathf.Lerp(0.2f, 15f, f);
                }
                else
                {
                    // phase 3
                    if (Player.instance != null)
                    {
                        float regenRate = Player.instance.GetRegenRate();

                        if (MainMenu.instance != null && !MainMenu.instance.IsAnyMenuShowing() && !stopDamage)
                        {
                            // Adds deltaTime / totalHealthLossDuration each frame, about 0.00056
                            // at 60 fps with a duration of 30. While a menu shows or damage is
                            // stopped, only the regen rate is passed.
                            regenRate += Time.deltaTime / totalHealthLossDuration;
                        }

                        Player.instance.TakeDamage(regenRate, false);
                    }
                }
            }

            yield return null;
            // if menu is open freeze game
            if (MainMenu.instance == null || !MainMenu.instance.IsAnyMenuShowing())
            {
                // Time advances after the yield, so t stays frozen while a menu is open; a missing
                // MainMenu counts as no menu showing.
                t += Time.deltaTime;
            }
            // Excitement rises from minExcitement to MAX_EXCITEMENT across phases 1 and 2,
            // reaching halfway at t = 45 of 90, and stays at the maximum in phase 3.
            BreathingSound.SetExcitement(BreathingSound.instance.minExcitement + Mathf.Clamp01(t / (phase1Duration + phase2Duration)) * (BreathingSound.MAX_EXCITEMENT - BreathingSound.instance.minExcitement));
        }
    }

    public void Show()
    {
        // fluidVolume is set only once SuffocationLogic has run, so Show and Hide do nothing
        // before StartSuffocation.
        if (fluidVolume != null)
        {
            fluidVolume.gameObject.SetActive(true);
            fluidVolume.enabled = true;
        }
    }

    public void Hide()
    {
        if (fluidVolume != null)
        {
            fluidVolume.enabled = false;
            fluidVolume.gameObject.SetActive(false);
        }
    }
}
