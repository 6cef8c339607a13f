/*
 * Base for trigger volumes. It filters Unity trigger callbacks to the configured trigger objects
 * and forwards them to the overridable TriggerEnter, TriggerExit and TriggerStay. Awake registers
 * each instance in a shared static list and sets its layer. Start cleans the object list, defaults
 * it to the player, and may move a player-only trigger to its own layer. Enter and exit can be
 * delayed by a coroutine, after which HandleAutoDestroy may disable the component or the whole
 * object. The isActive flag is saved and loaded, so spent triggers stay spent after a load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Trigger. Communicates with the player presence. All triggers are in the 'Trigger' layer,
/// or in 'PlayerOnlyCollision' when only the player can fire them.
/// </summary>
[ExecuteInEditMode]
public class TriggerBase : MonoBehaviour, IPersistent
{
    /// <summary>
    /// Filled in Awake for every instance. This file never removes entries.
    /// </summary>
    public static List<TriggerBase> triggers = new List<TriggerBase>();

    public enum AutoDestroyMode
    {
        None,
        Component,
        GameObject
    }

    /// <summary>
    /// When true, any collider fires the trigger and triggerObjects is not consulted.
    /// </summary>
    public bool triggerForAllObjects;
    public List<GameObject> triggerObjects = new List<GameObject>();
    public AutoDestroyMode autoDestroy = AutoDestroyMode.None;
    /// <summary>
    /// Seconds to wait before enter and exit fire. Zero or less fires immediately.
    /// </summary>
    public float delay; 

    [HideInInspector]
    public bool isActive = true;

    /// <summary>
    /// Built in InitPersistent and null until then.
    /// </summary>
    private string saveId;

    public virtual void TriggerEnter(Collider other)
    {
    }

    public virtual void TriggerExit(Collider other)
    {
    }

    public virtual void TriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Subclasses overriding Awake must call base.Awake to keep the layer setting and the
    /// registration.
    /// </summary>
    public virtual void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("Trigger");
        triggers.Add(this);
    }

    protected virtual void Start()
    {
        // Removes unassigned or destroyed entries in place. The index advances only when nothing
        // was removed, so no element is skipped.
        int i=0;
        while (i < triggerObjects.Count)
        {
            if (triggerObjects[i] == null)
            {
                triggerObjects.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        if (!triggerForAllObjects && (triggerObjects == null || triggerObjects.Count == 0))
        {
            if (Player.instance != null)
            {
                triggerObjects.Add(Player.instance.gameObject);
            }
        }
        else if (Player.instance != null)
        {
            for (i = 0; i < triggerObjects.Count; i++)
            {
                if (triggerObjects[i] == null)
                {
                    triggerObjects[i] = Player.instance.gameObject;
                }
            }
        }

        // Switches layers only in play mode, since the class also runs in edit mode, and only when
        // the player is the single trigger object.
        if (Application.isPlaying && triggerObjects.Count == 1 && Player.instance != null && triggerObjects[0] == Player.instance.gameObject)
        {
            gameObject.layer = LayerMask.NameToLayer("PlayerOnlyCollision");
        }
    }

    public bool GetActive()
    {
        return isActive;
    }

    /// <summary>
    /// Deactivating applies the auto-destroy mode; with None only the flag changes. Activating
    /// re-enables the GameObject but not a component disabled by Component mode.
    /// </summary>
    public void SetActive(bool newActive)
    {
        isActive = newActive;
        if (!isActive)
        {
            HandleAutoDestroy();
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Each callback returns early while Player.instance reports IsUpdatingPhysicsMatrix, so
        // Player.instance must exist whenever these callbacks run.
        if (Player.instance.IsUpdatingPhysicsMatrix())
        {
            return;
        }

        if (isActive && enabled && IsTriggerObject(other.gameObject))
        {
            if (delay > 0)
            {
                // After the delay, the coroutine runs TriggerEnter and then HandleAutoDestroy.
                // Deactivating the GameObject stops pending coroutines.
                StartCoroutine(WaitAndTriggerEnter(other));
            }
            else
            {
                TriggerEnter(other);
                HandleAutoDestroy();
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (Player.instance.IsUpdatingPhysicsMatrix())
        {
            return;
        }

        if (isActive && enabled && IsTriggerObject(other.gameObject))
        {
            if (delay > 0)
            {
                // After the delay only TriggerExit runs. HandleAutoDestroy is applied only on the
                // immediate path.
                StartCoroutine(WaitAndTriggerExit(other));
            }
            else
            {
                TriggerExit(other);
                HandleAutoDestroy();
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (Player.instance.IsUpdatingPhysicsMatrix())
        {
            return;
        }

        if (isActive && enabled && IsTriggerObject(other.gameObject))
        {
            // Stay is never delayed and never applies auto-destroy.
            TriggerStay(other);
        }
    }

    protected void HandleAutoDestroy()
    {
        // Unity still sends trigger messages to disabled behaviours, which is why the callbacks
        // also check enabled.
        if (autoDestroy == AutoDestroyMode.Component)
        {
            isActive = false;
            enabled = false;
        }
        else if (autoDestroy == AutoDestroyMode.GameObject)
        {
            isActive = false;
            gameObject.SetActive(false);
        }
    }

    public bool IsTriggerObject(GameObject go)
    {
        if (triggerForAllObjects)
        {
            return true;
        }
        // Matches by reference, so only the exact GameObject owning the collider counts, not its
        // parent.
        return triggerObjects.Contains(go);
    }

    IEnumerator WaitAndTriggerEnter(Collider other)
    {
        yield return new WaitForSeconds(delay);
        TriggerEnter(other);
        HandleAutoDestroy();
    }

    IEnumerator WaitAndTriggerExit(Collider other)
    {
        yield return new WaitForSeconds(delay);
        TriggerExit(other);
    }

    /// <summary>
    /// Fires the enter event with the collider of the first trigger object
    /// </summary>
    public void LaunchTriggerEnterNow()
    {
        // Goes through OnTriggerEnter, so the active, enabled, delay and auto-destroy rules still
        // apply. The first object needs a Collider component.
        if (triggerObjects.Count > 0)
        {
            OnTriggerEnter(triggerObjects[0].GetComponent<Collider>());
        }
    }

    public void InitPersistent()
    {
        // The ID is "Trigger", then the object name, then SaveManager's ID for the static
        // GameObject.
        saveId = "Trigger" + transform.name + SaveManager.CreateIDForStaticGameObject(gameObject);
        SaveManager.instance.AddPersistentObject(this);
    }

    public string GetUniqueID()
    {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        SaveManager.SavePersistentBool(isActive, "isActive", ref data);

        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        // Reapplying auto-destroy for a saved inactive state disables spent triggers again after a
        // load.
        isActive = SaveManager.LoadPersistentBool("isActive", ref data);

        if (!isActive)
        {
            HandleAutoDestroy();
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }
}
