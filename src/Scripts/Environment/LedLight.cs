/*
 * Drives an LED mesh's emission color through a MaterialPropertyBlock, optionally mirrored on a
 * connected Light and accompanied by on and off sounds. SetOn chooses between a steady color and
 * coroutine animations (flicker, glow curve, RGB pulse), while SetOff, power loss, dimension
 * changes and room deactivation stop them. Three flags share the state: isOn is the current
 * logical state, wasOn the state to restore when power or activation returns, and isAnimatedOn the
 * momentary visual state that flicker toggles and the curve coroutines check each frame.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
public class LedLight : RoomBehaviour {
    public bool isPowered = true;
    private bool wasOn;
    
    public int materialId = 0;
    [Tooltip("This color is used as the default color in the led's on states")]
    public Color color = Color.white;
    [Tooltip("If random colors are assigned, a new color is randomized from the pool every SetOn")]
    public Color[] randomColors;
    [Tooltip("This color is used as the default color in the led's off states")]
    public Color colorOff = Color.gray;
    public bool isOn = false;
    private bool isAnimatedOn = false;

    [Space(5)]
    [Tooltip("Flicker turns the led on and off with randomized delays")]
    public bool isFlicker;
    public float flickerTurningOnMinDelay;
    public float flickerTurningOnMaxDelay;
    public float flickerTurningOffMinDelay;
    public float flickerTurningOffMaxDelay;

    [Space(5)]
    [Tooltip("Glowing makes the led change its intensity along the 0-1 curve")]
    public bool isGlowing;
    [Tooltip("Color curve creates a new color that changes its intensity along the 0-1 color curves")]
    public bool isColorPulse;
    public float curveSpeed = 1f;
    public float curveOffset;
    [Space(5)]
    public AnimationCurve glowCurve;

    [Space(5)]
    public AnimationCurve redCurve;
    public AnimationCurve blueCurve;
    public AnimationCurve greenCurve;

    public bool useAssignedColorInLight = true;

    public Light connectedLight;
    public bool setLightGameObject;
    
    public bool enableSounds = true;
    public Sound soundOn;
    public Sound soundOff;

    public bool turnOffInDark;
    /// <summary>
    /// State captured on entering the dark dimension; returning to light turns the LED on only if
    /// this is true.
    /// </summary>
    private bool wasOnInLight;
    /// <summary>
    /// Full intensity of the connected light, read in Awake; off sets the light to 0 and the curves
    /// scale this value.
    /// </summary>
    float lightIntensity;
    MeshRenderer meshRenderer;

    /// <summary>
    /// Cleared by RoomActivation when the object was already inactive, so reactivating the room
    /// leaves it hidden.
    /// </summary>
    public bool isActive;

    /// <summary>
    /// Caches the renderer; SetEmissive calls this again if the cache is still null.
    /// </summary>
    bool LoadMat()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        return false;
    }

    void Awake()
    {
        Init();
        LoadMat();
        // Off color as base and on color as emission until Start or OnEnable settles the real
        // state.
        SetMaterialColorBlock("_Color", colorOff);
        SetMaterialColorBlock("_EmissionColor", color);
        if (connectedLight != null)
        {
            lightIntensity = connectedLight.intensity;
        }
    }

    private bool isInited;
    /// <summary>
    /// Runs once, whichever of Awake, OnEnable, SetOn, SetOff or SetPower comes first, copying the
    /// inspector isOn into both remembered states before anything changes it.
    /// </summary>
    private void Init()
    {
        if (isInited)
            return;
        isActive = true;
        wasOnInLight = isOn;
        wasOn = isOn;
        isInited = true;
    }

    protected override void Start()
    {
        base.Start();

        // Without a dimension manager the LED keeps what Awake and OnEnable set and never gets
        // dimension callbacks.
        if (DimensionManager.instance == null)
            return;

		if (isOn && (DimensionManager.instance.currentDimension == DimensionManager.Dimension.LIGHT || !turnOffInDark))
			SetOn();
		else if (!wasOn || isOn)
			SetOff();

		DimensionManager.instance.AddDimensionChangeCallback(DimensionChanged);
    }

    public void DimensionChanged(DimensionManager.Dimension newDimension)
    {
        if (turnOffInDark)
        {
            if (newDimension == DimensionManager.Dimension.DARK)
            {
                wasOnInLight = isOn;
                SetOff();
                // SetOff cleared wasOn; restoring it lets power or re-enabling switch the LED on
                // again.
                wasOn = wasOnInLight;
            }
            else if (newDimension == DimensionManager.Dimension.LIGHT)
            {
                if (wasOnInLight)
                {
                    SetOn();
                }
            }
        }
    }

    void OnEnable()
    {
        Init();
        // Coroutines stop when the object is disabled, so re-enabling calls SetOn to restart any
        // animation; a powered LED with isOn true but wasOn false is left untouched.
        if (isPowered && wasOn && isActive)
        {
            SetOn();
        }
        else if (!isPowered || !isOn)
        {
            StopAllCoroutines();
            SetEmissive(false);
        }
    }

    public override void RoomActivation(bool enabled)
    {
        if (enabled && isActive)
        {
            gameObject.SetActive(true);
            OnEnable();
        }
        else
        {
            // Remembers whether the object was active before hiding it, so a room enable restores
            // only LEDs that were visible.
            isActive = gameObject.activeSelf;
            gameObject.SetActive(false);
        }
    }

    public void SetPower(bool newPower)
    {
        Init();
        isPowered = newPower;
        if (!isPowered)
        {
            SetOffViaPower();
        } else
        {
            if (wasOn)
            {
                SetOn();
            }
        }
    }

    public void SetOn()
    {
        Init();
        if (!isPowered)
        {
            // Unpowered, only the request is recorded, and SetPower(true) turns the LED on later.
            wasOn = true;
            return;
        }
        isOn = true;
        wasOn = true;
        StopAllCoroutines();
        bool animated = false;
        if (isFlicker)
        {
            animated = true;
			// StartCoroutine cannot run on an inactive object; OnEnable calls SetOn again, which
			// starts it.
			if(gameObject.activeInHierarchy)
	            StartCoroutine(Flicker());
            SetEmissive(true);
        }
        // Glow is skipped with color pulse because ColorPulse applies glowCurve itself when
        // isGlowing is set.
        if (isGlowing && !isColorPulse)
        {
            animated = true;
			if(gameObject.activeInHierarchy)
	            StartCoroutine(Glow());
            // Passing false for updateEmission marks the LED lit without writing emission, leaving
            // the color to the coroutine.
            SetEmissive(true, false);
        }
        if (isColorPulse)
        {
            animated = true;
			if(gameObject.activeInHierarchy)
	            StartCoroutine(ColorPulse());
            SetEmissive(true, false);            
        }
        if (!animated)
        {
            SetEmissive(true);
        }
    }

    public void SetOff()
    {
        Init();
        wasOn = false;
        isOn = false;
        StopAllCoroutines();
        SetEmissive(false);
    }

    void SetOffViaPower()
    {
        // Unlike SetOff, keeps wasOn equal to the prior isOn so SetPower(true) restores it.
        wasOn = isOn;
        isOn = false;
        StopAllCoroutines();
        SetEmissive(false);
    }

    public void Toggle()
    {
        if (isOn)
        {
            SetOff();
        }
        else
        {
            SetOn();
        }
    }

    void SetEmissive(bool isEmissive, bool updateEmission = true)
    {
        if (meshRenderer == null)
        {
            LoadMat();
        }
        isAnimatedOn = isEmissive;
        if (isAnimatedOn && updateEmission == true)
        {
            // A new random color is drawn on every lit transition, including each flicker
            // on-phase.
            if (randomColors.Length > 0)
            {
                color = randomColors[Random.Range(0, randomColors.Length)];
            }
            if (connectedLight != null)
            {
                connectedLight.intensity = lightIntensity;
                if (setLightGameObject)
                {
                    connectedLight.gameObject.SetActive(true);
                }
            }
            SetMaterialColorBlock("_EmissionColor", color);
            if (soundOn != null && enableSounds)
            {
				soundOn.Stop();
				soundOn.Play();
			}
        } else if (!isAnimatedOn)
        {
            if (connectedLight != null)
            {
                connectedLight.intensity = 0;
                if (setLightGameObject)
                {
                    connectedLight.gameObject.SetActive(false);
                }
            }
            SetMaterialColorBlock("_EmissionColor", Color.black);
            if (soundOff !=  null && enableSounds)
            {
				soundOff.Stop();
				soundOff.Play();
			}
        }
    }

    /// <summary>
    /// Waits a delay drawn from the range of the phase about to end, so with off delays of 0.05 to
    /// 0.2 the LED stays lit that long before toggling; it loops until SetOff or disabling stops
    /// it.
    /// </summary>
    IEnumerator Flicker()
    {
        while (true)
        {
            float time = 0;
            if (isAnimatedOn)
            {
                time = Random.Range(flickerTurningOffMinDelay, flickerTurningOffMaxDelay);
            } else
            {
                time = Random.Range(flickerTurningOnMinDelay, flickerTurningOnMaxDelay);
            }
            yield return new WaitForSeconds(time);
            SetEmissive(!isAnimatedOn);
        }
    }

    IEnumerator Glow()
    {
        float t = curveOffset;
        if (soundOn != null && enableSounds)
        {
			soundOn.Stop();
			soundOn.Play();
		}
        while (true)
        {
            if (isAnimatedOn)
            {
                // t advances curveSpeed per second and wraps to 0 past 1, so curveSpeed 0.5 gives
                // a 2 s cycle replaying soundOn at each wrap; while flicker keeps it dark, t holds
                // still.
                t += Time.deltaTime * curveSpeed;
                if (t > 1)
                {
                    if (soundOn != null && enableSounds)
                    {
						soundOn.Stop();
						soundOn.Play();
					}
                    t = 0;
                }
                float intensity = glowCurve.Evaluate(t);
                SetMaterialColorBlock("_EmissionColor", color * intensity);

                if (connectedLight != null)
                {
                    if (useAssignedColorInLight)
                        connectedLight.color = color;
                    connectedLight.intensity = intensity * lightIntensity;
                    if (setLightGameObject && (!connectedLight.gameObject.activeSelf))
                    {
                        connectedLight.gameObject.SetActive(true);
                    }
                }
            }

            yield return null;
        }
    }

    IEnumerator ColorPulse()
    {
        if (connectedLight != null && setLightGameObject)
        {
            connectedLight.gameObject.SetActive(true);
        }
        float t = curveOffset;
        while (true)
        {
            if (isAnimatedOn)
            {
                t += Time.deltaTime * curveSpeed;
                if (t > 1)
                {
                    t = 0;
                }

                // The light gets the unscaled pulse color and always the glowCurve intensity,
                // while the emission is scaled by glowCurve only when isGlowing.
                Color pulseColor = new Color(redCurve.Evaluate(t), greenCurve.Evaluate(t), blueCurve.Evaluate(t));
                float intensity = glowCurve.Evaluate(t);

                if (connectedLight != null)
                {
                    if (useAssignedColorInLight)
                        connectedLight.color = pulseColor;
                    connectedLight.intensity = intensity * lightIntensity;
                }

                if (isGlowing)
                {
                    pulseColor *= intensity;
                }
                SetMaterialColorBlock("_EmissionColor", pulseColor);                
            }
            yield return null;
        }
    }

    /// <summary>
    /// A property block changes only this renderer's color without instancing the shared material;
    /// reading the current block first keeps the other color already set.
    /// </summary>
    public void SetMaterialColorBlock(string name, Color newColor)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(block);
        block.SetColor(name, newColor);
        meshRenderer.SetPropertyBlock(block);
    }
}
