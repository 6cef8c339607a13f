/*
 * Every LateUpdate, writes a Z multiplier and a chosen colour texture into this object's material,
 * fetching the material on first use. SetTextureIndex picks the texture by parsing a string.
 */
using UnityEngine;

public class SlitscanEffectAnimator : MonoBehaviour {
    public Texture2D[] textureList;
    public int textureIndex;

    private Material mat;

    public float ZMultiplier = -8f;

    void LateUpdate() {
        if (mat == null) {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr != null) {
                mat = mr.material;
            }
        }

        SetValues();
    }

    /// <summary>
    /// Input that does not parse as an int is ignored and the current index kept; "3" selects the
    /// fourth texture.
    /// </summary>
    void SetTextureIndex(string index) {
        int i;
        if (int.TryParse(index, out i)) {
            textureIndex = i;
        }
    }

    void SetValues() {
        if (mat == null) { return; }
        
        mat.SetFloat("_ZMultiplier", ZMultiplier);

        if (textureList != null && textureList.Length > 0 && textureList[0] != null) {
            // Wraps the index into range: with 4 textures, index 6 becomes 2. This step is skipped
            // entirely when the first entry is null.
            textureIndex = textureIndex % textureList.Length;

            if (textureList[textureIndex] != null) {
                mat.SetTexture("_ColorTexture", textureList[textureIndex]);
            }
        }
    }
}
