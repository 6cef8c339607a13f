/*
 * Runs a three-key door lock. SetKeyN spawns the Nth key interaction at its key point, wired so
 * that using the key sends UseKeyN back to this object, which unlocks one door phase once and
 * lights the matching point light. Pulling the door lever calls TryToOpen, which opens the door
 * only when all three keys are used and otherwise animates the lever back. Key state is saved
 * under a fixed id, and Load respawns every key that was set, in its used or unused state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LabKeySystem : MonoBehaviour, IPersistent
{
    public EntityDoor door;
    public Light[] pointLights;
    public Transform[] keyPoints;
    public GameObject[] keyInteractions;

    public GeneralInteraction doorLever;
    /// <summary>
    /// Indexed 0 to 2, while the key methods use numbers 1 to 3; pointLights, keyPoints and
    /// keyInteractions therefore need at least three entries.
    /// </summary>
    private bool[] keysSet = new bool[3];
    private bool[] keysUsed = new bool[3];

    public void InitPersistent()
    {
        SaveManager.instance.AddPersistentObject(this);

        // State is reset before any Load so unsaved keys start unset.
        for (int i = 0; i < 3; i++)
        {
            keysSet[i] = false;
            keysUsed[i] = false;
        }
        
        UpdateLeds();
    }

    public string GetUniqueID()
    {
        return "LabKeySystem";
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> saveData = new Dictionary<string, string>();

        for (int i = 0; i < 3; i++)
        {
            SaveManager.SavePersistentBool(keysSet[i], "keysSet" + i, ref saveData);
            // The key spelling here must match Load exactly, including the capital K.
            SaveManager.SavePersistentBool(keysUsed[i], "KeysUsed" + i, ref saveData);
        } 
        return saveData;
    }

    public void Load(Dictionary<string, string> data)
    {
        for (int i = 0; i < 3; i++)
        {
            keysSet[i] = SaveManager.LoadPersistentBool("keysSet" + i, ref data);
            keysUsed[i] = SaveManager.LoadPersistentBool("KeysUsed" + i, ref data);

            if (keysSet[i])
            {
                // i + 1 converts to the 1-based key number, and used keys are recreated already
                // consumed.
                SetupKey(i + 1, keysUsed[i]);
            }
        }
        
        UpdateLeds();
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    #region internal functions
    private void SetupKey(int index, bool used = false)
    {
        // The key number is 1-based, so key 1 uses prefab and key point 0.
        GameObject keyInteraction = (GameObject)Instantiate(keyInteractions[index - 1]);
        
        // Parent the key to its key point
        Vector3 pos = keyInteraction.transform.localPosition;
        Quaternion rot = keyInteraction.transform.localRotation;
        // The prefab's local position and rotation are captured before parenting and reapplied
        // after, so they become offsets relative to the key point.
        keyInteraction.transform.parent = keyPoints[index - 1].transform;
        keyInteraction.transform.localPosition = pos;
        keyInteraction.transform.localRotation = rot;
        
        GeneralInteraction keyInteractionComponent = keyInteraction.GetComponent<GeneralInteraction>();
        // The prefab needs at least one trigger message; its first one is redirected to call
        // UseKeyN on this object.
        keyInteractionComponent.triggerMessages[0].go = gameObject;
        keyInteractionComponent.triggerMessages[0].message = "UseKey" + index;

        // A used key is pinned at value 1, unselectable and disabled so it cannot trigger again.
        if (used)
        {
            keyInteractionComponent.SetValue(1f);
            keyInteractionComponent.selectable = false;
            keyInteractionComponent.enabled = false;
        }
        else
        {
            keyInteractionComponent.SetValue(0f);
            keyInteractionComponent.enabled = true;
        }
    }

    #endregion
    #region public functions
    public void SetKey1()
    {
        SetupKey(1);
        keysSet[0] = true;
    }

    public void SetKey2()
    {
        SetupKey(2);
        keysSet[1] = true;
    }

    public void SetKey3()
    {
        SetupKey(3);
        keysSet[2] = true;
    }

    public void UseKey1()
    {
        // The guard makes each door phase unlock run once per key, even if the message arrives
        // again.
        if (!keysUsed[0])
        {            
            door.UnlockPhase1();
            keysUsed[0] = true;
            UpdateLeds();            
        }
    }

    public void UseKey2()
    {
        if (!keysUsed[1])
        {            
            door.UnlockPhase2();
            keysUsed[1] = true;            
            UpdateLeds();
        }
    }

    public void UseKey3()
    {
        if (!keysUsed[2])
        {            
            door.UnlockPhase3();
            keysUsed[2] = true;            
            UpdateLeds();            
        }
    }

    private void UpdateLeds()
    {
        for (int i = 0; i < 3; i++)
        {
            // Each point light is active exactly when its key has been used.
            pointLights[i].gameObject.SetActive(keysUsed[i]);
        }
    }

    public void TryToOpen()
    {
        if (keysUsed[0] && keysUsed[1] && keysUsed[2])
        {
            // Once the door opens, the lever stays unselectable.
            doorLever.selectable = false;
            door.Open();                      
        }
        else
        {
            StartCoroutine("MoveLeverBack");
        }
    }

    IEnumerator MoveLeverBack()
    {
        doorLever.selectable = false;
        float val = doorLever.GetCompletionPercentage();
        // The lever returns at 0.6 per second, so from full (1.0) it takes about 1.7 seconds, and
        // it stays unselectable until then.
        while (val > 0)
        {
            val -= Time.deltaTime * 0.6f;
            doorLever.SetValue(val);

            yield return null;
        }
        doorLever.selectable = true;
    }

    #endregion
}
