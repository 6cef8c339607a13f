/*
 * Stores inspector lists of components and target objects; defines no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComponentSyncer : MonoBehaviour {

	public List<MonoBehaviour> components;
	public List<GameObject> targets;

}
