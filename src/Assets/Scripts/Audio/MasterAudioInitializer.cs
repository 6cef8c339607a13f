/*
 * Makes sure a MasterAudio exists: when none is found, it loads the prefab from Resources, places
 * it at the origin with default rotation and scale, and keeps it across scene loads.
 */
using UnityEngine;

public class MasterAudioInitializer
{
    public static void CreateMasterAudioIfNotExists()
    {
        if (UnityEngine.Object.FindObjectOfType<MasterAudio>() == null)
        {
            UnityEngine.Object prefab = Resources.Load("Prefabs/Audio/MasterAudio");
            if (prefab == null)
            {
                Debug.LogError("CreateMasterAudioIfNotExists() failed to load MAsterAudio");
                return;
            }

            GameObject newAudioListenerObj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            newAudioListenerObj.transform.position = Vector3.zero;
            newAudioListenerObj.transform.rotation = Quaternion.identity;
            newAudioListenerObj.transform.localScale = Vector3.one;

            // Without this the object would be destroyed on the next scene load, and a later call
            // would create another.
            UnityEngine.Object.DontDestroyOnLoad(newAudioListenerObj);
        }
        else
        {
            Debug.Log("MasterAudioInitializer: MasterAudio already exists.");
        }
    }
}
