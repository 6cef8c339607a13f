// Engine stand-in: Terrain (flat, without terrain data) and OcclusionPortal.
namespace UnityEngine {
	public class Terrain : Behaviour {
		public Material materialTemplate { get; set; }

		// Height above the terrain's own position; a terrain without height data is flat.
		public float SampleHeight(Vector3 worldPosition) => 0f;
	}

	public class OcclusionPortal : Component {
		public bool open { get; set; } = true;
	}
}
