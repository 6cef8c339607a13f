/*
 * Toggles a lighter between open and closed on each use. Opening activates the fire fluid, starts
 * emission, fades the light in and starts the sounds. Closing stops emission, fades the light out
 * and, after 0.35 s, deactivates the fluid, unless the lighter was reopened or closed again in the
 * meantime. While the lighter is open, LateUpdate scales the flame force and the light by how
 * upright the lighter is.
 */
using UnityEngine;
using System.Collections;

public class LighterUse : SecondaryUse
{
    private bool open = false;
    private bool animating = false;

    public Fluidity.Volume.FluidVolume fireFluid;
    public MeshRenderer fireRenderer;
    public SimpleAnimator animator;
    public Light fireLight;
    public MovementSound movementSound;

    public string startSound;
    public string burnSound;
    public string stopSound;
    private Sound.SoundRef burnSoundRef = null;

    private IEnumerator lightFade = null;
    /// <summary>
    /// Counts closes, so that a delayed shutdown can tell whether it is still the latest close.
    /// </summary>
    private int closeCount = 0;

    /// <summary>
    /// Stays true for up to 0.35 s after closing, until the delayed shutdown deactivates the fluid.
    /// </summary>
    public bool IsBurning { get { return fireFluid.gameObject.activeSelf; } }

    public override void Awake()
    {
        isDefault = false;
    }

    /// <summary>
    /// Runs as a coroutine. It removes the fluid's highlight, zeroes the flame force, and hides the
    /// fire after one second. It exits at once if there is no fluid or simulation.
    /// </summary>
    IEnumerator Start()
    {
        if (fireFluid == null || fireFluid.Simulation == null)
        {
            yield break;
        }

        var highlightObject = fireFluid.GetComponent<HighlightObject>();
        if (highlightObject != null)
        {
            Destroy(highlightObject);
        }

        fireFluid.Simulation.emitterForce = 0;
        yield return new WaitForSeconds(1f);
        fireFluid.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops emission and sound but leaves the open flag unchanged.
    /// </summary>
    public override void OnDrop()
    {
        if (fireFluid != null && fireFluid.Simulation != null)
        {
            fireFluid.Simulation.emitFluid = false;
            fireFluid.IsTranslatingFixedGrid = false;
        }

        StopBurnSound();
    }

    public override void Use()
    {
        if (animating)
        {
            return;
        }

        // Opening gets the two-pulse effect; closing gets a single pulse.
        if (!open)
        {
            StartCoroutine(VibrateEffect());
        }
        else
        {
            Vibration.instance.Vibrate(0.2f, 0.2f, 0.2f, 0);
        }

        StartCoroutine(Animate());
    }

    public void LateUpdate()
    {
        if (open)
        {
            // 1 when upright, -1 when upside down.
            var up = transform.up.y;

            var force = 4f;
            // Only downward tilt weakens the flame: up -0.5 gives 4*(1-0.59), about 1.6, and fully
            // inverted gives 0.
            if (up < 0f)
            {
                force *= 1f - (Mathf.Pow(Mathf.Abs(up), 0.75f));
            }

            fireFluid.Simulation.emitterForce = force;
            // The factor is 1 at full force, so only tilting dims the light; the LightFade loop
            // pulls the intensity back each frame.
            fireLight.intensity *= 0.25f * force;

            // The renderer is fetched lazily from the fluid and re-enabled every frame while open.
            if (fireRenderer == null)
            {
                fireRenderer = fireFluid.GetComponent<MeshRenderer>();
            }
            if (fireRenderer != null && fireRenderer.enabled == false)
            {
                fireRenderer.enabled = true;
            }
        }
    }

    private IEnumerator Animate()
    {
        animating = true;

        // lightFade was set by the previous opening, so the running fade is replaced by one fading
        // to zero.
        if (open)
        {
            fireFluid.Simulation.emitFluid = false;

            StopCoroutine(lightFade);
            StartCoroutine(lightFade = LightFade(0f));
        }

        animator.StartAnimating(open);

        if (!open)
        {
            fireFluid.gameObject.SetActive(true);
            fireFluid.Simulation.emitFluid = true;
            fireFluid.IsTranslatingFixedGrid = true;

            StartCoroutine(lightFade = LightFade(0.1f));
            PlayStartSound();
            // The null check keeps a second burn loop from starting when the lighter reopens
            // before the old one stopped.
            if (burnSoundRef == null && burnSound != null && burnSound.Length > 0)
            {
                burnSoundRef = Sound.PlaySound(burnSound, gameObject);
            }
        }

        open = !open;
        animating = false;

        if (!open)
        {
            // If the lighter reopens, or closes again, within 0.35 s, this older close bails out.
            var closeId = ++closeCount;
            yield return new WaitForSeconds(0.35f);
            if (open || closeId != closeCount)
            {
                yield break;
            }
            fireFluid.gameObject.SetActive(false);
            fireFluid.IsTranslatingFixedGrid = false;
            PlayStopSound();
        }

        yield return null;
    }

    private IEnumerator LightFade(float target, float duration = 0.35f)
    {
        var t = 0f;
        // The start point is fixed rather than the current intensity: 0 when fading in, 0.1 when
        // fading out.
        var src = target > 0f ? 0f : 0.1f;
        while (t < duration)
        {
            fireLight.intensity = Mathf.Lerp(src, target, t / duration);
            yield return null;

            t += Time.deltaTime;
        }

        fireLight.intensity = target;
        var prevPos = transform.position;

        // Only a fade-in continues, flickering until the coroutine is stopped on close.
        if (target > 0f)
        {
            while (true)
            {
                var velocity = transform.position - prevPos;
                prevPos = transform.position;

                // Moving 0.02 units in a frame gives 1-0.6 = 0.4; 1/30 unit or more turns the
                // light off.
                var speedMultiplier = 1 - Mathf.Clamp01(velocity.magnitude * 30);

                // The flicker varies by up to 10% of the target through nested sines; the 0.75
                // lerp keeps 75% of the current intensity, smoothing the change.
                fireLight.intensity = Mathf.Lerp(speedMultiplier * (target + 0.1f * target * Mathf.Sin(Time.time + Mathf.Sin(Time.time * 3.75f))), fireLight.intensity, 0.75f);
                yield return null;
            }
        }
    }

    private IEnumerator VibrateEffect()
    {
        // Two pulses 0.2 s apart, with the first two values swapped.
        Vibration.instance.Vibrate(0.15f, 0f, 0.25f, 0);
        yield return new WaitForSeconds(0.2f);
        Vibration.instance.Vibrate(0f, 0.15f, 0.25f, 0);
    }

    void PlayStartSound()
    {
        if (startSound != null && startSound.Length > 0)
        {
            Sound.PlaySound(startSound, gameObject);
        }

        if (movementSound != null)
        {
            movementSound.enableSound = true;
        }
    }

    void PlayStopSound()
    {
        if (stopSound != null && stopSound.Length > 0)
        {
            Sound.PlaySound(stopSound, gameObject);
        }

        StopBurnSound();
    }

    /// <summary>
    /// Also called from OnDrop; it disables the movement sound that PlayStartSound enabled.
    /// </summary>
    void StopBurnSound()
    {
        if (burnSoundRef != null)
        {
            burnSoundRef.Stop();
            burnSoundRef = null;
        }

        if (movementSound != null)
        {
            movementSound.enableSound = false;
        }
    }
}
