using UnityEngine;

public class DimensionItem : MonoBehaviour
{
    public DimensionManager.Dimension existsIn;

    /// <summary>
    /// Removes this item from the DimensionManager when it's destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (DimensionManager.instance != null)
            DimensionManager.instance.RemoveDimensionItem(this);
    }

    /// <summary>
    /// Enables or disables this GameObject.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
    }
}
