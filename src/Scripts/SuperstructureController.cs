/*
 * Writes the offset vector into this object's material as "_Offset" every LateUpdate, but only
 * while a player instance exists.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SuperstructureController : MonoBehaviour
{

    MeshRenderer mr;

	public float speed = 1f; 
	public Vector3 offset = Vector3.zero;

	void Start()
	{
        mr = GetComponent<MeshRenderer>();
	}
	

	void LateUpdate() 
	{
		if (Player.instance != null)
		{
            // Accessing material gives this renderer its own material instance.
            mr.material.SetVector("_Offset", offset);
		}
    }

}
