/*
 * Lazily created singleton that caches one instantiated copy per source material, so every caller
 * passing the same material receives and edits the same shared copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialManager {

	private static MaterialManager _instance = null;
	public static MaterialManager instance {
		get {
			if(_instance == null) {
				_instance = new MaterialManager();
			}
			return _instance;
		}	
	}


	private Dictionary<Material, Material> materialInstances = new Dictionary<Material, Material>();

	public Material GetMaterialInstance(Material material) {
		if(!materialInstances.ContainsKey(material)) {
			materialInstances.Add(material, MonoBehaviour.Instantiate(material));
		}
		return materialInstances[material];
	}

}
