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
        GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/HighlightEffect"), position, quaternion) as GameObject;


        gameObject.transform.parent = transform;

        var componentArray = GetComponentsInChildren<MeshFilter>();

        foreach(var component in componentArray)
        {
            if (component != null)
            {
                var meshRenderer = component.gameObject.GetComponent<MeshRenderer>();
                Mesh sharedMesh = component.sharedMesh;
                CreateHighlightObject(component.gameObject, meshRenderer, sharedMesh, gameObject);
            }
        }
    }

    private void CreateHighlightObject(GameObject itemGO, MeshRenderer renderer, Mesh mesh, GameObject highlighPrefab)
    {
        MeshFilter component1 = highlighPrefab.GetComponent<MeshFilter>();
        MeshRenderer component2 = highlighPrefab.GetComponent<MeshRenderer>();
        QuestItemHightlight component3 = highlighPrefab.GetComponent<QuestItemHightlight>();
        Material[] materialArray = new Material[renderer.materials.Length];
        float StartPos = UnityEngine.Random.Range(0f, 1f);
        Material material = (Material)UnityEngine.Object.Instantiate(component3.m_mat);
        for (int index = 0; index < renderer.materials.Length; ++index)
        {
            material.SetFloat("_PhaseOffset", StartPos);
            materialArray[index] = material;
        }
        component2.sharedMaterial = material;
        component2.materials = materialArray;
        component1.mesh = (Mesh)UnityEngine.Object.Instantiate(mesh);
        highlighPrefab.transform.parent = itemGO.transform.parent;
        highlighPrefab.transform.localPosition = itemGO.transform.localPosition;
        highlighPrefab.transform.localRotation = itemGO.transform.localRotation;
        highlighPrefab.transform.localScale = itemGO.transform.localScale;
    }
}
