/*
 * Builds a snapshot tree of a Transform hierarchy and compares such trees by child name. Create
 * copies the hierarchy into Nodes recursively. ValidateNames then makes sibling names unique, so
 * that a name lookup matches a single child. SyncNodeWithOther walks another tree and clones into
 * the scene any child this one lacks. Later scene changes, including the clones made by syncing,
 * are not reflected in the tree.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

public class GameObjectTree
{
    public class Node
    {
        public GameObject go;
        /// <summary>
        /// This is null, not an empty list, when the GameObject had no children, and every reader
        /// checks for null.
        /// </summary>
        public List<Node> childs;
        public Node parent;

        /// <summary>
        /// Returns the first child whose name is exactly equal, which is why sibling names are made
        /// unique before syncing.
        /// </summary>
        public Node GetChildWithName(string name)
        {
            if( childs != null)
                foreach(Node child in childs)
                    if (child.go.name == name)
                        return child;

            return null;
        }
    }

    public delegate void IterationCallback(GameObject go, int level);

	private Node root;

    public void Save(string path)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(GameObjectTree));
        TextWriter textWriter = new StreamWriter(path);
        serializer.Serialize(textWriter, this);
        textWriter.Close();
    }

    /// <summary>
    /// Creates a GameObject tree with the specified gameObject as root.
    /// Note: This node is only transform local.
    /// </summary>
    public static GameObjectTree Create(Transform root)
    {
        GameObjectTree tree = new GameObjectTree();
        tree.root = PopulateNode(root);
        return tree;
    }

    /// <summary>
    /// Recursion is depth-first. The parent link is set after the children are built, and the root
    /// gets null.
    /// </summary>
    private static Node PopulateNode(Transform nodeTransform, Node parent = null)
    {
        Node tn = new Node();
        tn.go = nodeTransform.gameObject;
        if (nodeTransform.childCount > 0)
        {
            tn.childs = new List<Node>();
            foreach (Transform child in nodeTransform)
            {
                tn.childs.Add(PopulateNode(child, tn));
            }
        }
        tn.parent = parent;
        return tn;
    }

    public Node GetRoot()
    {
        return root;
    }

    /// <summary>
    /// Iterates the tree in depth-first way.
    /// </summary>
    public void Iterate(IterationCallback IC)
	{
       	Iterate(IC, root, 0);
	}

    /// <summary>
    /// Pre-order: each node is reported before its children, with the root at level 0 and each
    /// generation one level deeper.
    /// </summary>
    private void Iterate(IterationCallback IC, Node n, int indentLevel) {
        if (n == null)
            return;

        IC(n.go, indentLevel);
        if (n.childs != null)
        {
            foreach (Node node in n.childs)
            {
                Iterate(IC, node, indentLevel + 1);
            }
        }
    }

    public void DebugOutput() {
        Iterate((go, level) =>
        {
            string dash = string.Empty;
            // Adds one space of indentation per tree level.
            for (int i = 0; i < level; i++)
                dash += " ";
            Debug.Log(dash + go.name);
        }
        );
    }

    public static void ValidateNames(Node n)
    {
        if (n.childs == null)
            return;
        HashSet<string> set = new HashSet<string>();
        foreach (Node child in n.childs) {
            if (child == null)
                continue;

            // TrimEnd with an empty array strips trailing whitespace, so "Rock " becomes "Rock"
            // before it is compared.
            child.go.name = child.go.name.TrimEnd(new char[] { });

            string newName = child.go.name;
            int nameCount = 0;
            // For three siblings named Rock, the second becomes "Rock 1" and the third skips past
            // both names to "Rock 2"; the counter restarts at zero for each child.
            while (set.Contains(newName))
                newName = child.go.name + " " + (++nameCount);
            
            if (nameCount != 0)
                child.go.name = newName;
            set.Add(child.go.name);
            // Uniqueness is enforced only among siblings, so cousins may share a name.
            ValidateNames(child);
        }
    }

    public static void SyncNodeWithOther(Node node, Node other, System.Action<GameObject> goCallback=null, System.Action<GameObject,GameObject> nodeCallback=null, bool excludeUnderScore=true)
    {
        if (other.childs == null)
            return;
        foreach(Node otherChild in other.childs)
        {
            string childName = otherChild.go.name;
            // Children whose names start with an underscore are left out of syncing by default.
            if (excludeUnderScore && childName.StartsWith("_"))
                continue;
            Node thisChild = node.GetChildWithName(childName);
            if (thisChild == null)
            {
                // Instantiate copies the whole subtree, so no recursion is needed here. The name
                // is reset because Unity appends a clone suffix, which would break later name
                // matches.
                GameObject newGo = GameObject.Instantiate(otherChild.go);
                newGo.name = otherChild.go.name;
                // The clone is parented in the scene but is not added to node.childs.
                newGo.transform.parent = node.go.transform;
                //callback
                if (goCallback != null)
                    goCallback(newGo);
            }
            else {
                // nodeCallback sees each matched pair before its children are synced.
                if (nodeCallback != null)
                    nodeCallback(thisChild.go, otherChild.go);
                SyncNodeWithOther(thisChild,otherChild,goCallback,nodeCallback,excludeUnderScore); //continue with childs
            }
        }
    }
}
