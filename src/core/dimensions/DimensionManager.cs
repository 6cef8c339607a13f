/*
 * Tracks which world dimension is active and switches GameObjects between dimensions.
 * InitDimensions collects DimensionItems from this object's hierarchy, and items also remove
 * themselves when destroyed. SetActiveDimension toggles each item by its existsIn value, then
 * notifies the registered listeners. The manager also reports an in-game clock and date that
 * depend on the current dimension, and saves the light-dimension clock through the persistence
 * interface. SyncAll copies matching child objects between every ordered pair of WorldDimension
 * roots.
 */
using UnityEngine;
using System.Collections.Generic;

public class DimensionManager : Singleton<DimensionManager>,IPersistent
{
    public enum Dimension
    {
        UNDEFINED,
        LIGHT,
        DARK
    }

    public delegate void DimensionChangedCallback(Dimension newDimension);
    public delegate void SyncEntryCallback(int src, int dest, GameObject go);

    /// <summary>
    /// These roots are synced against each other by SyncAll, so each must already have built its
    /// tree through WorldDimension.Sync.
    /// </summary>
    public List<WorldDimension> dimensions;
    public List<DimensionItem> dimensionItems = new List<DimensionItem>();
    public Dimension currentDimension = Dimension.LIGHT;

    /// <summary>
    /// Adding does no checks, so this list may hold duplicates or nulls; null entries are skipped
    /// when listeners are called.
    /// </summary>
    private List<DimensionChangedCallback> dimensionChangeCallbacks = new List<DimensionChangedCallback>();

    /// <summary>
    /// This is the clock value in seconds for the light dimension. It only advances while LIGHT is
    /// active, and it is the only value saved and loaded.
    /// </summary>
    private float lightTime = 37080f; // 10:18

    /// <summary>
    /// Initializes DimensionItems in the scene.
    /// </summary>
    public void InitDimensions()
    {
        // Items that are already registered are rejected by AddDimensionItem, so calling this
        // twice logs one error per item.
        Utils.TraverseHierarchy(transform, go =>
        {
            DimensionItem item = go.GetComponent<DimensionItem>();
            if (item != null) {
                AddDimensionItem(item);
            }
        });
    }

    public void InitPersistent() {
        SaveManager.instance.AddPersistentObject(this);
    }

    public string GetUniqueID() {
        return "dimensionmanager";
    }

    public Dictionary<string, string> GetSaveData() {
        Dictionary<string, string> data = new Dictionary<string, string>();
        SaveManager.SavePersistentFloat(lightTime, "lighttime", ref data);
        return data;
    }

    public void Load(Dictionary<string, string> data) {
        lightTime = SaveManager.LoadPersistentFloat("lighttime", ref data);
    }

    public MonoBehaviour GetMonoBehaviour() {
        return this;
    }

    public float GetTime() {
        // UNDEFINED matches no case and falls through to this fixed value.
        float time = 58800f; // 16:20
        switch (currentDimension) {
            // The dark clock stays fixed except for a one-second flip on each whole second of
            // play: at Time.time 3.7, (int)3 % 2 is 1, giving 57763.
            case Dimension.DARK: time = 57762f + (int)Time.time%2; break;
            case Dimension.LIGHT: time = lightTime; break;
        }
        return time;
    }

    public System.DateTime GetDate() {
        if (currentDimension == Dimension.DARK) {
            return new System.DateTime(1995, 1, 18); //18. Januar 1995
        } else {
            return new System.DateTime(1995, 2, 2); //2. Februar 1995
        }
    }

    void Update()
    {
        // deltaTime is scaled by Time.timeScale, so a paused game also stops this clock.
        if( currentDimension == Dimension.LIGHT)
            lightTime += Time.deltaTime;
    }

    /// <summary>
    /// Activates the dimension and deactivates the other dimension; all dimension-depended objects will be updated accordingly.
    /// </summary>
    public void SetActiveDimension(Dimension dimension, bool loadLightmaps = true)
    {
        // A separate first pass disables every item of another dimension, UNDEFINED ones included,
        // before any item of the target dimension is enabled.
        foreach (DimensionItem item in dimensionItems)
        {
            if (item.existsIn != dimension)
            {
                item.SetEnabled(false);
            }
        }
        foreach (DimensionItem item in dimensionItems)
        {
            if (item.existsIn == dimension)
            {
                item.SetEnabled(true);
            }
        }

        // The field is set before the callbacks run, so listeners reading currentDimension or
        // GetTime see the new state.
        currentDimension = dimension;
        foreach(DimensionChangedCallback cb in dimensionChangeCallbacks) {
            if (cb != null)
                cb(currentDimension);
        }
    }

    /// <summary>
    /// Adds a DimensionItem to the item list.
    /// </summary>
    public void AddDimensionItem(DimensionItem item)
    {
        // A duplicate add is logged and ignored, so items added through this method appear in the
        // list at most once.
        if (dimensionItems.Contains(item))
        {
            Debug.LogError("Tried to add " + item + " multiple times to DimensionManager.");
            return;
        }
        dimensionItems.Add(item);
    }
    /// <summary>
    /// Removes a DimensionItem to the item list.
    /// </summary>
    public void RemoveDimensionItem(DimensionItem item)
    {
        // Removing an item that was never added only logs an error. A destroyed DimensionItem that
        // was never registered ends up here.
        if (!dimensionItems.Contains(item))
        {
            Debug.LogError("Unable to remove " + item + " from DimensionManager because it's not added to item list.");
            return;
        }
        dimensionItems.Remove(item);
    }

    /// <summary>
    /// Enables or disables the GameObjects of all dimensions.
    /// </summary>
    public void ActivateAllDimensions(bool enabled = true)
    {
        foreach (WorldDimension dimension in dimensions)
        {
            dimension.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Iterates over all dimensions and syncs dimension-independent gameobjects into the other dimensions.
    /// </summary>
    public void SyncAll(SyncEntryCallback callback=null)
    {
        for (int i = 0; i < dimensions.Count; i++)
        {
            for (int j = 0; j < dimensions.Count; j++)
            {
                if (i == j)
                    continue;

                // This copies objects that exist in dimension j but are missing from dimension i
                // into i. The callback gets j as source and i as destination, matching
                // SyncEntryCallback's (src, dest) order. With two dimensions this runs twice, once
                // in each direction.
                dimensions[i].SyncWithDimension(dimensions[j], (new_go) => { if (callback != null) callback(j, i, new_go); });
            }
        }
    }

    /// <summary>
    /// Returns whether a GameObject is considered a container.
    /// 
    /// A GameObject that has only the Transform component is considered a container class and will be synced.
    /// </summary>
    public static bool IsContainer(GameObject go)
    {
        Component[] components = go.GetComponents<Component>();
        // Every GameObject has a Transform, so exactly one component means a bare container.
        // WorldDimension roots also count as containers.
        return (components.Length == 1 || go.GetComponent<WorldDimension>() != null);
    }

    public void AddDimensionChangeCallback(DimensionChangedCallback listener) {
        dimensionChangeCallbacks.Add(listener);
    }

    public void RemoveDimensionChangeCallback(DimensionChangedCallback listener) {
        // List.Remove drops only the first matching entry, so a listener that was added twice
        // stays registered once.
        if (listener != null)
            dimensionChangeCallbacks.Remove(listener);
    }
}
