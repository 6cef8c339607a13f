/*
 * Shows a printed pair of photo textures on two renderers and keeps them across saves. In Awake it
 * hooks its own GetSaveData and Load into the Collectable's callbacks. The save data holds only
 * the picture number, and the pixels go to PNG files in the save folder named after that number.
 * Loading reads the number back first, then the two files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public class PolaroidPhoto : MonoBehaviour
{
    public MeshRenderer rendererLeft;
    public MeshRenderer rendererRight;

    private Texture2D pictureLeft;
    private Texture2D pictureRight;

    private string saveId = null;
    private string pictureId;

    void Awake()
    {
        Collectable collectable = GetComponent<Collectable>();
        if (collectable != null) {
            collectable.CustomLoadDataCallback = new Collectable.CustomLoadData(Load);
            collectable.CustomSaveDataCallback = new Collectable.CustomSaveData(GetSaveData);
        }
    }

    /// <summary>
    /// When id is null, the current pictureId is kept. Each renderer's material gets the texture
    /// directly.
    /// </summary>
    public void SetTexture(Texture2D left, Texture2D right, string id = null)
    {
        pictureLeft = left;
        pictureRight = right;

        if (id != null) {
            pictureId = id;
        }

        rendererLeft.material.mainTexture = pictureLeft;
        rendererRight.material.mainTexture = pictureRight;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> saveData = new Dictionary<string, string>();

        // A null pictureId is written as a null value.
        saveData["pictureNumber"] = pictureId;

        // Both sides are written to disk during the save callback itself.
        SaveTexture(true);
        SaveTexture(false);

        return saveData;
    }

    public void Load(Dictionary<string, string> data)
    {
        if (!data.ContainsKey("pictureNumber")) {
            Debug.LogError("Invalid polaroid photo save data.");
            return;
        }

        // pictureId must be set before LoadTexture because GetFileName builds the path from it.
        pictureId = data["pictureNumber"];

        LoadTexture(true);
        LoadTexture(false);
    }

    private void SaveTexture(bool left)
    {
        string fileName = GetFileName(left);

        Texture2D picture = left ? pictureLeft : pictureRight;
        // A side that has no texture writes no file.
        if (picture == null) {
            return;
        }

        byte[] texture = picture.EncodeToPNG();

        try {
            if (File.Exists(fileName)) {
                File.Delete(fileName);
            }

            if (!Directory.Exists(SaveManager.instance.GetFullSavePath(false))) {
                // Any exception while writing is caught and ignored, so a failed write leaves the
                // photo without a file.
                Directory.CreateDirectory(SaveManager.instance.GetFullSavePath(false));
            }

            File.WriteAllBytes(fileName, texture);
        } catch (Exception) {
            
        }
    }

    private void LoadTexture(bool left)
    {
        string fileName = GetFileName(left);

        try {
            if (File.Exists(fileName)) {
                byte[] texture = File.ReadAllBytes(fileName);
                // The 1×1 size is only a placeholder. LoadImage resizes the texture to the PNG's
                // dimensions.
                Texture2D loadedTexture = new Texture2D(1, 1, TextureFormat.RGB24, true, true);
                loadedTexture.LoadImage(texture);

                // If the file is missing, that side keeps whatever texture it already had.
                if (left) {
                    pictureLeft = loadedTexture;
                    rendererLeft.material.mainTexture = pictureLeft;
                } else {
                    pictureRight = loadedTexture;
                    rendererRight.material.mainTexture = pictureRight;
                }
            }
        } catch (Exception e) {
            Debug.LogError("Failed to load polaroid photo texture " + fileName + ": " + e);
            
        }
    }

    string GetFileName(bool left)
    {
        // For example, the left side of picture "007" maps to "<save
        // path>/pollen_polaroid_l_007.png".
        return SaveManager.instance.GetFullSavePath(false) + "/pollen_polaroid_" + (left ? "l_" : "r_") + pictureId + ".png";
    }
}
