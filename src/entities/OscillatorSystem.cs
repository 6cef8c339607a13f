/*
 * Drives a puzzle made of three waves. Each frame it maps every phase and frequency controller's
 * completion percentage onto that wave's min/max range and writes the results to the oscillator
 * material. Only while the dark dimension is current, it also rebuilds a looping audio clip from
 * the same waves and runs the solution check. The check and the audio share solvedTime: it counts
 * how long the waves have stayed aligned, makes the sound louder as that time grows, and calls
 * OnSolve once it passes three seconds. OnSolve triggers LabEntityPuzzle's Explode, and only
 * isSolved is saved through SaveManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OscillatorSystem : MonoBehaviour, IPersistent {
    [Serializable]
    public class OscillatorSettings {
        /// <summary>
        /// The completion percentage of each controller is lerped between the matching min/max
        /// range below to give the live phase or frequency.
        /// </summary>
        public NaturalInteraction phaseController;
        public NaturalInteraction frequencyController;

        /// <summary>
        /// Phase offset in radians, added inside Mathf.Sin.
        /// </summary>
        public float minPhase = 0f;
        public float maxPhase = Mathf.PI;

        public float minFrequency = 0f;
        public float maxFrequency = 8f;

        /// <summary>
        /// Power and thickness reach the material unchanged, as the third and fourth components of
        /// its wave vector.
        /// </summary>
        public float power = 0.5f;
        public float thickness = 50f;

        public Color color;
    }

    /// <summary>
    /// CheckSolution and UpdateAudio index entries 0 to 2 directly, so they need at least three
    /// entries with both controllers set; UpdateMaterial copes with fewer.
    /// </summary>
    public List<OscillatorSettings> settings;

    public MeshRenderer oscillator;
    Material mat;
    bool isSolved;
    public float speed = 1f;
    public float brightness = 8f;

    public PlayerInteraction punchablePart;

    AudioSource audioSource;
    float[] audioData;
    /// <summary>
    /// At the 44100 Hz rate used in Start, 22050 samples make a half-second clip.
    /// </summary>
    const int SAMPLECOUNT = 22050;
    const float TO_AUDIO_FREQ = 21.975f;
    bool playSound = true;

    /// <summary>
    /// Seconds of consecutive dark-dimension frames that passed the check; one failing frame resets
    /// it to zero.
    /// </summary>
    float solvedTime = 0f;
    float lastAudioUpdate = 0f;

    // IPersistent
    public void InitPersistent() {
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    void Start() {
        // Initialize material stuff
        if(oscillator != null) {
            // Renderer.material gives this renderer its own material instance, so the SetVector
            // and SetColor calls affect only this oscillator.
            mat = oscillator.material;
        }

        // Initialize audio
        if(audioSource == null) {
            audioSource = oscillator.gameObject.AddComponent<AudioSource>();
        }

        // The clip is mono and not streamed, and it starts empty; UpdateAudio fills it through
        // SetData.
        AudioClip clip = AudioClip.Create("mfx_sound", SAMPLECOUNT, 1, 44100, false);
        audioSource.clip = clip;
        audioSource.loop = true;
        // A fully 3D source whose volume fades linearly from 1 to 5 units away.
        audioSource.spatialBlend = 1f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 5f;
        audioSource.volume = 0.2f;

        // The buffer is the same length as the clip, so each SetData call overwrites the whole
        // loop.
        audioData = new float[SAMPLECOUNT];
    }

    void Update() {
        UpdateMaterial();

        // Only play sound and check this if we're in the dark world
        if(Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK) {
            UpdateAudio();
            CheckSolution();
        }
    }
    
    /// <summary>
    /// See if the player's current configuration is correct to beat the puzzle
    /// </summary>
    void CheckSolution() {
        // The 0.01-scaled value divides the sine argument, so it acts as a period: with dt 0.02, a
        // setting of 8 gives 0.08 / 0.02 = 4 samples per cycle.
        float f1 = Mathf.Lerp(settings[0].minFrequency, settings[0].maxFrequency, settings[0].frequencyController.GetCompletionPercentage()) * 0.01f;
        float p1 = Mathf.Lerp(settings[0].minPhase, settings[0].maxPhase, settings[0].phaseController.GetCompletionPercentage());

        float f2 = Mathf.Lerp(settings[1].minFrequency, settings[1].maxFrequency, settings[1].frequencyController.GetCompletionPercentage()) * 0.01f;
        float p2 = Mathf.Lerp(settings[1].minPhase, settings[1].maxPhase, settings[1].phaseController.GetCompletionPercentage());
        
        float f3 = Mathf.Lerp(settings[2].minFrequency, settings[2].maxFrequency, settings[2].frequencyController.GetCompletionPercentage()) * 0.01f;
        float p3 = Mathf.Lerp(settings[2].minPhase, settings[2].maxPhase, settings[2].phaseController.GetCompletionPercentage());

        float dt = 0.02f;

        float totalRisingWaveAmplitude = 0f;
        int amplitudeCount = 0;

        float prevDelta = 0f;
        float prev = 0f;

        // Sample values
        for(int s = 0; s < 100; s++) {
            float val = 0;

            val += Mathf.Sin((2 * Mathf.PI * s) * dt * (1f/f1) + p1);
            val += Mathf.Sin((2 * Mathf.PI * s) * dt * (1f/f2) + p2);
            val += Mathf.Sin((2 * Mathf.PI * s) * dt * (1f/f3) + p3);

            // A sign change in the slope marks a peak or a trough, and its magnitude is added to
            // the total. The first sample never counts, because prevDelta starts at 0.
            if(prevDelta > 0f && val < prev) {
                totalRisingWaveAmplitude += Mathf.Abs(val);
                amplitudeCount++;
            }else if(prevDelta < 0f && val > prev) {
                totalRisingWaveAmplitude += Mathf.Abs(val);
                amplitudeCount++;
            }

            prevDelta = val - prev;
            prev = val;
        }

        float avgAmplitude = amplitudeCount > 0 ? totalRisingWaveAmplitude / (float)amplitudeCount : 0f;

        // Each of the three sines is at most 1, so the sum can reach 3. An average above 2.7 means
        // the turning points nearly coincide.
        if(avgAmplitude > 2.7f) {
            // At 60 fps the check must pass in just over 180 frames in a row.
            solvedTime += Time.deltaTime;
        } else {
            solvedTime = 0;
        }

        if(solvedTime > 3f) {
            // Runs on every frame after the threshold; the guard inside OnSolve makes it act once.
            OnSolve();
        }
    }

    void UpdateAudio() {
        // Rebuilds the 22050 samples at most once per 0.1 s of game time.
        if(Time.time - lastAudioUpdate < 0.1f) {
            return;
        }
        lastAudioUpdate = Time.time;

        float f1, p1, f2, p2, f3, p3;

        OscillatorSettings s = settings[0];
        // x runs from 0 to 1 across the clip, so this value is cycles per clip, which is twice
        // that many cycles per second for a half-second clip.
        f1 = Mathf.Lerp(s.minFrequency, s.maxFrequency, s.frequencyController.GetCompletionPercentage()) * TO_AUDIO_FREQ;
        p1 = Mathf.Lerp(s.minPhase, s.maxPhase, s.phaseController.GetCompletionPercentage());

        s = settings[1];
        f2 = Mathf.Lerp(s.minFrequency, s.maxFrequency, s.frequencyController.GetCompletionPercentage()) * TO_AUDIO_FREQ;
        p2 = Mathf.Lerp(s.minPhase, s.maxPhase, s.phaseController.GetCompletionPercentage());

        s = settings[2];
        f3 = Mathf.Lerp(s.minFrequency, s.maxFrequency, s.frequencyController.GetCompletionPercentage()) * TO_AUDIO_FREQ;
        p3 = Mathf.Lerp(s.minPhase, s.maxPhase, s.phaseController.GetCompletionPercentage());

        for(int i = 0; i < audioData.Length; i++) {
            float x = ((float)i / (float)SAMPLECOUNT);

            float v = 0f;

            // Each wave has amplitude 0.01, so the sum stays within ±0.03 before any gain.
            v += Mathf.Sin(2 * Mathf.PI * x * f1 + p1) * 0.01f;
            v += Mathf.Sin(2 * Mathf.PI * x * f2 + p2) * 0.01f;
            v += Mathf.Sin(2 * Mathf.PI * x * f3 + p3) * 0.01f;

            // Ramps the first and last 10% of the clip to zero so the loop starts and ends at
            // silence. For example, x = 0.05 halves v.
            if(x < 0.1f) {
                v *= x / 0.1f;
            } else if(x > 0.9f) {
                v *= 1.0f - (x - 0.9f) / 0.1f;
            }

            if(solvedTime > 0f && !isSolved) {
                // The gain grows with solvedTime and is clamped: at 2 s the gain is ×6, taking a
                // 0.03 peak to 0.18.
                v = Mathf.Clamp(v * 3f * solvedTime, -0.3f, 0.3f);
            }
            audioData[i] = v;
        }

        audioSource.clip.SetData(audioData, 0);
        if(!isSolved) {
            // Volume rises from 0.2 to 0.8 at three seconds of alignment.
            audioSource.volume = 0.2f + Mathf.Clamp(solvedTime, 0f, 3f) * 0.2f; //Use solvedTime as indication of how close we are to a solution so we can turn up the volume
        } else {
            audioSource.volume = 0.2f;
        }
        
        // A ToggleAudio change takes effect here, so only on the next refresh in the dark
        // dimension.
        if(playSound && !audioSource.isPlaying) {
            audioSource.Play();
        } else if(!playSound && audioSource.isPlaying) {
            audioSource.Stop();
        }
    }

    public void ToggleAudio() {
        Sound.PlaySound("can_full_collision", (punchablePart != null) ? punchablePart.gameObject : oscillator.gameObject, 1f, 0.5f);
        Sound.PlaySound("shovel_collision", (punchablePart != null) ? punchablePart.gameObject : oscillator.gameObject, 0.2f, 1f);

        playSound = !playSound;
    }

    /// <summary>
    /// Updates the oscillator material to reflect the current state of the puzzle
    /// </summary>
    void UpdateMaterial() {
        // 3 is the max number of waves supported by the material, so apply the first three settings
        for(int i = 0; i < 3; i++) {
            if(i >= settings.Count) {
                mat.SetColor("_OscColor" + (i + 1), Color.black);
                continue;
            }

            OscillatorSettings s = settings[i];

            // A missing controller falls back to the range minimum.
            float p = s.phaseController != null ? Mathf.Lerp(s.minPhase, s.maxPhase, s.phaseController.GetCompletionPercentage()) : s.minPhase;
            float f = s.frequencyController != null ? Mathf.Lerp(s.minFrequency, s.maxFrequency, s.frequencyController.GetCompletionPercentage()) : s.minFrequency;

            float a = s.power;
            float t = s.thickness;

            // Packed as (phase, frequency, power, thickness). This frequency is unscaled, unlike
            // in CheckSolution and UpdateAudio.
            Vector4 osc = new Vector4(p, f, a, t);

            mat.SetVector("_Osc" + (i + 1), osc);
            mat.SetColor("_OscColor" + (i + 1), s.color);
        }

        mat.SetFloat("_Speed", speed);
        mat.SetFloat("_Brightness", brightness);
    }

    void OnSolve() {
        if(isSolved) {
            return;
        }

        isSolved = true;
        Singleton<LabEntityPuzzle>.instance.Explode();
    }

    public string GetUniqueID() {
        // A fixed key, so the save data can tell only one instance apart.
        return "OscillatorSystem";
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public Dictionary<string, string> GetSaveData() {
        Dictionary<string, string> data = new Dictionary<string, string> ();

        SaveManager.SavePersistentBool(isSolved, "isSolved", ref data);

        return data;
    }
    
    public void Load(Dictionary<string, string> data) {
        isSolved = SaveManager.LoadPersistentBool("isSolved", ref data);

        if(isSolved) {
            // A loaded solved state hides the cube root without calling Explode, and isSolved now
            // blocks OnSolve.
            Singleton<LabEntityPuzzle>.instance.cubeRoot.SetActive(false);
        }
    }
}
