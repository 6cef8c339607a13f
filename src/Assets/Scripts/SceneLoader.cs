/*
 * Changes scenes in stages driven by Update. LoadScene records the target and starts a fade-out;
 * when it ends, Update either loads the SceneChangeText scene or starts DoLoad directly. In the
 * text scene a fresh loader waits sceneChangeTextDuration after the fade-out ended, then runs
 * DoLoad, which loads the target and sets the fade-in timer. In the target scene the next loader
 * sees that timer in Awake and keeps the screen black and silent. It fades picture and sound in
 * once Player.AllowSceneFadeIn allows it. Values that must reach the next scene's loader are kept
 * in static fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// SceneLoader is a singleton that handles changing scenes.
/// 
/// References:
/// http://answers.unity3d.com/questions/1011661/get-progress-of-async-scene-load.html
/// </summary>
public class SceneLoader : MonoBehaviour {

    private const string TEXT_SCENE = "SceneChangeText";
    public const float DEFAULT_FADEOUT_TIME = 3.0f;
    public const float DEFAULT_FADEIN_TIME = 5.0f;
    /// <summary>
    /// A null value skips the text scene and puts no hold on the fade-in; LoadScene replaces it on
    /// every accepted call.
    /// </summary>
    public static string sceneChangeText = "Loading scene";
    private static SceneLoader _instance = null;

    /// <summary>
    /// Per instance, so each new scene's loader starts with it null and accepts LoadScene again.
    /// </summary>
    private AsyncOperation loadingOperation = null;
    private static float fadeOutTimer = 0;
    private static float fadeOutTime = 0;
    /// <summary>
    /// Still above 0 when the target scene's loader wakes, which is how that loader knows to begin
    /// with a fade-in.
    /// </summary>
    private static float fadeInTimer = 0;
    private static float fadeInTime = 0;

    private static string sceneToLoad = null;
    /// <summary>
    /// Set by DoLoad and reset in the Awake of each loader that becomes the instance. While true,
    /// Update keeps the screen fully dark, or in the text scene avoids starting DoLoad twice.
    /// </summary>
    private static bool loading = false;
    private static float sceneChangeTextDuration;
    /// <summary>
    /// Set in real time when the fade-out ends, so both the text-scene wait and the fade-in hold
    /// count from that moment.
    /// </summary>
    private static float loadingStartTime;
    private bool isTextScene = false;
    private bool fadeInSounds = true;

    /// <summary>
    /// Get the singleton instance of the scene loader
    /// </summary>
    public static SceneLoader instance {
        get {
            // Creates the loader on first use; Awake runs inside AddComponent, so _instance is set
            // by the time this returns.
            if (_instance == null) {
                SceneLoader.CreateSceneLoader();
            }

            return _instance;
        }
    }

    void Awake() {
        // A second loader removes only its own component and keeps the first.
        if (_instance != null) {
            Debug.LogError("Multiple SceneLoaders!");
            Destroy(this);
            return;
        }
        
        _instance = this;
        loading = false;
       
        isTextScene = SceneManager.GetActiveScene().name.Equals(TEXT_SCENE);

        // A pending fade-in means this scene was reached through the loader, so health effects are
        // held off and sound starts muted until Update fades them in.
        if(fadeInTimer > 0)
        {
            Player.instance.cameraEffects.enableAutomaticHealthEffects = false;
            Sound.SetMasterVolume(0, false);
        }
    }

    void OnDestroy() {
        _instance = null;
    }

    /// <summary>
    /// Load scene by name, identical to using SceneManager.LoadScene.
    /// </summary>
    /// <param name="name">Name of the scene to load.</param>
    /// <param name="fadeOut">Fade out time.</param>
    public static void LoadScene(string name, float fadeOut = DEFAULT_FADEOUT_TIME, string text = "", float textDuration = 3.0f) {
        // Ignored while this instance already has a load running.
        if (SceneLoader.instance != null && SceneLoader.instance.loadingOperation == null) {
            Debug.Log("Loading scene " + name);

            // Prevent automatic health effects during scene change, since SceneLoader takes control with fade out and fade in
            Player.instance.GetComponent<PlayerCameraEffects>().enableAutomaticHealthEffects = false;
            
            sceneToLoad = name;
            fadeOutTime = fadeOut;
            // With the default 3 seconds, Update reaches half darkness after 1.5 seconds.
            fadeOutTimer = fadeOutTime;

            string translatedText = I2.Loc.LocalizationManager.GetTermTranslation(text);

            // Falls back to the raw text when no translation is found, so plain strings still
            // show.
            SceneLoader.sceneChangeText = (translatedText != string.Empty) ? translatedText : text;
            SceneLoader.sceneChangeTextDuration = textDuration;
        }
    }

    /// <summary>
    /// Check if scene is in the process of loading;
    /// </summary>
    /// <returns>True if the scene is still loading.</returns>
    public static bool IsLoading() {
        return loading;
    }

    /// <summary>
    /// Scene loading progress.
    /// </summary>
    /// <returns>Loading progress from 0 to 1.</returns>
    public static float Progress() {
        if (SceneLoader.instance.loadingOperation != null) {
            float progress = SceneLoader.instance.loadingOperation.progress;
            // Dividing by 0.89 stretches the raw range so about 0.89 counts as finished, then the
            // curve eases it. For example, raw 0.445 gives 0.5, and 1-0.5^2.5 then gives about
            // 0.82.
            progress = Mathf.Clamp01(progress / 0.89f) * 1.0f;
            // Unintuitive loading bar
            // Scene loading doesn't resemble progress the way it'd feel to the player
            // Progress should slowdown towards the end, and speed up in the beginning a little bit
            progress = 1.0f - Mathf.Pow(1.0f - progress, 2.5f);
            return progress;
        }

        return 0.0f;
    }

    public static float GetFadeInTime() {
        return fadeInTime;
    }

    /// <summary>
    /// Creates the scene loader singleton if it hasn't been created yet.
    /// </summary>
    public static void CreateSceneLoaderIfNotExists() {
        if (_instance == null) {
            SceneLoader.CreateSceneLoader();
        }
    }

    private static void CreateSceneLoader() {
        GameObject go = new GameObject("SceneLoader");
        go.AddComponent<SceneLoader>();
    }

    private IEnumerator DoLoad(string name) {
        // This local shadows the static loadingStartTime, so the static field keeps the fade-out
        // end time that Update and the next loader use. The local only times this load for
        // analytics.
        float loadingStartTime = Time.realtimeSinceStartup;

        loading = true;
        // Setting loading before the first yield stops Update from starting a second DoLoad, and
        // outside the text scene makes it draw full darkness.
        yield return null;

        Resources.UnloadUnusedAssets();

        yield return null;

        // Set before the load so the loader in the new scene finds fadeInTimer above 0 in its
        // Awake.
        fadeInTime = DEFAULT_FADEIN_TIME;
        fadeInTimer = fadeInTime;

        loadingOperation = SceneManager.LoadSceneAsync(name);
        if (loadingOperation == null) {
            Debug.LogError("Fatal error: SceneLoader failed to start loading operation. Tried to load scene '" + name + "'");
            yield break;
        }
        loadingOperation.allowSceneActivation = true;
        sceneToLoad = null;

        fadeInSounds = true;

        // Waits until 5 seconds of real time have passed since DoLoad began before checking
        // isDone.
        while (Time.realtimeSinceStartup - loadingStartTime < 5.0f)
        {
            yield return null;
        }
        while (!loadingOperation.isDone) {
            loadingOperation.allowSceneActivation = true;
            yield return loadingOperation;
        }

        Resources.UnloadUnusedAssets();

        float loadingEndTime = Time.realtimeSinceStartup;
        float deltaTime = (loadingEndTime - loadingStartTime);

        // Analytics for scene loading
        string eventName = "sceneLoad";
        // Reports the scene, the measured time in whole milliseconds (2.3456 s gives 2345) and
        // total play time.
        AnalyticsModule.Event(eventName, new Dictionary<string, object>
        {
            { "scene", name },
            { "loadTime", (int)(deltaTime * 1000.0f) },  // Milliseconds
            { "playTime", StatsTracker.totalPlayTime },
        });

        yield return null;
    }

    void Update() {
        // In the text scene Update only waits for the text duration and starts DoLoad once; no
        // fades are drawn there.
        if (isTextScene)
        {
            if (!loading && Time.realtimeSinceStartup - loadingStartTime > sceneChangeTextDuration)
            {
                Debug.Log("Call DoLoad");
                StartCoroutine(DoLoad(sceneToLoad));
            }
            return;
        }

        if (fadeOutTimer > 0) {

            fadeOutTimer = Mathf.Max(fadeOutTimer - Time.deltaTime, 0);
            // Darkness rises from 0 to 1 as the timer runs down; Mathf.Max keeps the timer from
            // going below 0.
            DrawFade(1 - (fadeOutTimer / fadeOutTime));
            if (fadeOutTimer <= 0) {
                fadeOutTimer = 0;
                loadingStartTime = Time.realtimeSinceStartup;

                // With text, the intermediate scene loads and its own loader runs DoLoad; without
                // text, DoLoad starts here.
                if (SceneLoader.sceneChangeText != null) {
                    Debug.Log("Load async TEXT_SCENE");
                    SceneManager.LoadSceneAsync(TEXT_SCENE);
                } else {
                    Debug.Log("Call DoLoad from here " + sceneToLoad);
                    StartCoroutine(DoLoad(sceneToLoad));
                }
            }

        } else if (loading) {
            DrawFade(1.0f);
        } else if (fadeInTimer > 0) {
            // Keeps the new scene dark until the text duration, counted from the fade-out end, has
            // passed.
            if (SceneLoader.sceneChangeText != null && Time.realtimeSinceStartup - loadingStartTime < sceneChangeTextDuration) {
                DrawFade(1.0f);
            } else if (Player.AllowSceneFadeIn()) {
                fadeInTimer = Mathf.Max(fadeInTimer - Time.deltaTime, 0);
                DrawFade(fadeInTimer / fadeInTime);
                // Exact comparison works because Mathf.Max clamps the timer to exactly 0.
                if (fadeInTimer == 0.0f) {
                    Player.instance.cameraEffects.enableAutomaticHealthEffects = true;
                }
            } else {
                DrawFade(1.0f);
                // Once cleared, this instance never sets fadeInSounds back, so the volume line
                // below stops adjusting sound even after the fade-in starts.
                fadeInSounds = false;
            }
            if (fadeInSounds)
            {
                // Volume follows the fade: 2 of 5 seconds in, blackness is 0.6 and master volume
                // is set to 0.4.
                Sound.SetMasterVolume(1 - (fadeInTimer / fadeInTime), false);
            }
        }
    }

    /// <summary>
    /// Passes the darkness and its complement to the player's camera effects.
    /// </summary>
    private void DrawFade(float blackness) {
        Player.instance.cameraEffects.SetDesaturate(blackness, 1-blackness);
    }
}
