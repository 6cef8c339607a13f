/*
 * Holds an object locked by FixedJoints in its children until Release frees it, and saves whether
 * that happened. Release also makes the linked interaction unselectable. When the saved flag is
 * true, Load calls Release again, so a restored game ends in the same freed state.
 */
using UnityEngine;
using System.Collections.Generic;

public class GFCInterlocker : MonoBehaviour, IPersistent {

    public GeneralInteraction interaction;

    private string saveId;
    private bool isReleased = false;

    public void Release() {
        isReleased = true;
        interaction.selectable = false;
        var joints = GetComponentsInChildren<FixedJoint>();
        foreach(var joint in joints) {
            // Each joint is removed after a 0.3 second delay, while selectable is cleared at once.
            Destroy(joint, 0.3f);
        }
    }

    #region Save/Load

    public void InitPersistent() {
        saveId = transform.name + SaveManager.CreateIDForStaticGameObject(gameObject);
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    public string GetUniqueID() {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData() {
        Dictionary<string, string> data = new Dictionary<string, string>();

        SaveManager.SavePersistentBool(isReleased, "isReleased", ref data);

        return data;
    }

    public void Load(Dictionary<string, string> data) {
        if(SaveManager.LoadPersistentBool("isReleased", ref data)) {
            Release();
        }
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    #endregion Save/Load

}
