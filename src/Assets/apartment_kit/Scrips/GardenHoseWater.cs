/*
 * Moves one drop ballistically from the nozzle's forward direction and destroys it on a ray hit,
 * calling callback, or after three seconds.
 */
using UnityEngine;

public class GardenHoseWater : MonoBehaviour
{	
	public delegate void WaterHit(GameObject go);
	public WaterHit callback;
	public GameObject nozzle;
	public float speed = 8f;
	Vector3 vel = Vector3.zero;
	float lifetime = 0f;
	
	// Use this for initialization
	void Start ()
	{
		vel = nozzle.transform.forward * speed;
	}
	
	// Update is called once per frame
	void Update () 
	{
		RaycastHit hit;
		// Hits within 0.5 units of the nozzle are ignored, and the ray covers only this frame's
		// travel.
		if (Vector3.Distance(nozzle.transform.position,transform.position)>0.5f && Physics.Raycast(transform.position, vel.normalized, out hit, vel.magnitude * Time.deltaTime))
		{
			Destroy(gameObject);
			if (callback != null)
				callback(hit.collider.gameObject);
		}
		else
		{
			vel += Physics.gravity * Time.deltaTime;
			transform.position += vel * Time.deltaTime;
		}
		lifetime += Time.deltaTime;
		if (lifetime > 3)
		{
			Destroy(gameObject);
		}
	}
}
