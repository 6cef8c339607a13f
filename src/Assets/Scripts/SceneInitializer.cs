using UnityEngine;

public class SceneInitializer : MonoBehaviour {

    void Awake() {
        MasterAudioInitializer.CreateMasterAudioIfNotExists();
        SceneLoader.CreateSceneLoaderIfNotExists();
    }

    void Start() {
        Sound.SetMasterVolume(Settings.GetFloat("pollen_general_volume") * 0.01f, true);
    }
}
