// Stand-in of Typogenic (signed-distance text): TypogenicText holds its text, font, size, alignment and corner colours; its mesh stays empty.
using UnityEngine;

public enum TTextAlignment { Left, Center, Right, Justified }

public class TypogenicFont : Object { }

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer))]
public class TypogenicText : MonoBehaviour {
	public TypogenicFont Font;
	public string Text = string.Empty;
	public float Size = 16f;
	public TTextAlignment Alignment;
	public bool GenerateNormals = true;
	public Color ColorTopLeft = Color.white, ColorTopRight = Color.white, ColorBottomLeft = Color.white, ColorBottomRight = Color.white;

	Mesh mesh;

	public Mesh Mesh {
		get {
			if (mesh == null) mesh = new Mesh();
			return mesh;
		}
	}

	/// <summary>
	/// No glyphs are built into the mesh here, unlike Typogenic, which builds it from Text.
	/// </summary>
	public void RebuildMesh() {
		if (mesh == null) mesh = new Mesh();
	}
}
