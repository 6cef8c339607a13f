/*
 * Applies a colour-grading lookup table to the camera image in play and edit mode. The table is
 * loaded from a binary ".lut" file named after the lut texture. Rendering builds the shader
 * material and 3D texture on first use, turns itself off if either is missing, and otherwise blits
 * through the matching shader pass. A debug key combination toggles the effect during play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorCorrection : MonoBehaviour {
  public Texture2D lut;
  Texture2D prevLut;

  private Material material;
  private Texture3D lut3D;
  /// <summary>
  /// Static, so the debug key is registered only once across all instances.
  /// </summary>
  private static bool keycodeRequested;

  public bool doColorCorrection = true;

  void Start() {
    if (Application.isPlaying && !keycodeRequested) {
      DebugInputManager.RequestKeyCode(KeyCode.Alpha0, this, KeyCode.RightShift, "Toggle Color Correction");
      keycodeRequested = true;
    }
  }

  void Update() {
    if (Application.isPlaying && DebugInputManager.GetKeyDown(KeyCode.Alpha0, this, KeyCode.RightShift)) {
      doColorCorrection = !doColorCorrection;
    }
  }

  // tear down resources
  void OnDestroy() {
    DestroyImmediate(material);
  }

  void OnRenderImage(RenderTexture src, RenderTexture dst) {
    // With correction off, the image is copied through unchanged.
    if (!doColorCorrection) {
      Graphics.Blit(src, dst);
      return;
    }

    if (material == null) {
      var shader = Shader.Find("Hidden/ColorCorrection3DLut");
      if (shader == null) {
        Debug.LogError("Unabled to find Hidden/ColorCorrection3DLut shader");
        enabled = false;
      } else {
        material = new Material(shader);
      }
    }

    if (lut3D == null) {
      ReadLUT();
    }
    // A missing shader or an unreadable file disables the component, and this frame is still
    // copied through so the output is not left empty.
    if (material == null || lut3D == null) {
      Debug.LogError("ColorCorrection will be disabled: " + "material=" + material + " lut3D=" + lut3D);
      enabled = false;
      Graphics.Blit(src, dst);
      return;
    }

    {
      material.SetTexture("_ClutTex", lut3D);
      var lutSize = lut3D.width;
      lut3D.wrapMode = TextureWrapMode.Clamp;
      // Scale and offset shift colours onto the texel centres of the table. For a 16-entry table,
      // scale is 15/16 = 0.9375 and offset is 1/32 = 0.03125.
      material.SetFloat("_Scale", (lutSize - 1) / (1f * lutSize));
      material.SetFloat("_Offset", 1f / (2f * lutSize));

      // Pass 1 is used in linear colour space and pass 0 otherwise.
      var pass = (QualitySettings.activeColorSpace == ColorSpace.Linear) ? 1 : 0;
      Graphics.Blit(src, dst, material, pass);
    }
  }

  /// <summary>
  /// Treats lut as a strip dim*dim texels wide and dim high. It rebuilds the table in r-major
  /// order, reading rows in flipped order (dim - g - 1). It writes one size byte, then one r, g, b
  /// byte triple per entry. Errors are swallowed.
  /// </summary>
  void WriteLUTToFile() {
    if (lut == null) return;
    try {
      var dim = lut.width * lut.height;
      dim = lut.height;
      var oldColors = lut.GetPixels();
      var colors = new Color[oldColors.Length];
      for (int b = 0; b < dim; b++) {
        for (int g = 0; g < dim; g++) {
          for (int r = 0; r < dim; r++) {
            var g2 = dim - g - 1;
            colors[b + g * dim + r * dim * dim] = oldColors[r * dim + b + g2 * dim * dim];
          }
        }
      }

      using (var stream = new System.IO.MemoryStream()) {
        stream.WriteByte((byte)dim);
        for (int i = 0; i < colors.Length; i++) {
          stream.WriteByte((byte)(255f * colors[i].r));
          stream.WriteByte((byte)(255f * colors[i].g));
          stream.WriteByte((byte)(255f * colors[i].b));
        }
        System.IO.File.WriteAllBytes(GetFileName(), stream.GetBuffer());
      }
    }
    catch (System.Exception) {
    }
  }

  void ReadLUT() {
    try {
      byte[] bytes = System.IO.File.ReadAllBytes(GetFileName());
      // The first byte is the edge length, so the file must hold 1 + 3*size^3 bytes. Missing bytes
      // throw, and the catch below logs the error.
      var size = bytes[0];
      var colors = new Color[size * size * size];
      int index = 1;
      for (int i = 0; i < colors.Length; i++) {
        colors[i] = new Color();
        colors[i].r = bytes[index++] / 255f;
        colors[i].g = bytes[index++] / 255f;
        colors[i].b = bytes[index++] / 255f;
      }
      lut3D = new Texture3D(size, size, size, TextureFormat.ARGB32, false);
      lut3D.SetPixels(colors);
      lut3D.Apply();
    }
    catch (System.Exception e) {
      Debug.Log("Unable to read LUT: " + e);
    }
  }

  string GetFileName() {
    // Depends on lut being assigned, because the texture's name picks the file.
    return Utils.GetDataPath() + lut.name + ".lut";
  }
}
