/*
 * Builds flashing highlight copies of an item's meshes. For each non-null MeshFilter under this
 * object, a highlight prefab loaded from Resources is instantiated and passed to
 * CreateHighlightObject. That method gives the highlight a copy of the mesh, a cloned highlight
 * material with a random phase, and the item's local transform.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class ItemHighlightBase : MonoBehaviour
{
    public Material m_mat;
    protected Renderer m_renderer;
    public float m_maxDistance = 10f;
    public bool m_enabled = true;
    public AnimationCurve m_questItemHighlightFade;
    // Use this for initialization
    void Start()
    {
        m_renderer = GetComponent<Renderer>();
    }

    public void AddFlashingHighlight()
    {
        Vector3 position = transform.position;
        var quaternion = transform.rotation;
        Object highlightPrefab = Resources.Load("Prefabs/HighlightEffect");
        var componentArray = GetComponentsInChildren<MeshFilter>();

        foreach(var component in componentArray)
        {
            if (component != null)
            {
                GameObject highlight = UnityEngine.Object.Instantiate(highlightPrefab, position, quaternion) as GameObject;
                highlight.transform.parent = transform;
                var meshRenderer = component.gameObject.GetComponent<MeshRenderer>();
                Mesh sharedMesh = component.sharedMesh;
                CreateHighlightObject(component.gameObject, meshRenderer, sharedMesh, highlight);
            }
        }
    }

    private void CreateHighlightObject(GameObject itemGO, MeshRenderer renderer, Mesh mesh, GameObject highlight)
    {
        MeshFilter meshFilter = highlight.GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = highlight.GetComponent<MeshRenderer>();
        QuestItemHightlight questItemHighlight = highlight.GetComponent<QuestItemHightlight>();
        Material[] materialArray = new Material[renderer.materials.Length];
        // One random phase per highlight, so all its slots flash together while separate
        // highlights flash out of step.
        float StartPos = UnityEngine.Random.Range(0f, 1f);
        // Cloning gives each highlight its own material, so SetFloat does not change the prefab's
        // material.
        Material material = (Material)UnityEngine.Object.Instantiate(questItemHighlight.m_mat);
        // The slot count matches the item's renderer so every submesh is covered; each slot holds
        // the same material instance.
        for (int index = 0; index < renderer.materials.Length; ++index)
        {
            material.SetFloat("_PhaseOffset", StartPos);
            materialArray[index] = material;
        }
        meshRenderer.sharedMaterial = material;
        meshRenderer.materials = materialArray;
        // The copied mesh belongs to the highlight, leaving the item's shared mesh untouched.
        meshFilter.mesh = (Mesh)UnityEngine.Object.Instantiate(mesh);
        // This replaces the parent set in AddFlashingHighlight; sharing the item's parent and
        // local transform lays the highlight exactly over the item.
        highlight.transform.parent = itemGO.transform.parent;
        highlight.transform.localPosition = itemGO.transform.localPosition;
        highlight.transform.localRotation = itemGO.transform.localRotation;
        highlight.transform.localScale = itemGO.transform.localScale;
    }
}
