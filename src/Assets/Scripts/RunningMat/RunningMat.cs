/*
 * Runs a treadmill. While it is on, it scrolls the mat texture and adds runningSpeed metres per
 * second to a distance shown in whole metres and copied into StatsTracker. UpdateEnabled turns the
 * object and player push triggers on only while the treadmill runs, and clears the display when
 * off. TogglePower flips the state and resets the distance. Saving uses an ID built from the
 * GameObject in InitPersistent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RunningMat : MonoBehaviour, IPersistent {
    private bool isOn;
    public Renderer mat;
    public Text display;
    private float scrollSpeed = 0.4f;
    private float totalRan;
    private float runningSpeed = 5f;
    public PushRigidbodies matTriggerForObjects;
    public PushPlayer matTriggeForPlayer;
    private string saveId;

    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {
        Dictionary<string, string> ret = new Dictionary<string, string>();
        SaveManager.SavePersistentBool(isOn, "isOn", ref ret);
        SaveManager.SavePersistentFloat(totalRan, "totalRan", ref ret);
        return ret;
    }

    public void Load(Dictionary<string, string> data) {
        isOn = SaveManager.LoadPersistentBool("isOn", ref data);
        totalRan = SaveManager.LoadPersistentFloat("totalRan", ref data);
        UpdateEnabled();
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public void InitPersistent() {
        saveId = "runningmat_" + SaveManager.CreateIDForStaticGameObject(gameObject);
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    private void Start() {
        UpdateEnabled();
    }

    private void OnDestroy() {
        SaveManager.RemovePersistentObject(this);
    }

    private void Update() {
        if (isOn) {
            // Offset comes from Time.time rather than totalRan, so the texture position does not
            // depend on saved distance.
            float offset = Time.time * scrollSpeed;
            mat.material.SetTextureOffset("_MainTex", new Vector2(0f, offset));
            totalRan += runningSpeed * Time.deltaTime;
            // Truncates toward zero, e.g. 12.7 metres shows "12m".
            display.text = ((int) totalRan).ToString() + "m";
            // Wraps to 0 past 99999, so the count stays within five digits.
            if (totalRan > 99999f)
                totalRan = 0f;
            StatsTracker.treadmillMeters = totalRan;
        }
    }

    private void UpdateEnabled() {
        if (isOn) {
            matTriggerForObjects.enabled = true;
            matTriggeForPlayer.enabled = true;
        }
        else {
            display.text = string.Empty;
            matTriggerForObjects.enabled = false;
            matTriggeForPlayer.enabled = false;
        }
    }

    private void TogglePower() {
        isOn = !isOn;
        // Distance restarts at 0 on every toggle, whether turning on or off.
        totalRan = 0;
        UpdateEnabled();
    }
}
