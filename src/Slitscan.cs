/*
 * Prepares the player and cameras for a scripted cutscene and puts them back afterwards. Start
 * freezes player movement, gravity and foley, saves each player camera's clip planes and occlusion
 * settings in cameraSettings before overriding them, hides the helmet, attaches the player to
 * playerPath and starts a coroutine that launches the cutscene. The parameterless methods at the
 * bottom are meant as animation events. OnDestroy writes the saved camera values back and detaches
 * the player, and Update adds debug keys that scrub the cutscene in 5-second steps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/**
 * to directly control the slitscan script setup via events
 * rather than making my way through dozens of scripts
 * 
 * `Slitscan` is called in the cutscene itself
 */
public class Slitscan : MonoBehaviour {
    public Transform playerPath;
    public CinemaDirector.Cutscene cutScene;
    public GameObject landingPod;
    public AudioSource musicFillAudio;

    /// <summary>
    /// Taken from the player in Start; Update sets its yaw range according to the camera mode.
    /// </summary>
    SimpleMouseRotator bodyRotator;

    /// <summary>
    /// Holds the per-camera values from before Start overrides them; a radius stays 0 when the
    /// camera has no matching effect.
    /// </summary>
    public struct CameraSettings {
        public float near;
        public float far;
        public float hbaoRadius;
        public float ssaoRadius;
        public float ssaoDistance;
    }

    /// <summary>
    /// Filled once in Start; OnDestroy restores only the cameras found here.
    /// </summary>
    public Dictionary<Camera, CameraSettings> cameraSettings = new Dictionary<Camera, CameraSettings>();

    void Start() {
        // Both keys are requested together with LeftAlt, matching the GetKeyDown checks in Update.
        DebugInputManager.RequestKeyCode(KeyCode.LeftShift, this, KeyCode.LeftAlt, "Rewind Slitscan Time");
        DebugInputManager.RequestKeyCode(KeyCode.RightShift, this, KeyCode.LeftAlt, "Forward Slitscan Time");


        if (Player.instance != null) {
            Player.instance.SetMovement(false);
            Player.instance.UseGravity(false);
            Player.instance.enableFoleySounds = false;

            bodyRotator = Player.instance.GetComponent<SimpleMouseRotator>();

            //store the values
            List<Camera> cams = Player.instance.GetAllCameras();
            for (int i = 0; i < cams.Count; i++) {
                CameraSettings cs = new CameraSettings();
                cs.near = cams[i].nearClipPlane;
                cs.far = cams[i].farClipPlane;

                // Passing includeInactive true finds the effect even on a disabled child, so its
                // radius is saved and replaced either way.
                HBAOPlus hbao = cams[i].GetComponentInChildren<HBAOPlus>(true);
                if (hbao != null) {
                    cs.hbaoRadius = hbao.radius;
                    hbao.radius = 30f;
                }

                SSAOPro ssao = cams[i].GetComponentInChildren<SSAOPro>(true);
                if (ssao != null) {
                    cs.ssaoRadius = ssao.Radius;
                    cs.ssaoDistance = ssao.Distance;

                    ssao.Radius = 1f;
                    ssao.Distance = 0.01f;
                }

                // This assigns through the indexer rather than Add, so a camera listed twice
                // overwrites its entry instead of throwing.
                cameraSettings[cams[i]] = cs;

                cams[i].nearClipPlane = 0.1f;
                cams[i].farClipPlane = 100000f;
            }

            //kill the helmet
            if (Helmet.instance != null) { Helmet.instance.SetActive(false); }

            if (playerPath != null) {
                // Resetting the path's local rotation and zeroing the player's local position puts
                // the player exactly at the path's origin, aligned with it.
                playerPath.transform.localRotation = Quaternion.identity;
                Player.instance.transform.parent = playerPath;
                Player.instance.transform.localPosition = Vector3.zero;

                // Both components are stopped from copying a transform onto the path while the
                // player is attached to it.
                var t = playerPath.GetComponent<CopyTransform>();
                if (t != null) {
                    t.enabled = false;
                }

                var sf = playerPath.GetComponent<SplineFollow>();
                if (sf != null) {
                    sf.callCopyTransform = false;
                }
            }
        }

        StartCoroutine(StartCutscene());
    }

