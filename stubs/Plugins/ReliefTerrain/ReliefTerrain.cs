// Stand-in of Relief Terrain Pack: ReliefTerrain with its global settings, and RTP_LODmanager holding the shader LOD choices; nothing is drawn.
using UnityEngine;

public enum TerrainShaderLod { POM, PM, SIMPLE, CLASSIC }

public class ReliefTerrainGlobalSettingsHolder {
	public float _TessSubdivisions = 1f;
	public float ExtrudeHeight = 0.05f;

	public void RefreshAll() { }
}

public class ReliefTerrain : MonoBehaviour {
	public ReliefTerrainGlobalSettingsHolder globalSettingsHolder = new ReliefTerrainGlobalSettingsHolder();

	public void RefreshControlMaps() { }
}

public class RTP_LODmanager : MonoBehaviour {
	public TerrainShaderLod RTP_LODlevel = TerrainShaderLod.PM;
	public bool RTP_SOFT_SHADOWS;
	public bool RTP_TESSELLATION;

	public void RefreshLODlevel() { }
}
