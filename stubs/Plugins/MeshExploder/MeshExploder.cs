// Stand-in of Mesh Exploder: Explode hides the exploding object's renderer; MeshExplosion holds the global speed.
using UnityEngine;

public class MeshExploder : MonoBehaviour {
	/// <summary>
	/// Only the renderer is hidden here, unlike Mesh Exploder, which breaks the mesh into flying
	/// pieces.
	/// </summary>
	public void Explode() {
		Renderer r = GetComponent<Renderer>();
		if (r != null) r.enabled = false;
	}
}

public class MeshExplosion : MonoBehaviour {
	public static float globalSpeed = 1f;
}