    IEnumerator StartCutscene() {
        if (cutScene == null) {
            Debug.LogError("Fatal error: cutscene reference not found. Unable to play the end demo.");
            yield break;
        }

        // Optimize runs before the delay, so its work is done before playback begins.
        cutScene.Optimize();

        if (musicFillAudio != null) {
            musicFillAudio.Play();
        }

        // Keeps a fixed 2.293-second lead between the start of the music fill and cutscene
        // playback.
        yield return new WaitForSeconds(2.293f);

        cutScene.Play();
    }

    void OnDestroy() {
        if (Player.instance != null) {
            //restore the values
            List<Camera> cams = Player.instance.GetAllCameras();
            for (int i = 0; i < cams.Count; i++) {
                // Cameras added to the player after Start have no saved entry and are left
                // unchanged.
                if (cameraSettings.ContainsKey(cams[i])) {
                    CameraSettings cs = cameraSettings[cams[i]];
                    cams[i].nearClipPlane = cs.near;
                    cams[i].farClipPlane = cs.far;

                    HBAOPlus hbao = cams[i].GetComponentInChildren<HBAOPlus>();
                    if (hbao != null) {
                        hbao.radius = cs.hbaoRadius;
                    }

                    SSAOPro ssao = cams[i].GetComponentInChildren<SSAOPro>(true);
                    if (ssao != null) {
                        ssao.Radius = cs.ssaoRadius;
                        ssao.Distance = cs.ssaoDistance;
                    }
                }
            }

            // Setting the parent to null moves the player to the scene root and keeps its current
            // world position.
            Player.instance.transform.parent = null;
        }
    }

    void Update() {
        if (DebugInputManager.GetKeyDown(KeyCode.LeftShift, this, KeyCode.LeftAlt)) {
            if (cutScene != null) {
                // The step is relative to the current running time, so each press moves exactly 5
                // seconds; no range check is done here.
                float rt = cutScene.RunningTime;

                rt -= 5f;

                cutScene.SetRunningTime(rt);
            }
        }

        if (DebugInputManager.GetKeyDown(KeyCode.RightShift, this, KeyCode.LeftAlt)) {
            if (cutScene != null) {
                float rt = cutScene.RunningTime;

                rt += 5f;

                cutScene.SetRunningTime(rt);
            }
        }

        // Screen-camera mode limits body yaw to 140; every other mode gets a range of 999.
        if (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA) {
            bodyRotator.rotationRange.y = 140f;
        }
        else {
            bodyRotator.rotationRange.y = 999f;
        }
    }

    /**
     * animation events cant take multiple/negative parameters it seems
     */

    void EnableHelmet() {
        SetHelmet(true);
    }
    /// <summary>
    /// These wrappers take no parameter, so animation events can switch the helmet without passing
    /// a bool.
    /// </summary>
    void DisableHelmet() {
        SetHelmet(false);
    }
    void SetHelmet(bool active) {
        if (Helmet.instance != null) {
            Helmet.instance.SetActive(active);
        }
    }

    void DisableLandingPod() {
        if (landingPod != null) {
            landingPod.SetActive(false);
        }
    }
    void EnableLandingPod() {
        if (landingPod != null) {
            landingPod.SetActive(true);
        }
    }

    /// <summary>
    /// Sets a closer near plane and much smaller occlusion radii for the landing-pod shot. These
    /// values are not saved, so OnDestroy still restores the ones recorded in Start.
    /// </summary>
    void SetLandingPodCamera() {
        if (Player.instance == null) { return; }

        List<Camera> cams = Player.instance.GetAllCameras();
        for (int i = 0; i < cams.Count; i++) {
            cams[i].nearClipPlane = 0.05f;
            cams[i].farClipPlane = 100000f;

            HBAOPlus hbao = cams[i].GetComponentInChildren<HBAOPlus>();
            if (hbao != null) {
                hbao.radius = 0.02f;
            }

            SSAOPro ssao = cams[i].GetComponentInChildren<SSAOPro>(true);
            if (ssao != null) {
                ssao.Radius = 0.01f;
                ssao.Distance = 1f;
            }
        }
    }

    /// <summary>
    /// Animation-event hooks that forward to the static BreathingSound switch.
    /// </summary>
    void DisableBreathingSound() {
        BreathingSound.Enable(false);
    }
    void EnableBreathingSound() {
        BreathingSound.Enable(true);
    }
}
