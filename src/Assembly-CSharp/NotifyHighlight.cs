// Marks a mesh of a story or quest item for the item highlight: which kind of item it is and which mesh to outline.
using UnityEngine;

public class NotifyHighlight : MonoBehaviour {
	public ITEMTYPE itemType;
	public MeshFilter meshFilter;
}
