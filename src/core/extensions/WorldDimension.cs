using UnityEngine;
using System.Xml.Serialization;
using System.IO;

[ExecuteInEditMode]
public class WorldDimension : MonoBehaviour {

    public delegate void SyncCallback(GameObject go);

    public GameObjectTree tree;
    public DimensionManager.Dimension dimension;
    
	void Start () {
		DimensionItem d = GetComponent<DimensionItem> ();
		if (d) {
			dimension = d.existsIn;		
		}
	}
	
	void Update () {
	
	}

    /// <summary>
    /// Updates the tree and validates names (all childs must be unique, otherwise they will be renamed).
    /// After Sync, this GameObject shouldn't be modified in any way.
    /// </summary>
    public void Sync()
    {
        UpdateTree();
        ValidateNames();
    }

    /// <summary>
    /// Updates the tree depending on the current hierarchy.
    /// </summary>
    private void UpdateTree()
    {
        tree = GameObjectTree.Create(transform);
    }

    private void ValidateNames()
    {
        GameObjectTree.ValidateNames(tree.GetRoot()); 
    }

    /// <summary>
    /// Synchronizes the current instance with the other dimension.
    /// </summary>
    /// <param name="callback">The callback for each sync. Gets invoked with the synchronized clone.</param>
    public void SyncWithDimension(WorldDimension other, SyncCallback callback=null)
	{
        GameObjectTree.Node local_root = tree.GetRoot();
        GameObjectTree.Node other_root = other.tree.GetRoot();
        GameObjectTree.SyncNodeWithOther(local_root, other_root, (go) => { if (callback != null) callback(go.gameObject); });
	}
}
