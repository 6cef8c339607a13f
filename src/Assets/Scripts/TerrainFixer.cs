/*
 * On start, assigns the inspector-set material as this Terrain's material template.
 */
using UnityEngine;

[RequireComponent (typeof(Terrain))]

public class TerrainFixer : MonoBehaviour {
	public Material terrainMaterial;

	private Terrain terrain;

	private void Start() {
		terrain = GetComponent<Terrain>();
		terrain.materialTemplate = terrainMaterial;
	}
}
