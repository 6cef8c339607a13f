/*
 * Ensures MasterAudio and SceneLoader exist when the scene wakes, then sets master volume from the
 * saved percentage.
 */
using UnityEngine;

public class SceneInitializer : MonoBehaviour {

    void Awake() {
        MasterAudioInitializer.CreateMasterAudioIfNotExists();
        SceneLoader.CreateSceneLoaderIfNotExists();
    }

    void Start() {
        Sound.SetMasterVolume(Settings.GetFloatDefault("pollen_general_volume", 100f) * 0.01f, true);
    }
}
