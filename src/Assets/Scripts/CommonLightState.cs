/*
 * Drives a Light from a small state machine in which each LightState value indexes a
 * LightConfiguration in configuration. SetState applies that entry's color and intensity to
 * targetLight, and starts a blinking coroutine when the entry asks for one. Update watches the
 * public lightState field, so a value written directly to it (for example in the inspector) is
 * applied on the next frame.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class CommonLightState : MonoBehaviour 
{
    public struct LightConfiguration
    {
        public Color color;
        public float intensity;
        public bool blinkAnimation;

        public LightConfiguration(Color color, float intensity, bool blinkAnimation = false)
        {
            this.color = color;
            this.intensity = intensity;
            this.blinkAnimation = blinkAnimation;
        }
    }

    public enum LightState
    {
        Normal,
        Warning,
        Good,
        Off
    }

    public LightState lightState;
    private LightState prevState;

    public Light targetLight;
    
    /// <summary>
    /// Entries must stay in LightState order (Normal, Warning, Good, Off) because SetState indexes
    /// this array by the enum's integer value.
    /// </summary>
    public LightConfiguration[] configuration = 
    {
        new LightConfiguration(Color.white, 1, false),
        new LightConfiguration(Color.red, 1, true),
        new LightConfiguration(Color.green, 1, false),
        new LightConfiguration(Color.black, 0, false)
    };

	// Use this for initialization
	void Start() 
	{
	
	}

    public float maxIntensity = 8f;
    public float maxAreaIntensity = 2f;


	// Update is called once per frame
	void Update () 
	{
        // Forced because lightState already holds the new value here, so SetState's own equality
        // check would otherwise return early.
        if(lightState != prevState)
        {
            SetState(lightState, true);
        }

        prevState = lightState;
	}

    public void SetState(LightState state, bool forced = false)
    {
        // Skips the work when the state is unchanged, unless forced.
        if(lightState == state && forced == false)
        {
            return;
        }

        lightState = state;
        var config = configuration[(int)lightState];

        SetLight(config.color, config.intensity);
        
        if(config.blinkAnimation)
        {
            StartBlink();
        }
    }

    private void SetLight(Color targetColor, float intensity)
    {
        // Stops any running blink before applying new settings, even when no light is assigned.
        StopAllCoroutines();
        
        if(targetLight != null)
        {
            targetLight.color = targetColor;
            targetLight.intensity = intensity;
            // A zero intensity, as in the Off entry, disables the light entirely.
            targetLight.enabled = intensity > 0;
        }
    }

    private void StartBlink()
    {
        StartCoroutine(BlinkingAnimator(4));
    }

    IEnumerator BlinkingAnimator(float speed)
    {
        float t = 0;
        while(true)
        {
            t += Time.deltaTime;
            // The factor swings between 0 and 1; with speed 4 the sine has a period of 2π/(4π) =
            // 0.5 s, which gives two blinks per second.
            float intensity = 0.5f + 0.5f * Mathf.Sin(t * Mathf.PI * speed);
            if(targetLight != null)
            {
                // The base intensity is read every frame, so it follows whatever state lightState
                // currently holds.
                targetLight.intensity = configuration[(int)lightState].intensity * intensity;
            }
            yield return null;
        }
    }
}
