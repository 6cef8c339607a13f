/*
 * Fades a mesh's material by its distance from the player's camera. The mesh is fully transparent
 * at minDistance or closer and fully opaque at maxDistance or farther, and its emission fades
 * along with it.
 */
using UnityEngine;

public class FadeMaterialDistance : MonoBehaviour
{
    public float minDistance;
    public float maxDistance;

	MeshRenderer meshRenderer;
	Color color;
	float alpha;
	float difference;

    // Use this for initialization
    void Start()
    {
		meshRenderer = GetComponent<MeshRenderer>();
        // The colour is read once, so its RGB stays fixed and only alpha and emission change
        // afterwards.
        color = meshRenderer.material.color;
		difference = maxDistance - minDistance;
    }

    // Update is called once per frame
    void Update()
    {
		var dist = Vector3.Distance(Player.instance.GetCameraPos(), transform.position);
		// Linear ramp clamped to 0..1. For example, with min 2, max 6 and distance 4, alpha is (4
		// - 2) / 4 = 0.5.
		alpha = (dist - minDistance) / difference;
		alpha = Mathf.Clamp(alpha, 0f, 1f);
		var color2 = new Color(color.r, color.g, color.b, alpha);
		meshRenderer.material.SetColor("_Color", color2);
		meshRenderer.material.SetColor("_EmissionColor", Color.Lerp(Color.black, color, alpha)); 
	}
}
