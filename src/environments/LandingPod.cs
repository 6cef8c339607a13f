/*
 * Runs a 55-second landing pod scene. Start locks the player in a seat and records default poses.
 * It also starts a coroutine that types a localized message onto a screen, and three coroutines
 * that play stress and exhaust sounds at gaps that shrink as the scene goes on. Update advances a
 * pause-aware timer that drives the shake and the rumble volumes, and loads "Main" once the timer
 * passes 55 seconds. LateUpdate then either moves the player with the first harness in
 * screen-camera mode or makes the harness follow the helmet otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LandingPod : MonoBehaviour {
    /// <summary>
    /// Multiplies the shake vector to get the force added to each shake object.
    /// </summary>
    public float seatShakeForce = 100f;
    public Transform radioTransform;
    public GameObject landingPodModel;
    /// <summary>
    /// Shake is applied as an offset from this position each frame, so it never accumulates.
    /// </summary>
    Vector3 landingPodModelOrigPos;
    public TextMesh screenTextMesh;

    string screenText;

    public Rigidbody[] shakeObjects;

    Sound.SoundRef burnSound;
    Sound.SoundRef burnSoundViolent;
    
    const float SCENE_DURATION = 55f;

    const float VIOLENT_BURN_START_TIME = 18f;

    /// <summary>
    /// Advances only while the main menu is not paused.
    /// </summary>
    float timeElapsed = 0f;

    /// <summary>
    /// Makes LoadScene run only once.
    /// </summary>
    bool loadingScene = false;

    public GameObject[] harnessObjects;
    Vector3 helmetDefaultPos;
    Vector3[] harnessDefaultPositions;
    Quaternion[] harnessDefaultRotations;
    Vector3 landingPodRotation;
    Vector3 playerStartPos;
    Vector3 playerStartRight;

    float waitTimer;

    void Start() {
        FirstPersonCharacter fps = Player.instance.GetComponent<FirstPersonCharacter>();
        fps.enabled = false;
        fps.useGravity = false;

        SimpleMouseRotator smr = Player.instance.GetComponent<SimpleMouseRotator>();
        // Widens the mouse yaw range to 140 while the player is seated.
        smr.rotationRange.y = 140f;

        Player.instance.enableFoleySounds = false;
        Player.instance.GetComponent<BreathingSound>().minExcitement = 3.2f;
        Singleton<Helmet>.instance.SetVisorOn(true, true);
        FollowPosition helmetRoot = Singleton<Helmet>.instance.GetComponent<FollowPosition>();
        if(helmetRoot != null) {
            helmetRoot.smoothness = 0.95f;
        }

        Player.instance.GetComponent<PlayerCapsule>().freeze = true;

        if(landingPodModel != null) {
            landingPodModelOrigPos = landingPodModel.transform.localPosition;
        }

        StartCoroutine(LandingPodEvents());

        PlayPodSounds();

        // These baselines are read by LateUpdate to offset the harness and the player.
        helmetDefaultPos = Singleton<Helmet>.instance.transform.position;
        harnessDefaultPositions = new Vector3[harnessObjects.Length];
        harnessDefaultRotations = new Quaternion[harnessObjects.Length];
        for(int i = 0; i < harnessObjects.Length; i++) {
            harnessDefaultPositions[i] = harnessObjects[i].transform.position;
            harnessDefaultRotations[i] = harnessObjects[i].transform.rotation;
        }

        if(landingPodModel != null) {
            landingPodRotation = landingPodModel.transform.eulerAngles;
        }
        // The screen stays blank until LandingPodEvents starts typing.
        screenTextMesh.text = String.Empty;

        playerStartPos = Player.instance.transform.position;
        playerStartRight = Player.instance.transform.right;
    }

    /// <summary>
    /// Stops both rumble sounds so they do not outlive this object.
    /// </summary>
    void OnDestroy() {
        if(burnSound != null) {
            burnSound.Stop();
        }
        if(burnSoundViolent != null) {
            burnSoundViolent.Stop();
        }
    }

    void Update() {
        Player.instance.HandleDebugInput();

        Player.instance.bodyRotator.enabled = Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA;

        UpdateShake();

        float prevTimeElapsed = timeElapsed;

        if(!Singleton<MainMenu>.instance.isPaused) {
            timeElapsed += Time.deltaTime;
        }

        // Fraction of the scene elapsed. The burn volume rises quadratically from 0.5 to 1; at t =
        // 0.5 it is 0.625.
        float t = timeElapsed / SCENE_DURATION;

        if(burnSound != null) {
            burnSound.SetVolume(0.5f + 0.5f * t * t);
        }

        if(timeElapsed > SCENE_DURATION && !loadingScene) {
            SceneLoader.LoadScene("Main", 5f, "comm_station_screen", 3f);
            loadingScene = true;
        }

        if(timeElapsed >= VIOLENT_BURN_START_TIME) {
            // True only on the frame the timer crosses 18 s, so the violent rumble starts once.
            if(prevTimeElapsed < VIOLENT_BURN_START_TIME) {
                burnSoundViolent = Sound.PlaySound("pod_rumble", 0f, 2.3f);
            }

            if(burnSoundViolent != null && burnSoundViolent.IsPlaying()) {
                // Ramps over the remaining 37 s. At 36.5 s, t = 0.5 and the volume is 0.25.
                t = Mathf.Clamp01((timeElapsed - VIOLENT_BURN_START_TIME) / (SCENE_DURATION - VIOLENT_BURN_START_TIME));
                burnSoundViolent.SetVolume(t * t);
            }
        }
    }

    void LateUpdate() {
        if(Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
            Vector3 lookDir = Player.instance.GetLookDir();
            lookDir.y = 0;

            // The dot lies in [-1, 1], so looking along the start right vector shifts the player
            // 0.075 units right. The player also takes 65% of the first harness's displacement,
            // which needs at least one harness object.
            float dot = Vector3.Dot(playerStartRight, lookDir.normalized);

            Player.instance.transform.position = playerStartPos
                + playerStartRight * dot * 0.075f
                + 0.65f * (harnessObjects[0].transform.position - harnessDefaultPositions[0])
                ;
        } else {
            // The harness copies the helmet's offset with x halved and z at 80%, and its rotation
            // is reset each frame.
            Vector3 helmetOffset = Singleton<Helmet>.instance.transform.position - helmetDefaultPos;

            for(int i = 0; i < harnessObjects.Length; i++) {
                harnessObjects[i].transform.position = harnessDefaultPositions[i] +
                    new Vector3(helmetOffset.x * 0.5f, helmetOffset.y, helmetOffset.z * 0.8f);
                harnessObjects[i].transform.rotation = harnessDefaultRotations[i];
            }
        }
    }

    void UpdateShake() {
        Vector3 shake = Vector3.zero;

        // Sines at unrelated rates give irregular jitter. The vertical amplitudes sum to at most
        // 0.014.
        shake += Vector3.up * Mathf.Sin(timeElapsed * 29f) * 0.008f;
        shake += Vector3.up * Mathf.Sin(timeElapsed * 33f) * 0.004f;
        shake += Vector3.up * Mathf.Sin(timeElapsed * 49f) * 0.002f;

        shake += Vector3.right * Mathf.Sin(timeElapsed * 30.9f) * 0.003f;
        shake += Vector3.right * Mathf.Sin(timeElapsed * 35.3f) * 0.002f;
        shake += Vector3.right * Mathf.Sin(timeElapsed * 41.9f) * 0.001f;

        shake += Vector3.forward * Mathf.Sin(timeElapsed * 31.9f) * 0.003f;
        shake += Vector3.forward * Mathf.Sin(timeElapsed * 34.21f) * 0.002f;
        shake += Vector3.forward * Mathf.Sin(timeElapsed * 41f) * 0.001f;

        // Grows from 0.2 to 1 at 27.5 s and is then squared. At 13.75 s it is 0.6, which squares
        // to 0.36.
        float scale = Mathf.Clamp01(0.2f + (timeElapsed / 27.5f) * 0.8f);
        scale *= scale;

        // In Oculus Rift mode the shake drops to 20% and the slow rotation sway below is skipped.
        if(Player.instance.GetCameraMode() == Player.CameraMode.OCULUS_RIFT) {
            scale *= 0.2f;
        }

        shake *= scale;

        if(landingPodModel != null) {
            landingPodModel.transform.localPosition = landingPodModelOrigPos + shake;

            if(Player.instance.GetCameraMode() != Player.CameraMode.OCULUS_RIFT) {
                // Slow sway of about two degrees around the recorded rotation, with periods near
                // 10 seconds.
                landingPodModel.transform.eulerAngles = landingPodRotation +
                    new Vector3(
                        Mathf.Sin(timeElapsed * 0.6f) * 2f,
                        Mathf.Sin(timeElapsed * 0.61f) * 0.7f,
                        Mathf.Sin(timeElapsed * 0.59f) * 1.9f
                        );
            }
        }

        if(shakeObjects != null) {
            for(int i = 0; i < shakeObjects.Length; i++) {
                // A random rotation per body pushes each one in a different direction with the
                // same magnitude.
                Vector3 force = UnityEngine.Random.rotation * (seatShakeForce * shake);

                if(shakeObjects[i] != null) {
                    shakeObjects[i].AddForce(force, ForceMode.Force);
                }
            }
        }
    }

    IEnumerator LandingPodEvents() {
        // Waits three unpaused seconds before typing.
        waitTimer = 3f;
        while(waitTimer > 0f) {
            yield return null;
            if(!Singleton<MainMenu>.instance.isPaused) {
                waitTimer -= Time.deltaTime;
            }
        }

        screenText =
            I2.Loc.LocalizationManager.GetTermTranslation("comm_station_incoming_header") +
            "\n\n" + I2.Loc.LocalizationManager.GetTermTranslation("comm_station_sender") +
            "\n\n" + I2.Loc.LocalizationManager.GetTermTranslation("landing_pod_monitor") +
            "\n\n" + I2.Loc.LocalizationManager.GetTermTranslation("comm_station_footer");

        string[] lines = screenText.Split('\n');

        Vector3 textSoundPos = Player.instance.transform.position + Player.instance.transform.forward;

        // Each new line redraws at most the 10 previous lines above it.
        int maxLines = 10;
        for(int lineNum = 0; lineNum < lines.Length; lineNum++) {

            screenTextMesh.text = String.Empty;
            for(int i = Mathf.Max(lineNum - maxLines, 0); i < lineNum; i++) {
                screenTextMesh.text += lines[i] + '\n';
            }
            
            string line = lines[lineNum];
            for(int i = 0; i < line.Length; i++) {
                char letter = line[i];

                // Each character appears after 0.08 s and plays two sounds.
                yield return new WaitForSeconds(0.08f);

                screenTextMesh.text += letter;

                Sound.PlaySound("computer_screen_text", textSoundPos, 0.1f);
                Sound.PlaySound("arcade_score", textSoundPos, 0.6f, 10f);
            }

            yield return new WaitForSeconds(0.4f);
        }

        // Once typing ends, the voice-over plays from the radio position at volume 0.4.
        Sound.SoundRef vo = Singleton<VoiceOverManager>.instance.PlayVoiceOver("vo_landingpod", Player.instance.radioAudioPos, 1f, false, true, true);
        vo.SetVolume(0.4f);
    }

    void PlayPodSounds() {
        StartCoroutine(LightStressSounds());
        StartCoroutine(HeavyStressSounds());
        StartCoroutine(AttitudeExhaustSounds());

        burnSound = Sound.PlaySound("pod_rumble", gameObject, 0.5f);
    }

    IEnumerator LightStressSounds() {
        float timer = 0f;

        // The fixed sequence cycles, so timing and variants repeat on every run; only the volume
        // uses Random.value.
        float[] rValues = { 0.05f, 0.32f, 0.76f, 0.94f, 0.23f, 0.94f, 0.10f, 0.46f, 0.09f, 0.36f, 0.05f, 0.96f, 0.75f, 0.7f, 0.98f, 0.81f, 0.44f, 0.7f, 0.83f, 0.57f };
        int rIndex = 0;

        while(timer < SCENE_DURATION) {
            float r = rValues[rIndex]; rIndex = (rIndex + 1) % rValues.Length;
            float t = timer / SCENE_DURATION;

            // Example: with r = 0.05 at t = 0, the wait is 2.49 + 0.7 ≈ 3.19 s, and the gaps
            // shrink as t grows.
            float waitTime = (1f - r * r) * 2.5f + (1f - t) * (1f - t) * 0.7f;
            yield return new WaitForSeconds(waitTime);
            // Sums this coroutine's own waits, separate from timeElapsed.
            timer += waitTime;

            // Derives a direction from the timer and places the sound 3 units from the player.
            Vector3 dir = new Vector3(
                Mathf.Sin(timer * Mathf.PI * 11f),
                Mathf.Sin(timer * 23f),
                Mathf.Sin(timer * 13f)
                );
            dir.Normalize();

            // The variant index runs from 1 to 7: r = 0.05 gives 1 and r = 0.98 gives 7.
            Sound.PlaySound("pod_stress_light", Player.instance.transform.position + dir * 3f, 0.5f + 0.5f * t * UnityEngine.Random.value, 1f, "pod_stress_light_0" + (int)(1f + r * 6.9999f));
        }
    }

    IEnumerator HeavyStressSounds() {
        float timer = 0f;

        float[] rValues = { 0.98f, 0.09f, 0.82f, 0.60f, 0.20f, 0.74f, 0.50f, 0.32f, 0.90f, 0.40f, 0.61f, 0.23f, 0.16f, 0.7f, 0.32f, 0.49f, 0.83f, 0.05f, 0.51f, 0.84f };
        int rIndex = 0;

        while(timer < SCENE_DURATION) {
            float r = rValues[rIndex]; rIndex = (rIndex + 1) % rValues.Length;
            float t = timer / SCENE_DURATION;
            
            float waitTime = (1f - r * r) * 3f + (1f - t) * (1f - t) * 5f;
            yield return new WaitForSeconds(waitTime);
            timer += waitTime;

            Vector3 dir = new Vector3(
                -Mathf.Sin(timer * Mathf.PI * 7f),
                Mathf.Sin(timer * 17f),
                Mathf.Sin(timer * 19f)
                );
            dir.Normalize();

            // Takes a fresh r to choose the sound. r2 peeks at the next value without advancing
            // the index.
            r = rValues[rIndex]; rIndex = (rIndex + 1) % rValues.Length;
            float r2 = rValues[rIndex];

            // Turbulence needs r below half of t, so it can only be chosen as the scene goes on.
            if(r < t * 0.5f) {
                Sound.PlaySound("pod_turbulence", Player.instance.transform.position + dir * 3f, 1f, 1f, "pod_turbulence_0" + (int)(1f + r2 * 3.9999f));
            } else {
                Sound.PlaySound("pod_stress_heavy", Player.instance.transform.position + dir * 3f, 0.5f + t * 0.5f, 1f, "pod_stress_heavy_0" + (int)(1f + r2 * 6.9999f));
            }
        }
    }

    IEnumerator AttitudeExhaustSounds() {
        float timer = 0f;

        float[] rValues = { 0.05f, 0.75f, 0.12f, 0.54f, 0.99f, 0.71f, 0.87f, 0.73f, 0.29f, 0.53f, 0.9f, 0.1f, 0.6f, 0.57f, 0.48f, 0.02f, 0.01f, 0.61f, 0.12f, 0.15f, 0.22f };
        int rIndex = 0;

        while(timer < SCENE_DURATION) {
            float r = rValues[rIndex]; rIndex = (rIndex + 1) % rValues.Length;
            float t = timer / SCENE_DURATION;

            // The 1.5 s floor keeps exhaust bursts at least that far apart.
            float waitTime = 1.5f + (1f - r * r) * 3.5f + (1f - t) * (1f - t) * 5f;
            yield return new WaitForSeconds(waitTime);
            timer += waitTime;

            // The y component is fixed at -1 before normalizing, so exhaust sounds always come
            // from below the player.
            Vector3 dir = new Vector3(
                Mathf.Sin(timer * Mathf.PI * 5f),
                -1,
                Mathf.Sin(timer * 9f)
                );
            dir.Normalize();

            Sound.PlaySound("pod_attitude_exhaust", Player.instance.transform.position + dir * 3f, 0.5f + 0.5f * t * UnityEngine.Random.value, 1f, "pod_attitude_exhaust_0" + (int)(1f + r * 2.9999f));
        }
    }
}
